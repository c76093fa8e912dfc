/*
 * Wraps a connection parameter collection for an OIM-based connector and exposes its database
 * settings as typed properties. The constructor first adds each missing current key with a default
 * value, so the setters can index the collection directly. For server, database, login and
 * password, the getters read the current key and fall back on the matching legacy key when the
 * current value is empty. The setters write the current key and remove the legacy one, so the
 * fallback cannot return a stale value. IsParametersValid combines the getters to check that
 * enough is set to connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
  /// <summary>
  /// Helps to manage <c>IConnectionParameterCollection</c> for connectors that use OIM
  /// </summary>
  public class ConnectionInfoHelper
  {
    /// <summary>
    /// The constructor writes these defaults for absent keys. Only the DBType default is also
    /// returned by a getter, when the stored value is empty. The auth-type default doubles as the
    /// marker that UseIntegrationSecurity compares against.
    /// </summary>
    private const string _dbtypeDefault = "MSSQL";
    private const string _dbserverDefault = "";
    private const string _dbnameDefault = "";
    private const string _dbauthtypeDefault = "Windows";
    private const string _dbloginDefault = "";
    private const string _dbpasswordDefault = "";
    private const string _dbportDefault = "1521";

    private const string _pwdAttrDefault = "";

    /// <summary>
    /// Key names under which values are written, and which are read first.
    /// </summary>
    public static class Parameters
    {
      public const string DBServer = "SQLServerInstance";
      public const string DBDatabase = "SQLServerDB";
      public const string DBAuthType = "AuthType";
      public const string DBUserName = "SQLServerUserName";
      public const string DBPassword = "SQLServerPassword";
      public const string PasswordAttributes = "pwdAttributes";

      public const string DBType = "DBType";
      public const string DBPort = "DBPort";
    }

    /// <summary>
    /// Legacy key names, read only as fallbacks when the matching current value is empty; this
    /// class never adds them.
    /// </summary>
    public static class ParametersOld
    {
      public const string DBServer = "dbserver";
      public const string DBName = "dbname";
      public const string DBAuthType = "dbauthtype";
      public const string DBLogin = "dblogin";
      public const string DBPassword = "dbpassword";
      public const string AEUser = "aeuser";
      public const string AEPassword = "aepassword";
      public const string PasswordAttributes = "pwdAttributes";
    }

    /// <summary>
    /// This is the collection passed to the constructor, not a copy made here; the constructor adds
    /// keys to it and the setters change it in place.
    /// </summary>
    private readonly QcConnectionParameterCollection _connectionParameters;

    /// <summary>
    /// Converts through QcConnectionParameterCollection.FromIConnectionParameterCollection, then
    /// applies the same defaulting as the other constructor.
    /// </summary>
    public ConnectionInfoHelper(IConnectionParameterCollection connectionParameters) : this (QcConnectionParameterCollection.FromIConnectionParameterCollection(connectionParameters)) { }
    public ConnectionInfoHelper(QcConnectionParameterCollection connectionParameters)
    {
      if (connectionParameters == null)
      {
        throw new ArgumentNullException("connectionParameters");
      }

      this._connectionParameters = connectionParameters;

      // Each missing key gets its default, so afterwards every Parameters key exists and the
      // setters' indexer access finds it. Existing values, including empty ones, are left
      // untouched.
      if (!connectionParameters.Contains(Parameters.DBType))
      {
        connectionParameters.Add(Parameters.DBType, _dbtypeDefault);
      }

      // Legacy server, database, login and password values are not copied here. The new keys get
      // empty defaults, so the getters' fallback to the legacy keys still applies.
      if (!connectionParameters.Contains(Parameters.DBServer))
      {
        connectionParameters.Add(Parameters.DBServer, _dbserverDefault);
      }

      if (!connectionParameters.Contains(Parameters.DBDatabase))
      {
        connectionParameters.Add(Parameters.DBDatabase, _dbnameDefault);
      }

      if (!connectionParameters.Contains(Parameters.DBAuthType))
      {
        // Auth type alone is migrated: a legacy "dbauthtype" value is copied into the new key,
        // otherwise "Windows" is used. Example: with only "dbauthtype" = "SQL" present, AuthType
        // becomes "SQL".
        connectionParameters.Add(Parameters.DBAuthType, connectionParameters.Contains(ParametersOld.DBAuthType) ? connectionParameters[ParametersOld.DBAuthType].Value : _dbauthtypeDefault);
      }

      if (!connectionParameters.Contains(Parameters.DBUserName))
      {
        connectionParameters.Add(Parameters.DBUserName, _dbloginDefault);
      }

      if (!connectionParameters.Contains(Parameters.DBPassword))
      {
        connectionParameters.Add(Parameters.DBPassword, _dbpasswordDefault);
      }

      if (!connectionParameters.Contains(Parameters.PasswordAttributes))
      {
        connectionParameters.Add(Parameters.PasswordAttributes, _pwdAttrDefault);
      }

      if (!connectionParameters.Contains(Parameters.DBPort))
      {
        connectionParameters.Add(Parameters.DBPort, _dbportDefault);
      }
    }

    public string DBType
    {
      get
      {
        // A missing or empty value yields "MSSQL", so this getter never returns null or empty.
        if (this._connectionParameters.Contains(Parameters.DBType))
        {
          var value = this._connectionParameters[Parameters.DBType].Value;

          if (!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        return _dbtypeDefault;
      }
      // Relies on the key the constructor added. Setting null or empty makes the getter return the
      // default again.
      set { this._connectionParameters[Parameters.DBType].Value = value; }
    }

    public string DBServer
    {
      get
      {
        // Example: the constructor leaves SQLServerInstance = "" when only legacy dbserver =
        // "srv1" exists, so the empty current value is skipped and "srv1" is returned. The result
        // is null only when both are missing or empty.
        if (this._connectionParameters.Contains(Parameters.DBServer))
        {
          var value = this._connectionParameters[Parameters.DBServer].Value;

          if (!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        if (this._connectionParameters.Contains(ParametersOld.DBServer))
        {
          var value = this._connectionParameters[ParametersOld.DBServer].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        return null;
      }
      set
      {
        this._connectionParameters[Parameters.DBServer].Value = value;
        // With the legacy key removed, a later empty value here is no longer replaced by the old
        // one; the getter then returns null.
        _connectionParameters.Remove(ParametersOld.DBServer);
      }
    }

    public string DBDatabase
    {
      get
      {
        // Same lookup order as DBServer: the current key, then legacy dbname, then null.
        if (this._connectionParameters.Contains(Parameters.DBDatabase))
        {
          var value = this._connectionParameters[Parameters.DBDatabase].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        if (this._connectionParameters.Contains(ParametersOld.DBName))
        {
          var value = this._connectionParameters[ParametersOld.DBName].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        return null;
      }
      set
      {
        this._connectionParameters[Parameters.DBDatabase].Value = value;
        _connectionParameters.Remove(ParametersOld.DBName);
      }
    }


    public string DBPort
    {
      get
      {
        // There is no legacy fallback and no default here. Although the constructor stores "1521"
        // for a missing key, an empty stored value yields null.
        if (this._connectionParameters.Contains(Parameters.DBPort))
        {
          var value = this._connectionParameters[Parameters.DBPort].Value;

          if (!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }
        return null;
      }
      set
      {
        this._connectionParameters[Parameters.DBPort].Value = value;
      }
    }


    public bool UseIntegrationSecurity
    {
      get
      {
        // The comparison with "Windows" is exact and case-sensitive, so any other value, such as
        // "SQL" or "windows", means SQL authentication. When the current key exists, the legacy
        // key is not consulted, even if the current value is empty.
        if (this._connectionParameters.Contains(Parameters.DBAuthType))
        {
          var value = this._connectionParameters[Parameters.DBAuthType].Value;

          return value == _dbauthtypeDefault;
        }

        if (this._connectionParameters.Contains(ParametersOld.DBAuthType))
        {
          var value = this._connectionParameters[ParametersOld.DBAuthType].Value;

          return value == _dbauthtypeDefault;
        }

        return false;
      }
      set
      {
        // Writes either "Windows" or "SQL", the two outcomes the getter distinguishes.
        this._connectionParameters[Parameters.DBAuthType].Value = value ? _dbauthtypeDefault : "SQL";
        _connectionParameters.Remove(ParametersOld.DBAuthType);
      }
    }

    public string DBUserName
    {
      get
      {
        // Lookup order: current SQLServerUserName, then legacy dblogin, then null.
        if (this._connectionParameters.Contains(Parameters.DBUserName))
        {
          var value = this._connectionParameters[Parameters.DBUserName].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        if (this._connectionParameters.Contains(ParametersOld.DBLogin))
        {
          var value = this._connectionParameters[ParametersOld.DBLogin].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        return null;
      }
      set
      {
        this._connectionParameters[Parameters.DBUserName].Value = value;
        _connectionParameters.Remove(ParametersOld.DBLogin);
      }
    }

    public string DBPassword
    {
      get
      {
        // Lookup order: current SQLServerPassword, then legacy dbpassword, then null.
        if (this._connectionParameters.Contains(Parameters.DBPassword))
        {
          var value = this._connectionParameters[Parameters.DBPassword].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        if (this._connectionParameters.Contains(ParametersOld.DBPassword))
        {
          var value = this._connectionParameters[ParametersOld.DBPassword].Value;

          if(!string.IsNullOrEmpty(value))
          {
            return value;
          }
        }

        return null;
      }
      set
      {
        this._connectionParameters[Parameters.DBPassword].Value = value;
        _connectionParameters.Remove(ParametersOld.DBPassword);
      }
    }

    public PwdAttrDefCollection PasswordAttributes
    {
      get
      {
        // The attribute definitions are stored as one XML string and parsed on every read. Changes
        // to the returned collection are therefore not saved until it is assigned back.
        if (this._connectionParameters.Contains(Parameters.PasswordAttributes))
        {
          var value = this._connectionParameters[Parameters.PasswordAttributes];

          return PwdAttrDefCollection.FromXmlString(value.Value);
        }

        return new PwdAttrDefCollection();
      }
      set
      {
        // A null value throws NullReferenceException when ToXmlString is called on it.
        var str = value.ToXmlString();
        this._connectionParameters[Parameters.PasswordAttributes].Value = str;
      }
    }

    public bool IsParametersValid
    {
      get
      {
        // Server and database are required in every case; the getters have already fallen back on
        // legacy keys for empty current values.
        if (string.IsNullOrEmpty(DBServer))
        {
          return false;
        }

        if (string.IsNullOrEmpty(DBDatabase))
        {
          return false;
        }

        // A user name is required only for SQL authentication, and the password is never checked.
        // Example: AuthType "SQL" with an empty login returns false, while AuthType "Windows" with
        // an empty login passes.
        if (!UseIntegrationSecurity && string.IsNullOrEmpty(DBUserName))
        {
          return false;
        }

        return true;
      }
    }
  }
}
