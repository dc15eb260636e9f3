namespace PelvaTec.Entity.Enums
{
    public enum PureLinksActions
    {
        Connect,
        connect
    }
}
