using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.Migration
{
    /// <summary>
    /// Mapping data of a 5.1/5.2 installation as MigrationManager converts it (MappingConverter51): the old mapping names
    /// each side by the object's id in the old connector space; the new one by the anchor that the migrated connection's
    /// unique-id attributes give that object.
    /// </summary>
    public class MappingMigrationTests
    {
        [Fact]
        public void OldObjectIdsBecomeAnchorsOfTheConnectionsUniqueIdAttributesAndAMissingObjectFailsTheRecord()
        {
            Old52.OnOwnThread(() =>
            {
                var db = Old52.Db("qc_mig51_mapping");
                try
                {
                    Old52.NewDb(db);
                    ConfigManagers.DbConfigurationManager.CreateDbContent(db, db, Guid.NewGuid(),
                        new ServiceInstanceInfo { ServiceId = Guid.NewGuid(), ComputerName = "old", ServiceVersion = "5.1" }, "key", "hash");
                    IQcDbConnectionProvider old = DbConnectionProviderFactory.CreateDbConnectionProvider(db);
                    Guid ldap = Guid.NewGuid(), ad = Guid.NewGuid(), ldapObject = Guid.NewGuid(), adObject = Guid.NewGuid();
                    var person = new SystemEntry { Name = "jdoe", ObjectType = "inetOrgPerson", Path = "uid=jdoe,dc=example,dc=local" };
                    person.Attributes.Add("entryUUID", "6e1f7a52-0c5a-4c8e-9a57-1b1d2c3e4f50");
                    var user = new SystemEntry { Name = "John Doe", ObjectType = "user", Path = "cn=John Doe,dc=example,dc=local" };
                    user.Attributes.Add("objectGUID", Guid.NewGuid());
                    // the old installation's connector spaces, through 019's own (internal) manager as MappingConverter51 reads them
                    var spaces = (IConnectorSpaceManager)Activator.CreateInstance(typeof(IConnectorSpaceManager).Assembly.GetType("Torritix.QuickConnect.ConnectorSpace.ConnectorSpaceManager"), old);
                    spaces.GetConnectorSpace(ldap, true).AddObject(ldapObject, person);
                    spaces.GetConnectorSpace(ad, true).AddObject(adObject, user);

                    var types = new LinkedObjectTypesPair(ldap, ad);
                    types.ObjectType[ldap] = "inetOrgPerson";
                    types.ObjectType[ad] = "user";
                    var anchors = new Dictionary<Guid, QcAttributeNameCollection> { { ldap, new QcAttributeNameCollection { "entryUUID" } }, { ad, new QcAttributeNameCollection { "objectGUID" } } };
                    var mapping = new MappingData { MappingType = QcMappingType.ManualMapping };
                    mapping.Anchor[ldap] = ldapObject;
                    mapping.Anchor[ad] = adObject;

                    var converted = new MappingConverter51(old).ConvertMappingData(types, mapping, anchors);
                    MappingData result = Assert.IsType<Right<string, MappingData>>(converted).Value;
                    Assert.Equal(person.CreateAnchor(anchors[ldap]), result.Anchor[ldap]);
                    Assert.Equal(user.Attributes.GetGuidValue("objectGUID"), result.Anchor[ad]);
                    Assert.Equal(QcMappingType.ManualMapping, result.MappingType);

                    mapping.Anchor[ad] = Guid.NewGuid();
                    var failed = Assert.IsType<Left<string, MappingData>>(new MappingConverter51(old).ConvertMappingData(types, mapping, anchors));
                    Assert.StartsWith("Object was not found", failed.Value);
                }
                finally
                {
                    Old52.Drop(db);
                }
            });
        }
    }
}
