namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Describes Value Generation Rule type in 5.2.
    /// </summary>
    public enum ValueGenerationRuleType52
    {
        /// <summary>
        /// The source attribute.
        /// </summary>
        AttributeValue = 0,

        /// <summary>
        /// The rule.
        /// </summary>
        Rule = 1,

        /// <summary>
        /// The script.
        /// </summary>
        Script = 2,

        /// <summary>
        /// The string value.
        /// </summary>
        StringValue = 3,

        /// <summary>
        /// The null value.
        /// </summary>
        NullValue = 4,

        /// <summary>
        /// The parent object.
        /// </summary>
        ParentObject = 5,
    }
}
