namespace PelvaTec.Entity.Enums
{
    public enum MessageBoxFor
    {
        AccountDisabled,
        AccountExpired,
        AccountInActive,
        AccountNotAvailableOrTokenFetchingFailure,
        AccountNotMigrated,
        ExpiredUser,
        GenericMessageBox,
        IsDisabledUser,
        IsInActiveUser,
        LoginAttemptFailed,
        MultipleUserNameFound,
        MultipleUsernamesFound,
        MutiVPNUsername,
        NoServiceFound,
        NotMigrated,
        SomeThingWentWrongNotMigrated,
        Unknown
    }
}
