using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Represents concrete rule which contains static value.
	/// </summary>
	public class StringValueRule : ValueGenerationRuleBase
	{
		#region [ Members ]
		private string     _value;
		#endregion

		#region [ Constructors ]
		/// <summary>
		/// Initialized a new instance of <see cref="StringValueRule"/> class.
		/// </summary>
		internal StringValueRule()
		{
			// Starts empty so a new rule shows blank text instead of null.
			_value = string.Empty;
		}
		#endregion

		#region [ Public Properties ]
		/// <summary>
		/// Gets or sets the static value.
		/// </summary>
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Gets type of rule.
		/// </summary>
		public override ValueGenerationRuleType RuleType
		{
			get { return ValueGenerationRuleType.StringValue; }
		}

		/// <summary>
		/// The display form is the stored text itself, so it is null if Value was set to null.
		/// </summary>
		public override string DisplayView
		{
			get { return Value; }
		}
		#endregion
	}
}
