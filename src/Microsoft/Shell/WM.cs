namespace Microsoft.Shell
{
    public enum WM
    {

    }
}
