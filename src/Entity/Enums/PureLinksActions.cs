namespace PelvaTec.Entity.Enums
{
    public enum PureLinksActions
    {
        // The link's first segment, in either spelling.
        Connect,
        connect = Connect
    }
}
