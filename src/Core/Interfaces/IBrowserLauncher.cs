namespace PelvaTec.Core.Interfaces
{
    /// <summary>
    /// Opens web pages for the program.
    /// </summary>
    public interface IBrowserLauncher
    {
        /// <summary>
        /// Opens the address. The title names the page for a launcher that shows pages in its own
        /// window; inApp asks for such a window where there is one.
        /// </summary>
        void Open(string title, string url, bool inApp);
    }
}
