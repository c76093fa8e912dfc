/*
 * Abstract request base that holds a name, parent path, alternative names, attributes and updated
 * reference attribute names; each collection is created once per instance and has only a getter,
 * so callers change it in place.
 */
using System.Collections.Generic;
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    public abstract class RequestImpl : RequestBase
    {
        private string name;
        private string parentPath;
        private readonly IList<string> alternativeNames = new List<string>();
        private readonly QcAttributeCollection attributes = new QcAttributeCollection();
        private readonly QcAttributeNameCollection referenceAttributes = new QcAttributeNameCollection();

        /// <summary>
        /// Being internal, this constructor lets only types in the same assembly derive from the
        /// class.
        /// </summary>
        internal RequestImpl() { }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ParentPath
        {
            get { return parentPath; }
            set { parentPath = value; }
        }


        public IList<string> AlternativeNames
        {
            get { return alternativeNames; }
        }


        public QcAttributeCollection Attributes
        {
            get { return attributes; }
        }


        /// <summary>
        /// Returns the referenceAttributes field.
        /// </summary>
        public QcAttributeNameCollection UpdatedRefAttributes
        {
            get { return referenceAttributes; }
        }
    }
}
