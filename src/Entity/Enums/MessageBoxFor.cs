namespace PelvaTec.Entity.Enums
{
    /// <summary>
    /// Which dialog a ShowMessageBox shows. Aliases are the same dialog under the spelling each
    /// screen's switch uses.
    /// </summary>
    public enum MessageBoxFor
    {
        AccountExpired,
        ExpiredUser = AccountExpired,
        AccountDisabled,
        IsDisabledUser = AccountDisabled,
        AccountInActive,
        IsInActiveUser = AccountInActive,
        MultipleUsernamesFound,
        MultipleUserNameFound = MultipleUsernamesFound,
        MutiVPNUsername = MultipleUsernamesFound,
        // "Account not available" with the response code and a contact-support button.
        AccountNotAvailableOrTokenFetchingFailure,
        AccountNotMigrated = AccountNotAvailableOrTokenFetchingFailure,
        SomeThingWentWrongNotMigrated = AccountNotAvailableOrTokenFetchingFailure,
        GenericMessageBox,
        LoginAttemptFailed,
        NotMigrated,
        NoServiceFound,
        Unknown
    }
}
