using System;
using System.Linq;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;
using VI.DB;
using Xunit;

namespace Torritix.QuickConnect.Tests.RalveLia
{
    /// <summary>
    /// The rules the connector's jobs rest on: object ids, search conditions, parent-node chains.
    /// </summary>
    public class RalveLiaRulesTests
    {
        private static readonly OimObjectId A = OimObjectId.Create("Container", "A"), B = OimObjectId.Create("Container", "B"), C = OimObjectId.Create("Domain", "C");

        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("<Key><T>Account</T><P>A1</P></Key>", false)]
        public void ObjectId_IsNullOrEmpty(string xObjectKey, bool expected)
        {
            Assert.Equal(expected, OimObjectId.IsNullOrEmpty(OimObjectId.Create(xObjectKey)));
        }

        [Fact]
        public void ObjectId_ComparesKeysIgnoringCase_AndKeepsCompositeKeys()
        {
            var id = OimObjectId.Create("Account", "A1");
            Assert.True(id == OimObjectId.Create("<Key><T>account</T><P>a1</P></Key>"));
            Assert.Equal("A1", id.PK);
            var mn = OimObjectId.Create("AccountInGroup", new[] { "A1", "G1" });
            Assert.Equal(new[] { "A1", "G1" }, OimObjectId.Create(mn.XObjectKey).Keys);
        }

        [Fact]
        public void DomainKey_WrapsAndUnwrapsTheRealKey()
        {
            var real = OimObjectId.Create("Domain", "D1");
            var special = DomainXObjectKey.MakeXObjectKey(real, "corp");
            Assert.True(DomainXObjectKey.IsSpecialXObjectKey(special));
            Assert.False(DomainXObjectKey.IsSpecialXObjectKey(real));
            Assert.Equal(real, DomainXObjectKey.GetRealXObjectKey(special));
            Assert.Equal(real, DomainXObjectKey.GetRealXObjectKey(real));
        }

        [Theory]
        [InlineData("anna", "1")]
        [InlineData(null, "")]
        public void SearchCondition_SkipsColumnsTheTableLacks(string cn, string expected)
        {
            var db = new InMemoryDatabase("localhost", "rules_" + Guid.NewGuid().ToString("N"));
            db.DefineTable("Account", new[] { "UID_Account" }, null, "CN", "LastName");
            db["Account"].Insert("UID_Account", "1", "CN", "anna", "LastName", "Smith");
            db["Account"].Insert("UID_Account", "2", "CN", "bob");
            var con = new ConnectData("Data Source=localhost;Initial Catalog=" + db.Name + ";Integrated Security=true").Connection;
            con.Authenticate("Module=Test");
            var col = con.CreateCol("Account");

            var cond = OimSearchCondition.CreateComposite(OimSearchOperator.And,
                OimSearchCondition.CreateComparison("NoSuchColumn", OimSearchOperator.Equal, "x", OimValType.String),
                OimSearchCondition.CreateComparison("CN", OimSearchOperator.Equal, cn, OimValType.String),
                OimSearchCondition.CreateClause("LastName", OimSearchOperator.In, OimValType.String, "Smith", "Jones"),
                null);
            col.Prototype.WhereClause = cond.BuildCondition(con.SqlFormatter, col.Prototype);
            col.Load();
            Assert.Equal(expected, string.Join(",", col.Cast<IColElem>().Select(e => e.GetValue("UID_Account").String)));
        }

        [Fact]
        public void SearchCondition_RejectsOperatorsOfAnotherKind_AndDropsAnEmptyValueList()
        {
            Assert.Throws<ArgumentException>(() => OimSearchCondition.CreateComparison("CN", OimSearchOperator.In, "x", OimValType.String));
            Assert.Throws<ArgumentException>(() => OimSearchCondition.CreateClause("CN", OimSearchOperator.Equal, OimValType.String, "x"));
            var noValues = OimSearchCondition.CreateClause("CN", OimSearchOperator.NotIn, OimValType.String, (System.Collections.IEnumerable)null);
            Assert.Null(noValues.BuildCondition(new SqlFormatter(), null));
        }

        [Theory]
        [InlineData("ABC", "C", true)]
        [InlineData("ABC", "AC", false)]
        [InlineData("AB", "", true)]
        [InlineData("A", "AB", false)]
        public void ParentChain_EndsWith(string chain, string tail, bool expected)
        {
            Assert.Equal(expected, Chain(chain).EndsWith(Chain(tail)));
        }

        private static OimParentNodeCollection Chain(string ids)
        {
            var map = new System.Collections.Generic.Dictionary<char, OimObjectId> { { 'A', A }, { 'B', B }, { 'C', C } };
            return new OimParentNodeCollection(null, ids.Select(c => map[c]));
        }
    }
}
