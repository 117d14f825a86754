using System.Windows;

namespace DoKeywords
{
    /// <summary>
    /// the application class, its StartupUri opens the main window.
    /// </summary>
    public partial class App : Application
    {
    }
}
