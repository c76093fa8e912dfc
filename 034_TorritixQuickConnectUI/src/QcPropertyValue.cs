/*
 * Base for every displayed property value. By default a value is single, is neither a reference
 * nor nested operations, and has null text and a count of zero. Subclasses override only what
 * applies to them.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    #endregion

    public abstract class QcPropertyValue
    {
        public virtual bool IsMultivalued
        {
            get { return false; }
        }

        public virtual bool IsReferenceAttributeValue
        {
            get { return false; }
        }

        public virtual bool IsNestedOperations
        {
            get { return false; }
        }

        public virtual string FirstValue
        {
            get { return null; }
        }

        public virtual int ValuesCount
        {
            get { return 0; }
        }
    }
}
