using System.Reflection;
using System.Windows;

namespace DoKeywords
{
    /// <summary>
    /// the about dialog: the program's name, version and purpose.
    /// </summary>
    public partial class AboutWnd : Window
    {
        public AboutWnd()
        {
            InitializeComponent();
            // reads this assembly's version, so the label always shows the version of the running
            // build.
            lbl_Version.Content = "version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
