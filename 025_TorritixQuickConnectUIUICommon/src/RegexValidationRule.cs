using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon
{
    /// <summary>
    /// Accepts a value whose whole text matches a regular expression.
    /// </summary>
    public class RegexValidationRule : ValidationRule
    {
        /// <summary>
        /// Digits only, or nothing.
        /// </summary>
        public const string POSITIVE_NUMBER_RULE_EMPTY = @"^\d*$";

        private readonly Regex _regex;

        public RegexValidationRule(string pattern)
        {
            _regex = new Regex(pattern);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value == null ? string.Empty : value.ToString();
            return _regex.IsMatch(text) ? ValidationResult.ValidResult : new ValidationResult(false, "The value has a wrong format.");
        }
    }
}
