/*
 * Extension helpers read and write values in an IConnectionParameterCollection. An absent
 * parameter reads as null, and writing null removes it. Description classes hold a parameter name
 * and a default, plus string conversions for typed values. Their Bind methods attach a description
 * to a collection and return a wrapper that reads and writes through delegates. The wrappers fall
 * back to the default only in ValueWithDefault. NamingAttributesParameter keeps
 * object-type/attribute-name pairs in one semicolon-separated parameter. It parses that string on
 * every read and rewrites all of it on every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.GenericLDAPConnector
{
    public static class ConnectionParameterTools
    {
        /// <summary>
        /// Returns null only when the parameter is absent. A present parameter always goes through
        /// fromStringFunc, even when its string is empty, so any exception from parsing a malformed
        /// value reaches the caller.
        /// </summary>
        public static T? GetValueOrNull<T>(this IConnectionParameterCollection connectionParameters, string parameterName, Func<string, T> fromStringFunc) where T : struct
        {
            if (connectionParameters.Contains(parameterName))
            {
                return fromStringFunc(connectionParameters[parameterName].Value);
            }

            return null;
        }

        public static string GetValueOrNull(this IConnectionParameterCollection connectionParameters, string parameterName)
        {
            if (connectionParameters.Contains(parameterName))
            {
                return connectionParameters[parameterName].Value;
            }

            return null;
        }

        /// <summary>
        /// The default is chosen on presence alone: a present value is always converted and never
        /// compared with defaultValue.
        /// </summary>
        public static T GetValueOrDefault<T>(this IConnectionParameterCollection connectionParameters, string parameterName, T defaultValue, Func<string, T> fromStringFunc) where T : struct
        {
            if (!connectionParameters.Contains(parameterName))
            {
                return defaultValue;
            }
            return fromStringFunc(connectionParameters[parameterName].Value);
        }

        /// <summary>
        /// Unlike ParameterWrapper.ValueWithDefault, this checks presence, not null, so a present
        /// parameter whose Value is null returns null here.
        /// </summary>
        public static string GetValueOrDefault(this IConnectionParameterCollection connectionParameters, string parameterName, string defaultValue)
        {
            if (!connectionParameters.Contains(parameterName))
            {
                return defaultValue;
            }
            return connectionParameters[parameterName].Value;
        }

        /// <summary>
        /// Uses toStringFunc when it is given, else ToString(), then stores the result through the
        /// string overload. The format must round-trip with the fromStringFunc used for reading.
        /// For example, ToString() stores a bool as "True", which bool.Parse accepts.
        /// </summary>
        public static void SetValueOrDeleteIfNull<T>(this IConnectionParameterCollection connectionParameters, string parameterName, T? value, Boolean encryptValue = false, Func<T, String> toStringFunc = null) where T : struct
        {
            if (value.HasValue)
            {
                if (toStringFunc != null)
                {
                    SetValueOrDeleteIfNull(connectionParameters, parameterName, toStringFunc(value.Value), encryptValue);
                }
                else
                {
                    SetValueOrDeleteIfNull(connectionParameters, parameterName, value.Value.ToString(), encryptValue);
                }
            }
            else
            {
                connectionParameters.Remove(parameterName);
            }
        }

        /// <summary>
        /// Null deletes the parameter, and any other string is stored, including an empty one.
        /// encryptValue is used only when the parameter is added; an existing parameter just has
        /// its Value assigned.
        /// </summary>
        public static void SetValueOrDeleteIfNull(this IConnectionParameterCollection connectionParameters, string parameterName, string value, Boolean encryptValue = false)
        {
            if (value != null)
            {
                if (connectionParameters.Contains(parameterName))
                {
                    connectionParameters[parameterName].Value = value;
                }
                else
                {
                    connectionParameters.Add(parameterName, value, encryptValue);
                }
            }
            else
            {
                connectionParameters.Remove(parameterName);
            }
        }
    }

    /// <summary>
    /// One object-type to attribute-name pair. NamingAttributesParameter stores a list of these as
    /// alternating items in a single string.
    /// </summary>
    public class NamingAttributeConfiguration
    {
        public string ObjectType { get; set; }
        public string AttributeName { get; set; }
    }

    public class NamingContextConfiguration
    {
        public string Dn { get; set; }

        public bool IsManuallyAdded { get; set; }
        public bool IsChecked { get; set; }

        public override string ToString()
        {
            return Dn;
        }
    }

    /// <summary>
    /// Bind copies the current DefaultValue and EncryptValue into a new wrapper, so changing
    /// DefaultValue later does not reach wrappers that are already bound.
    /// </summary>
    public class ParameterDescription
    {
        public string Name { get; private set; }
        public bool EncryptValue { get; private set; }
        public string DefaultValue { get; set; }

        public ParameterDescription(string name, bool encryptValue = false, string defaultValue = null)
        {
            Name = name;
            EncryptValue = encryptValue;
            DefaultValue = defaultValue;
        }

        public ParameterWrapper Bind(IConnectionParameterCollection connectionParameters)
        {
            return new ParameterWrapper(connectionParameters, Name, DefaultValue, EncryptValue);
        }
    }

    /// <summary>
    /// Typed description for value types. It keeps the conversions so each bound wrapper can parse
    /// and format values. A null toStringFunc makes writes use ToString(), and the default is
    /// default(T), such as 0 or false, unless one is passed.
    /// </summary>
    public class ParameterDescription<T> where T : struct
    {
        private Func<string, T> fromStringFunc;
        private Func<T, string> toStringFunc;

        public string Name { get; private set; }
        public bool EncryptValue { get; private set; }
        public T DefaultValue { get; set; }

        public ParameterDescription(string name, Func<string, T> fromStringFunc, Func<T, string> toStringFunc = null, T defaultValue = default(T), bool encryptValue = false)
        {
            Name = name;
            EncryptValue = encryptValue;
            DefaultValue = defaultValue;
            this.fromStringFunc = fromStringFunc;
            this.toStringFunc = toStringFunc;
        }

        public ParameterWrapper<T> Bind(IConnectionParameterCollection connectionParameters)
        {
            return new ParameterWrapper<T>(connectionParameters, Name, fromStringFunc, toStringFunc, DefaultValue, EncryptValue);
        }
    }

    /// <summary>
    /// A null default becomes an empty array, so NamingAttributesParameter.ValueWithDefault can
    /// copy it without a null check.
    /// </summary>
    public class NamingAttributesParameterDescription
    {
        public string Name { get; private set; }
        public IList<NamingAttributeConfiguration> DefaultValue { get; set; }

        public NamingAttributesParameterDescription(string name, IList<NamingAttributeConfiguration> defaultValue = null)
        {
            Name = name;
            DefaultValue = defaultValue;
            if (DefaultValue == null)
            {
                DefaultValue = new NamingAttributeConfiguration[]{};
            }
        }

        public NamingAttributesParameter Bind(IConnectionParameterCollection connectionParameters)
        {
            return new NamingAttributesParameter(connectionParameters, this);
        }
    }

    public class NamingContextsParameterDescription
    {
        public string Name { get; private set; }
        public IList<NamingContextConfiguration> DefaultValue { get; set; }

        public NamingContextsParameterDescription(string name, IList<NamingContextConfiguration> defaultValue = null)
        {
            Name = name;
            DefaultValue = defaultValue;
            if (DefaultValue == null)
            {
                DefaultValue = new NamingContextConfiguration[] { };
            }
        }

        public NamingContextsParameter Bind(IConnectionParameterCollection connectionParameters)
        {
            return new NamingContextsParameter(connectionParameters, this);
        }
    }

    /// <summary>
    /// Reads and writes a string through delegates. ValueWithDefault substitutes the default only
    /// when the value is null, so a stored empty string comes back as empty.
    /// </summary>
    public class ParameterWrapper
    {
        private Func<string> getValueFunc;
        private Action<string> setValueFunc;
        private String defaultValue;

        public ParameterWrapper(IConnectionParameterCollection connectionParameters, string parameterName, string defaultValue, Boolean encryptValue)
            :this(() => ConnectionParameterTools.GetValueOrNull(connectionParameters, parameterName),
                  (v)=> ConnectionParameterTools.SetValueOrDeleteIfNull(connectionParameters, parameterName, v, encryptValue),
                  defaultValue)
        {
        }

        public ParameterWrapper(Func<string> getValueFunc, Action<string> setValueFunc, string defaultValue)
        {
            this.getValueFunc = getValueFunc;
            this.setValueFunc = setValueFunc;
            this.defaultValue = defaultValue;
        }

        public string Value
        {
            get { return getValueFunc(); }
            set { setValueFunc(value); }
        }

        /// <summary>
        /// The setter is the same as Value's, so assigning null deletes the parameter rather than
        /// storing the default.
        /// </summary>
        public string ValueWithDefault
        {
            get { return getValueFunc() ?? defaultValue; }
            set { setValueFunc(value); }
        }

        /// <summary>
        /// The copy reads and writes through this wrapper's Value, so both share one stored
        /// parameter and differ only in their default.
        /// </summary>
        public ParameterWrapper CopyWithNewDefaultValue(String newDefaultValue )
        {
            return new ParameterWrapper(() => Value, (v) => Value = v, newDefaultValue);
        }
    }

    public class ParameterWrapper<T> where T : struct
    {

        private Func<T?> getValueFunc;
        private Action<T?> setValueFunc;

        private T defaultValue;

        public ParameterWrapper(IConnectionParameterCollection connectionParameters, string parameterName, Func<string, T> fromStringFunc, Func<T, string> toStringFunc, T defaultValue, Boolean encryptValue)
            : this(() => ConnectionParameterTools.GetValueOrNull(connectionParameters, parameterName, fromStringFunc),
                   (v) => ConnectionParameterTools.SetValueOrDeleteIfNull(connectionParameters, parameterName, v, encryptValue, toStringFunc),
                   defaultValue)
        {
        }

        public ParameterWrapper(Func<T?> getValueFunc, Action<T?> setValueFunc, T defaultValue)
        {
            this.getValueFunc = getValueFunc;
            this.setValueFunc = setValueFunc;
            this.defaultValue = defaultValue;
        }

        public T? Value
        {
            get { return getValueFunc(); }
            set { setValueFunc(value); }
        }

        /// <summary>
        /// Returns defaultValue when the parameter is absent. A T assigned here becomes a non-null
        /// T?, so this setter always stores a value and never deletes.
        /// </summary>
        public T ValueWithDefault
        {
            get
            {
                var value = getValueFunc();
                if (!value.HasValue)
                {
                    return defaultValue;
                }
                return value.GetValueOrDefault();
            }
            set
            {
                setValueFunc(value);
            }
        }

        public ParameterWrapper<T> CopyWithNewDefaultValue(T newDefaultValue)
        {
            return new ParameterWrapper<T>(() => Value, (v) => Value = v, newDefaultValue);
        }
    }

    /// <summary>
    /// Stores naming attributes in one parameter as "type;name;type;name". Nothing is cached
    /// between calls.
    /// </summary>
    public class NamingAttributesParameter
    {
        private NamingAttributesParameterDescription desc;
        private IConnectionParameterCollection connectionParameters;

        public NamingAttributesParameter(IConnectionParameterCollection connectionParameters, NamingAttributesParameterDescription desc)
        {
            this.connectionParameters = connectionParameters;
            this.desc = desc;
        }

        public IList<NamingAttributeConfiguration> Value
        {
            get { return GetValue(); }
        }

        /// <summary>
        /// An empty stored list, whether the parameter is absent or an empty string, yields a new
        /// array of the default's elements. The elements are the same objects, so editing them
        /// edits the default.
        /// </summary>
        public IList<NamingAttributeConfiguration> ValueWithDefault
        {
            get
            {
                var naValue = Value;
                if (naValue.Count == 0)
                {
                    naValue = desc.DefaultValue.ToArray();
                }
                return naValue;
            }
        }

        /// <summary>
        /// Matches on ObjectType, ignoring case. An empty or null AttributeName removes that type.
        /// Otherwise an existing entry is renamed in place, or the pair is appended. For example,
        /// stored "user;cn" plus (User, uid) gives "user;uid", which keeps the stored spelling of
        /// the type.
        /// </summary>
        public void SetNamingAttribute(NamingAttributeConfiguration na)
        {
            var nas = GetValue();
            if (string.IsNullOrEmpty(na.AttributeName))
            {
                nas = nas.Where(i => !string.Equals(i.ObjectType, na.ObjectType, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            else
            {
                var existing = nas.FirstOrDefault(i => string.Equals(i.ObjectType, na.ObjectType, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    existing.AttributeName = na.AttributeName;
                }
                else
                {
                    nas.Add(na);
                }
            }
            // Removing the last entry joins to an empty string. That string is stored rather than
            // deleted, because it is not null, and GetValue reads it back as an empty list.
            var value = string.Join(";", nas.Select(i => i.ObjectType + ";" + i.AttributeName).ToArray());
            ConnectionParameterTools.SetValueOrDeleteIfNull(connectionParameters, desc.Name, value);
        }

        /// <summary>
        /// Removes every entry whose ObjectType matches, ignoring case; na.AttributeName is not
        /// looked at.
        /// </summary>
        public void DeleteNamingAttribute(NamingAttributeConfiguration na)
        {
            var namingAttributes = GetValue();
            var newNamingAttributes = namingAttributes.Where(i => !string.Equals(i.ObjectType, na.ObjectType, StringComparison.OrdinalIgnoreCase)).ToArray();
            string value = string.Join(";", newNamingAttributes.Select(i => i.ObjectType + ";" + i.AttributeName).ToArray());
            ConnectionParameterTools.SetValueOrDeleteIfNull(connectionParameters, desc.Name, value);
        }

        /// <summary>
        /// Splits on ';', drops empty pieces, and reads the items two at a time as ObjectType then
        /// AttributeName. For example, "user;cn;group;cn" gives two entries. A null or empty
        /// parameter gives a new empty list.
        /// </summary>
        private IList<NamingAttributeConfiguration> GetValue()
        {
            var namingAttributes = new List<NamingAttributeConfiguration>();
            var value = ConnectionParameterTools.GetValueOrNull(connectionParameters, desc.Name);
            if (!string.IsNullOrEmpty(value))
            {
                string[] valueStrings = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < valueStrings.Length; i += 2)
                {
                    namingAttributes.Add(new NamingAttributeConfiguration
                                             {
                                                 ObjectType = valueStrings[i],
                                                 AttributeName = valueStrings[i + 1]
                                             });
                }
            }
            return namingAttributes;
        }
    }
}
