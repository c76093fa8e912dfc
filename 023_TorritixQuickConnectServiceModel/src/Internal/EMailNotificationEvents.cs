namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// E-mail notification options
    /// </summary>
    public enum EMailNotificationEvents
	{
		/// <summary>
		/// Send notification when the workflow execution is completed.
		/// </summary>
		WorkflowCompleted,

		/// <summary>
		/// Send notification when the workflow execution is completed with errors.
		/// </summary>
		WorkflowCompletedWithError
	}
}
