using System;
using Microsoft.Win32;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
  /// <summary>
  /// Reads and writes the service settings under fixed keys in the registry. Database and
  /// encryption settings are read as whole structures, and cleanup settings are read as single
  /// values with defaults.
  /// </summary>
  internal class RegistrySettingsManager
  {
    /// <summary>
    /// Address of QuickConnectConfiguration db connection string options
    /// </summary>
    private const string qcConfigurationPath = @"SOFTWARE\Torritix\Quick Connect\DBConnectionStrings\QCConfiguration";
    /// <summary>
    /// Path of QuickConnectExecutionData db connection string options
    /// </summary>
    private const string qcExecutionDataPath = @"SOFTWARE\Torritix\Quick Connect\DBConnectionStrings\QCExecutionData";
    
    /// <summary>
    /// Path of Quick Connect Service options
    /// </summary>
    private const string serviceKeyPath = @"SOFTWARE\Torritix\Quick Connect\Service";
        /// <summary>
    /// Service id option
    /// </summary>
    private const string serviceIdOption = "ServiceId";

    /// <summary>
    /// Path of Quick Connect encryption algorithm options
    /// </summary>
    private const string qcEncryptionAlgorithmPath = @"SOFTWARE\Torritix\Quick Connect\Service\Encryption";

    /// <summary>
    /// Storage collector period option
    /// </summary>
    private const string storageCollectorPeriodOption = "StorageCollectorPeriod";
    
    /// <summary>
    /// Keep not finished run history days count option
    /// </summary>
    private const string keepNotFinishedRunHistoryDaysOption = "KeepNotFinishedRunHistoryDays";
    
    /// <summary>
    /// Keep finished execution storage count option
    /// </summary>
    private const string keepFinishedExecutionStorageCountOption = "KeepFinishedExecutionStorageCount";
    
    /// <summary>
    /// Represents list of settings included in the db config
    /// </summary>
    private static readonly RegistryTools.RegistryStructureItem<DbConfig>[] allDbConfigRegistryItems =  
      {
        DbConfigRegistryItems.DatabaseItem, 
        DbConfigRegistryItems.DatasourceItem, 
        DbConfigRegistryItems.IntegrationSecurityItem, 
        DbConfigRegistryItems.PasswordItem, 
        DbConfigRegistryItems.UserIdItem
      };

    /// <summary>
    /// Represents list of settings included in the encryption algoryth config
    /// </summary>
    private static readonly RegistryTools.RegistryStructureItem<EncryptionAlgorithm>[] allEncryptionAlgorithmRegistryItems =
    {
      EncryptionAlgorithmRegistryItems.AlgorithmTypeItem,
      EncryptionAlgorithmRegistryItems.BlockSizeItem,
      EncryptionAlgorithmRegistryItems.FeedbackSizeItem,
      EncryptionAlgorithmRegistryItems.KeySizeItem
    };

    /// <summary>
    /// Default value of the storage collector period in minutes
    /// </summary>
    private const int defaultStorageCollectorPeriod = 60;

    /// <summary>
    /// Default value of keep not finished run history value
    /// </summary>
    private const int defaultKeepNotFinishedRunHistoryDays = 3;

    /// <summary>
    /// Default value of keep finished execution storage count
    /// </summary>
    private const int defaultKeepFinishedExecutionStorageCount = 3;

    /// <summary>
    /// Retrieves default db configuration
    /// </summary>
    public static DbConfig GetDefaultDbConfig()
    {
      // Built from the same DefaultValue fields the registry items use, so this config always
      // matches what a read would fall back to. Each cast must match that item's ItemType, or an
      // InvalidCastException is thrown here.
      DbConfig result = new DbConfig
      {
        Database = (string)DbConfigRegistryItems.DatabaseItem.DefaultValue,
        DataSource = (string)DbConfigRegistryItems.DatasourceItem.DefaultValue,
        IntegratedSecurity = (int)DbConfigRegistryItems.IntegrationSecurityItem.DefaultValue,
        UserId = (string)DbConfigRegistryItems.UserIdItem.DefaultValue,
        EncryptedPassword = (byte[])DbConfigRegistryItems.PasswordItem.DefaultValue
      };

      return result;
    }

    #region Database settings

    /// <summary>
    /// Reads configuration db configuration options from registry 
    /// </summary>
    /// <returns>Returns db configuration. If it can not read settings from registry then returns null</returns>
    public DbConfig ReadConfigurationDbConfig()
    {
      var dbConfig = new DbConfig();

      // A fresh DbConfig is filled on each call, so a failed read never leaks partly set fields to
      // the caller. The caller gets null instead.
      if (RegistryTools.ReadRegistryStructure(qcConfigurationPath, dbConfig, allDbConfigRegistryItems))
      {
        return dbConfig;
      }
      // Callers must handle null; this method does not fall back to GetDefaultDbConfig.
      return null;
    }

    /// <summary>
    /// Reads execution db configuration options from registry 
    /// </summary>
    /// <returns>Returns db configuration. If it can not read settings from registry then returns null</returns>
    public DbConfig ReadExecutionDbConfig()
    {
      var dbConfig = new DbConfig();

      // Uses the same item list as the configuration store. The two stores differ only in their
      // key path.
      if (RegistryTools.ReadRegistryStructure(qcExecutionDataPath, dbConfig, allDbConfigRegistryItems))
      {
        return dbConfig;
      }
      return null;
    }

    /// <summary>
    /// Saves dbConfig to the registry
    /// </summary>
    /// <param name="dbConfig">Db configuration which must be saved</param>
    public void SaveConfigurationDbConfig(DbConfig dbConfig)
    {
      // The value names and types written here come from allDbConfigRegistryItems, so adding an
      // item there changes both reading and saving.
      RegistryTools.SaveRegistryStructure(qcConfigurationPath, dbConfig, allDbConfigRegistryItems);
    }

    /// <summary>
    /// Saves dbConfig to the registry
    /// </summary>
    /// <param name="dbConfig">Db configuration which must be saved</param>
    public void SaveExecutionDbConfig(DbConfig dbConfig)
    {
      RegistryTools.SaveRegistryStructure(qcExecutionDataPath, dbConfig, allDbConfigRegistryItems);
    }

    #endregion

    #region Service settings

    /// <summary>
    /// Reads service id from registry
    /// </summary>
    /// <returns>Service id</returns>
    public Guid ReadServiceInstanceId()
    {
      // A missing option falls back to Guid.Empty's text, so an unset id comes back as Guid.Empty
      // rather than an exception. A stored value that is not a valid Guid string makes the Guid
      // constructor throw FormatException.
      return new Guid(RegistryTools.ReadRegistryOption<string>(serviceKeyPath, serviceIdOption, Guid.Empty.ToString()));
    }

    /// <summary>
    /// Saves service id to registry
    /// </summary>
    /// <param name="serviceInstanceId">Service id which must be saved</param>
    public void SaveServiceInstanceId(Guid serviceInstanceId)
    {
      // Guid.ToString() uses the default "D" format, which the Guid(string) constructor in
      // ReadServiceInstanceId parses back.
      RegistryTools.SaveRegistryOption(serviceKeyPath, serviceIdOption, serviceInstanceId.ToString());
    }

    /// <summary>
    /// Reads encryption algorithm configuration options from registry 
    /// </summary>
    /// <returns>Returns encryption algorithm configuration. If it can not read settings from registry then returns null</returns>
    public Torritix.QuickConnect.ServiceModel.Internal.EncryptionAlgorithm ReadEncryptionAlgorithm()
    {
      var keyAlgorithmInfo = new Torritix.QuickConnect.ServiceModel.Internal.EncryptionAlgorithm();

      // Reads from a subkey of the service key, so it is kept apart from the service id and
      // cleanup options.
      if (RegistryTools.ReadRegistryStructure(qcEncryptionAlgorithmPath, keyAlgorithmInfo, allEncryptionAlgorithmRegistryItems))
      {
        return keyAlgorithmInfo;
      }
      return null;
    }

    #endregion

    /// <summary>
    /// Reads storage collector period option from registry
    /// </summary>
    public TimeSpan ReadStorageCollectorPeriod()
    {
      // The stored value is a whole number of minutes; the default 60 gives a period of one hour.
      int minutes = RegistryTools.ReadRegistryOption(serviceKeyPath, storageCollectorPeriodOption, defaultStorageCollectorPeriod);
      // Zero or a negative stored value passes straight through as a zero or negative TimeSpan.
      return TimeSpan.FromMinutes(minutes);
    }

    /// <summary>
    /// Reads keep not finished run history days value from registry
    /// </summary>
    public int ReadKeepNotFinishedRunHistoryDays()
    {
      // A count of days, defaulting to 3 when the option is absent.
      int days = RegistryTools.ReadRegistryOption(serviceKeyPath, keepNotFinishedRunHistoryDaysOption, defaultKeepNotFinishedRunHistoryDays);
      return days;
    }

    /// <summary>
    /// Reads keep finished execution storage count value from registry
    /// </summary>
    public int ReadKeepFinishedExecutionStorageCount()
    {
      // A count of finished execution storages to keep, defaulting to 3 when the option is absent.
      int value = RegistryTools.ReadRegistryOption(serviceKeyPath, keepFinishedExecutionStorageCountOption, defaultKeepFinishedExecutionStorageCount);
      return value;
    }

    #region registryItems wrappers

    /// <summary>
    /// Describes registry options which stores database configuration
    /// </summary>
    private static class DbConfigRegistryItems
    {
      /// <summary>
      /// The Name values are the registry value names under the store's key. Renaming one makes
      /// existing installations fall back to its DefaultValue.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<DbConfig> IntegrationSecurityItem = new RegistryTools.RegistryStructureItem<DbConfig>()
                                                                                        { 
                                                                                          Name = "Authentication Mode",
                                                                                          ItemType = typeof(int), 
                                                                                         DefaultValue = 1,
                                                                                         GetFunc = dbConfig => dbConfig.IntegratedSecurity,
                                                                                         SetFunc = (dbConfig, value) => dbConfig.IntegratedSecurity = (int) value
                                                                                        };

      /// <summary>
      /// A null default means no user id is set when the value is absent.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<DbConfig> UserIdItem = new RegistryTools.RegistryStructureItem<DbConfig>()
                                                                        { 
                                                                          Name = "User ID",
                                                                          ItemType = typeof(string),
                                                                          DefaultValue = null,
                                                                          GetFunc = dbConfig => dbConfig.UserId,
                                                                          SetFunc = (dbConfig, value) => dbConfig.UserId = (string) value
                                                                        };

      /// <summary>
      /// The password is kept as a binary value holding the already encrypted bytes. This class
      /// does no encryption or decryption itself.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<DbConfig> PasswordItem = new RegistryTools.RegistryStructureItem<DbConfig>()
                                                                        { 
                                                                          Name = "Password",
                                                                          ItemType = typeof(byte[]),
                                                                          DefaultValue = null,
                                                                          GetFunc = dbConfig => dbConfig.EncryptedPassword,
                                                                          SetFunc = (dbConfig, value) => dbConfig.EncryptedPassword = (byte[]) value
                                                                        };

      /// <summary>
      /// Unlike the other string items, this defaults to an empty string rather than null.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<DbConfig> DatasourceItem = new RegistryTools.RegistryStructureItem<DbConfig>()
                                                                        { 
                                                                          Name = "Data Source",
                                                                          ItemType = typeof(string),
                                                                          DefaultValue = string.Empty,
                                                                          GetFunc = dbConfig => dbConfig.DataSource,
                                                                          SetFunc = (dbConfig, value) => dbConfig.DataSource = (string) value
                                                                        };

      public static readonly RegistryTools.RegistryStructureItem<DbConfig> DatabaseItem = new RegistryTools.RegistryStructureItem<DbConfig>()
                                                                        { 
                                                                          Name = "Initial Catalog",
                                                                          ItemType = typeof(string),
                                                                          DefaultValue = null,
                                                                          GetFunc = dbConfig => dbConfig.Database,
                                                                          SetFunc = (dbConfig, value) => dbConfig.Database = (string) value
                                                                        };
    }

    /// <summary>
    /// Describes registry options which stores encryption algorithm configuration
    /// </summary>
    private static class EncryptionAlgorithmRegistryItems
    {
      /// <summary>
      /// The algorithm is stored as the enum member's name. The default is the name of
      /// AlgorithmTypes.Aes.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<EncryptionAlgorithm> AlgorithmTypeItem = new RegistryTools.RegistryStructureItem<EncryptionAlgorithm>()
      {
        Name = "Encryption Algorithm",
        ItemType = typeof(string),
        DefaultValue = AlgorithmTypes.Aes.ToString(),
        GetFunc = e => e.AlgorithmType,
        SetFunc = (e, value) => e.AlgorithmType = (AlgorithmTypes)Enum.Parse(typeof(AlgorithmTypes), (string)value)
      };

      /// <summary>
      /// Sizes are stored as integers, with 256 as the default when the value is absent.
      /// </summary>
      public static readonly RegistryTools.RegistryStructureItem<EncryptionAlgorithm> KeySizeItem = new RegistryTools.RegistryStructureItem<EncryptionAlgorithm>()
      {
        Name = "KeySize",
        ItemType = typeof(int),
        DefaultValue = 256,
        GetFunc = e => e.KeySize,
        SetFunc = (e, value) => e.KeySize = (int)value
      };

      public static readonly RegistryTools.RegistryStructureItem<EncryptionAlgorithm> BlockSizeItem = new RegistryTools.RegistryStructureItem<EncryptionAlgorithm>()
      {
        Name = "BlockSize",
        ItemType = typeof(int),
        DefaultValue = 256,
        GetFunc = e => e.BlockSize,
        SetFunc = (e, value) => e.BlockSize = (int)value
      };

      public static readonly RegistryTools.RegistryStructureItem<EncryptionAlgorithm> FeedbackSizeItem = new RegistryTools.RegistryStructureItem<EncryptionAlgorithm>()
      {
        Name = "FeedbackSize",
        ItemType = typeof(int),
        DefaultValue = 256,
        GetFunc = e => e.FeedbackSize,
        SetFunc = (e, value) => e.FeedbackSize = (int)value
      };
    }

    #endregion
  }
}
