namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Linq;

    /// <summary>
    /// Describes attribute syntax
    /// </summary>
    internal class AdSyntax : IEquatable<AdSyntax>
    {
        /// <summary>
        /// Gets attribute syntax name
        /// </summary>
        public string AttributeSyntax { get; private set; }

        /// <summary>
        /// Gets AD OmSyntax ID
        /// </summary>
        public int OMSyntax { get; private set; }

        /// <summary>
        /// Gets AD OMObjectClass
        /// </summary>
        public byte[] OMObjectClass { get; private set; }

        /// <summary>
        /// Creates instance of AdSytax
        /// </summary>
        /// <param name="attributeSyntax">
        /// Attribute Syntax
        /// </param>
        /// <param name="oMSyntax">
        /// OM Syntax
        /// </param>
        /// <param name="oMObjectClass">
        /// OM Object class
        /// </param>
        public AdSyntax(string attributeSyntax, int oMSyntax, byte[] oMObjectClass)
        {
            this.AttributeSyntax = attributeSyntax;
            this.OMSyntax = oMSyntax;
            this.OMObjectClass = oMObjectClass;
        }

        /// <summary>
        /// Compares current object to supplied one
        /// </summary>
        /// <param name="other">
        /// Object to compare
        /// </param>
        /// <returns>
        /// True if objects are equal, otherwise false
        /// </returns>
        public bool Equals(AdSyntax other)
        {
            // other must not be null, since its members are read without a check; AttributeSyntax
            // of other is also dereferenced, so a null syntax name there throws.
            bool result = true;

            // Comparing Attribute Syntax and OM Syntax
            if (!other.AttributeSyntax.Equals(this.AttributeSyntax) || other.OMSyntax != this.OMSyntax)
            {
                result = false;
            }

            // Comparing OMObjectClass
            else if ((this.OMObjectClass != null && other.OMObjectClass == null)
                || (this.OMObjectClass == null && other.OMObjectClass != null)
                || (this.OMObjectClass != null && other.OMObjectClass != null
                    && !this.OMObjectClass.SequenceEqual(other.OMObjectClass)))
            {
                result = false;
            }

            return result;
        }
    }
}
