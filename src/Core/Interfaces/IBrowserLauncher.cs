namespace PelvaTec.Core.Interfaces
{
    /// <summary>
    /// Opens web pages for the program.
    /// </summary>
    public interface IBrowserLauncher
    {
        /// <summary>
        /// Opens a web address (http, https or mailto). The title names the page for a launcher
        /// that shows pages in its own window; inApp asks for such a window where there is one.
        /// Returns false when the address was refused or could not be opened.
        /// </summary>
        bool Open(string title, string url, bool inApp);
    }
}
