namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Password operation reported by the password manager: a change (the old password is known)
    /// or a reset/set (no old password). The event-log writer names them Change and Set.
    /// </summary>
    public enum PasswordOperation
    {
        ChangePassword,
        ResetPassword,
        Change = ChangePassword,
        Set = ResetPassword
    }
}
