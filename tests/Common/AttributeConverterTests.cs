using System;
using Torritix.QuickConnect.Common.QcAttributeConverters;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class AttributeConverterTests
    {
        [Theory]
        [InlineData(QcAttributeType.String, "text")]
        [InlineData(QcAttributeType.Boolean, "True")]
        [InlineData(QcAttributeType.Integer, "-42")]
        [InlineData(QcAttributeType.LargeInteger, "9223372036854775807")]
        [InlineData(QcAttributeType.DateTime, "01/02/2010 03:04:05")]
        [InlineData(QcAttributeType.Binary, "01-AB")]
        public void ValuesRoundTripThroughTheirType(QcAttributeType type, string value)
        {
            var attr = QcAttributeConverter.CreateAttributeFromString("n", new[] { value, value }, type, QcAttributeOperation.Add);

            Assert.Equal(type, attr.Type);
            Assert.Equal(QcAttributeOperation.Add, attr.Operation);
            Assert.Equal(new[] { value, value }, QcAttributeConverter.ConvertToString(attr));

            var single = QcAttributeConverter.CreateAttributeFromSingleString("n", value, type, QcAttributeOperation.Replace);
            Assert.Equal(value, QcAttributeConverter.ConvertToSingleString(single));

            var merge = QcAttributeConverter.CreateAttributeFromString("n", "src", new[] { value }, type, QcAttributeOperation.Delete);
            Assert.Equal(type, merge.Type);
            Assert.Equal("src", merge.SourceAttributeName);
        }

        [Theory]
        [InlineData(QcAttributeType.Boolean, "1")]
        [InlineData(QcAttributeType.Integer, "1.5")]
        [InlineData(QcAttributeType.Binary, "0A--FF")]
        [InlineData(QcAttributeType.Binary, "1FF")]
        public void MalformedValuesThrow(QcAttributeType type, string value)
        {
            Assert.ThrowsAny<Exception>(() => QcAttributeConverter.CreateAttributeFromSingleString("n", value, type, QcAttributeOperation.Add));
        }

        [Fact]
        public void EncryptedStringsTravelAsHexBytes()
        {
            var attr = QcAttributeConverter.CreateAttributeFromSingleString("p", "0A-FF", QcAttributeType.String, QcAttributeOperation.Replace, true, true);

            Assert.True(attr.Encrypted);
            Assert.True(attr.Secure);
            Assert.Equal(new byte[] { 10, 255 }, attr.GetEncryptedValue());
            Assert.Equal("0A-FF", QcAttributeConverter.ConvertToSingleString(attr));
            Assert.Equal(new[] { "0A-FF" }, QcAttributeConverter.ConvertToString(attr));
        }

        [Fact]
        public void UnknownTypesFallBackToStringOrEmpty()
        {
            var created = QcAttributeConverter.CreateAttributeFromSingleString("n", "v", QcAttributeType.Unspecified, QcAttributeOperation.Add);
            Assert.Equal(QcAttributeType.String, created.Type);

            var reference = new QcAttribute("r", QcAttributeType.ObjectReference, new string[0]);
            Assert.Empty(QcAttributeConverter.ConvertToString(reference));
            Assert.Equal(string.Empty, QcAttributeConverter.ConvertToSingleString(reference));
        }

        [Fact]
        public void EmptyAttributesGiveEmptySingleString()
        {
            var empty = new QcAttribute("b", QcAttributeType.Boolean, new bool[0]);
            Assert.Equal(string.Empty, QcAttributeConverter.ConvertToSingleString(empty));
        }
    }
}
