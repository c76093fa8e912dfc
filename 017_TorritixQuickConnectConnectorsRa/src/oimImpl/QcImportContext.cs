/*
 * Copies the parts of an ImportContext that the connector uses into its own object, and writes
 * back only the import cookie. FromImportContext returns null for a null context. Otherwise it
 * fills the attribute names and the scope list, leaving them empty rather than null when the
 * source has none. ToImportContext is the return path, used after ImportCookie may have been
 * changed through its setter.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
    /// <summary>
    /// This class is used as a representation of ImportContext.
    /// </summary>
    public class QcImportContext
    {
        #region Private Variables

        private QcAttributeNameCollection _attrs;
        private String _importCookie;
        private String _objectType;
        private IList<QcScopeEntry> _scope;

        #endregion

        #region Costructor

        /// <summary>
        /// The constructor is private, so instances come only from FromImportContext, which always
        /// sets both collections.
        /// </summary>
        private QcImportContext()
        {
        }

        #endregion

        #region Methods

        public static QcImportContext FromImportContext(ImportContext importContext)
        {
            if (importContext == null)
                return null;

            QcImportContext imCont = new QcImportContext();

            imCont._attrs = new QcAttributeNameCollection();

            if (importContext.AttributesToLoad != null)
                imCont._attrs.AddRange(importContext.AttributesToLoad);

            imCont._importCookie = importContext.ImportCookie;
            imCont._objectType = importContext.ObjectType;

            imCont._scope = new List<QcScopeEntry>();
            if (importContext.ScopeConfiguration != null)
            {
                foreach (ScopeEntry scope in importContext.ScopeConfiguration)
                {
                    // Each source entry is wrapped in a new QcScopeEntry, in the same order.
                    imCont._scope.Add(new QcScopeEntry(scope));
                }
            }
            
            return imCont;
        }

        public void ToImportContext(ImportContext importContext)
        {
            if (importContext == null)
                return;

            // Only the cookie flows back; changes to the attributes or the scope list are not
            // copied to the context.
            importContext.ImportCookie = this.ImportCookie;
        }

        #endregion

        #region Properties

        public QcAttributeNameCollection AttributesToLoad
        {
            get { return _attrs; }
        }

        public string ImportCookie
        {
            set { _importCookie = value; }
            get { return _importCookie; }
        }

        public String ObjectType
        {
            get { return _objectType; }
        }

        public IList<QcScopeEntry> ScopeConfiguration
        {
            get { return _scope; }
        }

        #endregion
    }
}
