namespace PelvaTec.Entity.Enums
{
    /// <summary>
    /// Account status names as the server sends them (compared through ToString()).
    /// </summary>
    public enum UserStatusCode
    {
        country_igeolock,
        DISABLED,
        EXPIRED,
        INACTIVE,
        TryTimedOut
    }
}
