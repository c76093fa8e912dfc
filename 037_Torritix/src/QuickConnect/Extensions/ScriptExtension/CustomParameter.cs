namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// Defines specific name of parameter, which is used for marking dynamic parameters in ScriptExtension
    /// </summary>
    public class CustomParameter
    {
        /// <summary>
        /// Custom parameter name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Custom parameter value
        /// </summary>
        public ServiceModel.SecureValue Value { get; set; }
    }
}
