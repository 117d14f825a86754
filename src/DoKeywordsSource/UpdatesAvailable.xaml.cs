using System.Windows;

namespace DoKeywords
{
    /// <summary>
    /// tells the user whether a newer version is available.
    /// </summary>
    public partial class UpdatesAvailable : Window
    {
        public UpdatesAvailable()
        {
            // builds the controls declared in the XAML; it must run before any of them are used.
            InitializeComponent();
        }
    }
}
