/*
 * Case-insensitive parameter dictionary whose own entries hold replacement values, with two side
 * dictionaries, created on first use, for values to add and values to delete. The three-argument
 * Add routes each value by attribute operation, so one key may sit in more than one of the three
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// The data that would be used by the value of parameters
    /// </summary>
    public class ECParameters : Dictionary<string, object>
    {
        public ECParameters()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Has no setter and stays null until the first Delete insert, so readers must check for
        /// null.
        /// </summary>
        private Dictionary<string, object> deleteParameters;
        public Dictionary<string, object> DeleteParameters
        {
            get { return this.deleteParameters; }
        }
        /// <summary>
        /// Null until the first Add insert or until a dictionary is assigned through the setter.
        /// </summary>
        private Dictionary<string, object> addParameters;
        /// <summary>
        /// the parameters to be added in Cmdlet 
        ///</summary>
        public Dictionary<string, object> AddParameters
        {
            get { return this.addParameters;  }
            set { this.addParameters = value; }
        }

        public void Add(string key, object value,QcAttributeOperation operation)
        {
            // Any operation value other than these three cases stores nothing and raises no error.
            switch (operation)
            {
                case QcAttributeOperation.Add:
                    this.InsertToAddParameters(key, value);
                    break;
                case QcAttributeOperation.Replace:
                    // Throws ArgumentException on a repeated key; because the comparer ignores
                    // case, Replace of "Alias" after "alias" also throws.
                    base.Add(key, value);
                    break;
                case QcAttributeOperation.Delete:
                    this.InsertToDeleteParameters(key, value);
                    break;
            }
        }

        /// <summary>
        ///  insert parameter to Dictionary_deleteParameters
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void InsertToDeleteParameters(string key, object value)
        {
            if (this.deleteParameters == null)
            {
                // Uses a case-insensitive comparer to match the main dictionary; the Add below
                // throws on a repeated key.
                this.deleteParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            this.deleteParameters.Add(key, value);
        }

        /// <summary>
        /// insert parameter to Dictionary_addParameter
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void InsertToAddParameters(string key, object value)
        {
            if (this.addParameters == null)
            {
                // Case-insensitive like the other collections; a second Add of the same key throws
                // ArgumentException.
                this.addParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }
            this.addParameters.Add(key, value);
        }

    }
}
