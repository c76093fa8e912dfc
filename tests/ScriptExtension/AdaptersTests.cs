using System;
using System.Linq;
using Torritix.QuickConnect.Extensions.ScriptExtension;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ScriptExtension
{
    /// <summary>The rules of the objects a script sees as $srcObj, $dstObj and $request.</summary>
    public class AdaptersTests
    {
        [Theory]
        [InlineData("s", QcAttributeType.String)]
        [InlineData(5, QcAttributeType.Integer)]
        [InlineData(5L, QcAttributeType.LargeInteger)]
        [InlineData(true, QcAttributeType.Boolean)]
        [InlineData(new byte[] { 1 }, QcAttributeType.Binary)]
        public void AssignedValue_GivesTheAttributeType(object value, QcAttributeType type)
        {
            var attributes = new QcAttributeCollection();
            new AttributesCollectionAdapter(attributes)["a"] = value;
            Assert.Equal(type, attributes["a"].Type);
        }

        [Fact]
        public void UnsupportedValueType_IsRefused()
        {
            Assert.Throws<ArgumentException>(() => new AttributesCollectionAdapter(new QcAttributeCollection())["a"] = 1.5);
        }

        [Fact]
        public void Reading_GivesTheLastValue_AndNullForMissingOrEmpty()
        {
            var attributes = new QcAttributeCollection();
            attributes.Add(new QcAttribute("mail", new[] { "x", "y" }));
            var adapter = new AttributesCollectionAdapter(attributes);
            adapter["cleared"] = null;

            Assert.Equal("y", adapter["mail"]);
            Assert.Null(adapter["cleared"]);
            Assert.True(adapter.Contains("cleared"));
            Assert.Null(adapter["missing"]);
            Assert.Equal(new object[] { "mail=y", "cleared=" }, adapter.Cast<object>().Select(p => p.ToString().Trim('[', ']').Replace(", ", "=")).ToArray());
        }

        [Fact]
        public void SetValues_CopiesTheList_TypedByItsFirstValue_AndRemoveIgnoresUnknownNames()
        {
            var attributes = new QcAttributeCollection();
            var adapter = new AttributesCollectionAdapter(attributes);
            var values = new System.Collections.ArrayList { "a", "b" };
            adapter.SetValues("ou", values);
            values.Add("c");
            adapter.Remove("missing");

            Assert.Equal(QcAttributeType.String, attributes["ou"].Type);
            Assert.Equal(2, adapter.GetValues("ou").Count);
            adapter.Remove("ou");
            Assert.Equal(0, adapter.Count);
        }

        [Fact]
        public void RequestWrites_AreReplaceModifications_AndNullClearsTheAttribute()
        {
            var modifications = new QcAttributeModificationCollection();
            var request = new AttributeModificationCollectionAdapter(modifications);
            request["title"] = "Dr";
            request["phone"] = null;

            Assert.All(modifications, m => Assert.Equal(QcAttributeOperation.Replace, m.Operation));
            Assert.Equal("Dr", request["title"]);
            Assert.Empty(modifications.Single(m => m.Name == "phone").Values);
            request.Remove("title");
            Assert.False(request.Contains("title"));
        }

        [Fact]
        public void UpdateWithoutModifyRequest_TakesWritesAndHasNoMoveOrRename()
        {
            var update = new UpdateRequestAdapter(null, null, null);
            update["x"] = "y";
            Assert.Equal("y", update["x"]);
            Assert.Null(update.ParentPath);
            Assert.Null(update.Name);
        }
    }
}
