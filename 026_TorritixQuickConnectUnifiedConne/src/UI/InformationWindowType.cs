namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// Kind of QCMessageBox: picks its icon and buttons. Error (0) is the default. The names after
    /// the first four are the ones callers use for the same dialogs: a yes/no question or a warning.
    /// </summary>
    public enum InformationWindowType
    {
        Error,
        Information,
        Question,
        Warning,
        YesNo = Question,
        AskUser = Question,
        ConfirmationWindow = Question,
        QuestionWarning = Question,
        Warn = Warning,
        Attention = Warning,
    }
}
