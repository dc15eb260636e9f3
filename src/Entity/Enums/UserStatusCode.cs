namespace PelvaTec.Entity.Enums
{
    public enum UserStatusCode
    {
        country_igeolock,
        DISABLED,
        DisabledUser,
        EXPIRED,
        ExpiredUser,
        INACTIVE,
        TryTimedOut
    }
}
