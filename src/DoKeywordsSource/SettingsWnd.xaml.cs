/*
 * lets the user edit the shared settings instance. The constructor copies each value into its
 * matching text box or check box, and the OK handler copies them back, saves and closes. Closing
 * the window without OK writes nothing back, so the in-memory values stay as they were.
 */
using System.Windows;

namespace DoKeywords
{
    /// <summary>
    /// the settings dialog: OK saves the user settings, Cancel leaves them as they were.
    /// </summary>
    public partial class SettingsWnd : Window
    {
        public SettingsWnd()
        {
            InitializeComponent();
            Properties.Settings lSettings = Properties.Settings.Default;
            txb_City.Text = lSettings.City;
            txb_Country.Text = lSettings.Country;
            txb_Author.Text = lSettings.Author;
            txb_Copyright.Text = lSettings.Copyright;
            txb_EMail.Text = lSettings.EMail;
            // IsChecked is a nullable bool, so the plain bool setting converts to it without a
            // cast.
            chb_SpaceAsDelimeter.IsChecked = lSettings.SpaceAsDelimeter;
            chb_SortKeywords.IsChecked = lSettings.SortKeywords;
            chb_BackupOriginals.IsChecked = lSettings.BackupOriginals;
            chb_RebuildTags.IsChecked = lSettings.RebuildTags;
            chb_RemoveAllExif.IsChecked = lSettings.RemoveAllExif;
            chb_CheckUpdates.IsChecked = lSettings.CheckUpdates;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings lSettings = Properties.Settings.Default;
            lSettings.City = txb_City.Text;
            lSettings.Country = txb_Country.Text;
            lSettings.Author = txb_Author.Text;
            lSettings.Copyright = txb_Copyright.Text;
            lSettings.EMail = txb_EMail.Text;
            // comparing with true turns the nullable IsChecked into a plain bool, so both
            // unchecked and indeterminate become false.
            lSettings.SpaceAsDelimeter = chb_SpaceAsDelimeter.IsChecked == true;
            lSettings.SortKeywords = chb_SortKeywords.IsChecked == true;
            lSettings.BackupOriginals = chb_BackupOriginals.IsChecked == true;
            lSettings.RebuildTags = chb_RebuildTags.IsChecked == true;
            lSettings.RemoveAllExif = chb_RemoveAllExif.IsChecked == true;
            lSettings.CheckUpdates = chb_CheckUpdates.IsChecked == true;
            // without Save the new values would last only for this run, since the setters change
            // memory only.
            lSettings.Save();
            Close();
        }
    }
}
