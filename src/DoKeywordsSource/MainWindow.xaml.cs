/*
 * Main window of a desktop tool that reads and writes the title, caption and keyword metadata of
 * image files by running exiftool.exe as a child process. Reads run on the UI thread, and their
 * parsed values fill the text boxes. Writes are queued on a BackgroundWorker that takes a snapshot
 * of the boxes, runs one or two exiftool passes per file, and sends tool output to the log box
 * through the dispatcher. Keyword sets can also be saved to and loaded from small XML files. At
 * startup the window can ask a configured URL for the latest version number and compare it with
 * the assembly's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Input;
using System.Globalization;
using System.IO.Packaging;
using System.Net;

namespace DoKeywords
{
    /// <summary>
    /// The main application window class.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Whether the update check now running should stay quiet unless a newer version is found;
        /// it is stored here because the completion handler has no other way to learn how the
        /// request was made.
        /// </summary>
        bool m_IsSilentTest = true;

        /// <summary>
        /// a list of files that came from the OS when made a drag and drop child-process
        /// </summary>
        List<String> filesToWrite;

        /// <summary>
        /// content data that came from the controls
        /// </summary>
        String[]     dataStrings;

        /// <summary>
        /// all temporary files, will be destroied when
        /// the operation is complete
        /// </summary>
        private List<string> mTempFiles = new List<string>();

        /// <summary>
        /// Running version as parsed by parseVersion (e.g. 1234), set in checkVersionRequest before
        /// the download starts so the completion handler can compare against it.
        /// </summary>
        private int m_Version;

        /// <summary>
        /// holds the last read new dates
        /// </summary>
        DateTime mReadDateTime;

        /// <summary>
        /// the application constructor.
        /// we need it in order to upgrade the properties
        /// to the current version.
        /// </summary>
        public MainWindow()
        {
            // The settings upgrade must run before InitializeComponent and before CheckUpdates is
            // read, so that the window and the update check see values carried over from the
            // previous settings; the flag is cleared and saved so this happens once.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();                
            }
            InitializeComponent();

            if (Properties.Settings.Default.CheckUpdates)
            {
                checkVersionRequest(true);
            }
        }

        /// <summary>
        /// get a version formatted like that: "1.2.3.4" and translate
        /// it to number: 1234.
        /// each part is taken as a single digit
        /// </summary>
        /// <param name="in_Version"></param>
        /// <returns>full translated version</returns>
        int parseVersion(string in_Version)
        {
            int lVer = 0;
            if (in_Version.Length >= 7)
            {
                lVer = (in_Version[0] - '0') * 1000 + (in_Version[2] - '0') * 100 + (in_Version[4] - '0') * 10 + (in_Version[6] - '0');
            }
            return lVer;
        }

        /// <summary>
        /// send a check-version request.
        /// </summary>
        /// <param name="in_silent">if true the user is told only of a newer version</param>
        void checkVersionRequest(bool in_silent)
        {
            String lVerHeader = "Version=";
            int lVerCursor = Application.ResourceAssembly.FullName.IndexOf(lVerHeader);
            if (lVerCursor != -1)
            {
                
                lVerCursor += lVerHeader.Length;
                // Takes exactly the 7 characters after the header, matching the single-digit
                // layout parseVersion expects.
                string lVersionString = Application.ResourceAssembly.FullName.Substring(lVerCursor, 7);
                m_Version = parseVersion(lVersionString);
                m_IsSilentTest = in_silent;

                // Disabled until onCheckVersionDownloadComplete re-enables it, so a second request
                // cannot overlap the one in flight.
                mni_CheckUpdates.IsEnabled = false;
                
                try
                {
                    WebClient client = new WebClient();
                    client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(onCheckVersionDownloadComplete);
                    // Runs asynchronously; network failures normally arrive later through e.Error
                    // in the completion handler, while this catch only handles a WebException
                    // thrown while starting the request.
                    client.DownloadStringAsync(new Uri(Properties.Settings.Default.UpdatesUrl));
                }
                catch(WebException e)
                {
                    if (!in_silent)
                    {
                        MessageBox.Show(String.Format("Unable to access server.\nresponse: {0}\nstatus: {1}", e.Response, e.Status));
                    }
                }
            }
        }

        /// <summary>
        /// on completion we'll check the new version against
        /// the current version and follow up
        /// </summary>
        void onCheckVersionDownloadComplete(object sender, DownloadStringCompletedEventArgs e)
        {
            // Errors are shown only for a check the user asked for from the menu; the startup
            // check stays silent.
            if (e.Error != null)
            {
                if (!m_IsSilentTest)
                {
                    MessageBox.Show(e.Error.Message);
                }
            }
            else
            {
                // The downloaded text is parsed with the same positional rule as the assembly
                // version, so the server reply must begin with a version in the same "d.d.d.d"
                // form.
                int lLastVer = (e.Result != null) ? parseVersion(e.Result) : 0;
                // The dialog appears when the user asked explicitly, or when the server version is
                // strictly newer; an equal or older version in silent mode shows nothing.
                if (!m_IsSilentTest || (lLastVer > m_Version))
                {
                    UpdatesAvailable lUpdatesDlg = new UpdatesAvailable();
                    // The dialog's default text is replaced only when there is no newer version.
                    if (lLastVer <= m_Version)
                    {
                        lUpdatesDlg.txb_Message.Text = "you have the lates version!";
                    }
                    lUpdatesDlg.Owner = this;
                    lUpdatesDlg.ShowDialog();
                }
            }
            // Re-enabled on both the success and the error path.
            mni_CheckUpdates.IsEnabled = true;
        }

        /// <summary>
        /// clean up the keywords from space and dot from the ends,
        /// and then remove duplicates
        /// </summary>
        string cleanKeywords(string in_Text, bool in_RemoveDuplicates, bool in_Sort)
        {
            // Example with SpaceAsDelimeter on: " cat dog,cat. " is trimmed to "cat dog,cat",
            // becomes "cat,dog,cat", splits into three items, deduplicates to cat, dog and joins
            // as "cat, dog".
            String lOut = in_Text;
            lOut = lOut.Trim(new char[]{' ', '.'});
            if (Properties.Settings.Default.SpaceAsDelimeter)
            {
                // convert spaces into ","
                lOut = lOut.Replace(' ', ',');
            }
            // split into parts
            string[] lSplitted = lOut.Split(',');
            // Splitting "a, b,, c" leaves empty and space-padded items; the join loop below trims
            // them and drops the empty ones.
            List<string> lList = lSplitted.ToList<String>();
            
            if (in_RemoveDuplicates)
            {
                removeDuplicates(ref lList);
            }
            // Sorting needs both the caller's flag and the SortKeywords setting; the Ctrl+D path
            // passes false so the user's order is kept.
            if (in_Sort && Properties.Settings.Default.SortKeywords)
            {
                lList.Sort();
            }
            // collecting back to a text
            lOut = "";
            // Items are rejoined with ", " as the only separator, whatever spacing they had
            // before.
            foreach (string zItem in lList)
            {
                string lTrimmedItem = zItem.Trim(new char[]{' '});
                if (lTrimmedItem.Length > 0)
                {
                    if (lOut.Length > 0)
                    {
                        lOut += ", ";
                    }
                    lOut += lTrimmedItem;
                }
            }
            return lOut;
        }

        /// <summary>
        /// remove duplicate items, also don't take items with only spaces in them
        /// not included the delimiters
        /// </summary>
        void removeDuplicates(ref List<String> io_list)
        {
            // Keeps the first occurrence of each trimmed item in its original order; comparison is
            // the default case-sensitive string equality, so "Cat" and "cat" both stay.
            List<string> lList = new List<string>(io_list.Count);
            HashSet<string> lHash = new HashSet<string>();
            foreach (string zItem in io_list)
            {
                string lItem = zItem.Trim();
                if (!lHash.Contains(lItem))
                {
                    lHash.Add(lItem);
                    lList.Add(lItem);
                }
            }
            // The caller's reference is replaced with the new list through the ref parameter.
            io_list = lList;
        }

        /// <summary>
        /// remove duplicated keywords and sort them.
        /// </summary>
        private void btn_Validate_Click(object sender, RoutedEventArgs e)
        {
            // Full validation path: splits, removes duplicates and, if the setting allows, sorts.
            txb_Keywords.Text = cleanKeywords(txb_Keywords.Text, true, true);
        }

        private void btn_ToWrite_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only file drops get the Link cursor; other data is left with the effect WPF
                // assigned.
                e.Effects = DragDropEffects.Link;
            }
        }

        private void btn_ToWrite_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }

        }

        private void btn_ToWrite_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // A new worker per drop; writer_RunWorkerCompleted restores the controls when the
                // batch ends.
                BackgroundWorker lBW = new BackgroundWorker();
                lBW.DoWork += new DoWorkEventHandler(writer_DoWork);
                lBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(writer_RunWorkerCompleted);
                lBW.ProgressChanged += new ProgressChangedEventHandler(writer_ProgressChanged);


                // deleivering the process data
                filesToWrite = ((string[])e.Data.GetData(DataFormats.FileDrop)).ToList<String>();
                // The text boxes are copied here on the UI thread so the worker reads plain
                // strings rather than touching controls.
                dataStrings = new string[]{txb_Title.Text, txb_Caption.Text, txb_Keywords.Text};
                
                // continue the operation
                enableForProcessing(false);
                // Controls are disabled before starting, so the shared filesToWrite and
                // dataStrings fields cannot be overwritten through these buttons and menus while
                // the worker uses them.
                lBW.RunWorkerAsync();
            }
        }

        /// <summary>
        /// each reference here is enable/disablable because the background
        /// thread makes changes that should update UI
        /// </summary>
        /// <param name="in_Enable"> true to enable items/false to disable</param>
        private void enableForProcessing(bool in_Enable)
        {
            // The keyword, title and caption boxes are locked along with every action that could
            // start a new batch or change settings; the log, clipboard and update controls are not
            // touched here.
            btn_ToRead.IsEnabled            = in_Enable;
            btn_ToWrite.IsEnabled           = in_Enable;
            btn_Clear.IsEnabled             = in_Enable;
            btn_IstockCaption.IsEnabled     = in_Enable;
            btn_ShutterCaption.IsEnabled    = in_Enable;
            btn_Validate.IsEnabled          = in_Enable;
            txb_Title.IsEnabled             = in_Enable;
            txb_Caption.IsEnabled           = in_Enable;
            txb_Keywords.IsEnabled          = in_Enable;
            mni_Settings.IsEnabled          = in_Enable;
            mni_Open.IsEnabled              = in_Enable;
            mni_SaveAs.IsEnabled            = in_Enable;
        }

        void writer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress values go to the console only.
            Console.WriteLine(e.ProgressPercentage.ToString());
        }

        void writer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker finishes, whether or not it was cancelled or failed.
            enableForProcessing(true);
        }

        /// <summary>
        /// go over all files in the file-list. each operation here
        /// preform an exiftool child-process.
        /// </summary>
        void writer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Files are written one after another in list order; cancellation is checked only
            // after each file is done.
            BackgroundWorker lBW = sender as BackgroundWorker;
            
            foreach (string lFilename in filesToWrite)
            {
                // The same title, caption and keywords captured when the batch started are written
                // to every file.
                writeExif(lFilename, dataStrings[0], dataStrings[1], dataStrings[2]);
                if (lBW.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
            }
        }

        /// <summary>
        /// create a temp file and return its name, this is used
        /// to let exiftool write from all possible encoding sources
        /// and let it do the conversion to other encoding
        /// </summary>
        private string makeTempFile(string in_Text)
        {
            // An empty string is returned for empty text, and writeExif uses that empty result to
            // leave the matching tag argument out.
            string lTempFile = "";
            if (in_Text.Length > 0)
            {           
                // Each value goes into its own file, written with StreamWriter's default UTF-8
                // encoding, and is recorded in mTempFiles so cleanTempFiles can remove it after
                // the exiftool run.
                lTempFile = System.IO.Path.GetTempFileName();
                StreamWriter wr = new StreamWriter(lTempFile);
                wr.Write(in_Text);
                wr.Close();
                mTempFiles.Add(lTempFile);
            }            
            return lTempFile;
        }

        /// <summary>
        /// for any temporary file we make we clean it after the use
        /// </summary>
        private void cleanTempFiles()
        {
            // Deletes every file recorded since the last cleanup, then empties the list so the
            // next file starts fresh.
            foreach (string zFile in mTempFiles)
            {                
                File.Delete(zFile);
            }            
            mTempFiles.Clear();
        }

        /// <summary>
        /// build the exiftool process object and return its reference
        /// </summary>
        private Process buildProcess()
        {
            Process lProc = new Process();            
            // exiftool.exe is expected in the same folder as the running executable.
            string lStartupDir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            lProc.StartInfo.FileName = lStartupDir + "\\exiftool.exe";
            lProc.StartInfo.CreateNoWindow = true;
            lProc.StartInfo.RedirectStandardOutput = true;
            lProc.StartInfo.RedirectStandardInput = true;
            lProc.StartInfo.RedirectStandardError = true;
            // Shell execution must be off for the standard streams to be redirected.
            lProc.StartInfo.UseShellExecute = false;
            return lProc;
        }


        /// <summary>
        /// write data to an existing image file.
        /// this operation can invlulve two child processes if there is
        /// a real nead in that action
        /// </summary>
        private void writeExif(string in_FileName, string in_Title, string in_Caption, string in_Keywords)
        {
            try
            {
                // The short name starts the log line; exiftool's output for this file follows it.
                string lFileShort = Path.GetFileName(in_FileName);
                addLogAsync(lFileShort + ": ");

                // Paths containing spaces are wrapped in quotes so exiftool receives them as one
                // argument.
                string lFN = (in_FileName.IndexOf(' ') == -1) ? in_FileName : '"' + in_FileName + '"';
                if (Properties.Settings.Default.RebuildTags)
                {                    

                    // Optional first pass: clears all tags and copies them back from the same
                    // file. When BackupOriginals is set, only this pass keeps a backup.
                    Process lRebuildProc = buildProcess();
                    lRebuildProc.StartInfo.Arguments = " -all= -tagsfromfile @ -all:all" + (Properties.Settings.Default.BackupOriginals ? "" : " -overwrite_original") + " " + lFN;
                    lRebuildProc.Start();
                    // stderr is read to the end before waiting for exit, so the child is not left
                    // blocked on a full pipe.
                    string lStrBuffer = lRebuildProc.StandardError.ReadToEnd();
                    addLogAsync(lStrBuffer);
                    lRebuildProc.WaitForExit();
                    lRebuildProc.Close();
                }

                Process lProc = buildProcess();

                // temp file instead, which gives it the freedom to use any text encoding as source
                string lTempTitle = makeTempFile(in_Title);
                string lTempCaption = makeTempFile(in_Caption);
                string lTempKeywords = makeTempFile(in_Keywords);

                // additional
                string lTempCopyright = makeTempFile(Properties.Settings.Default.Copyright);
                string lTempCreator = makeTempFile(Properties.Settings.Default.Author);
                string lTempEMail = makeTempFile(Properties.Settings.Default.EMail);

                // Each value with a temp file becomes one tag argument; "-sep ", "" splits list
                // values on commas. After a rebuild pass the second pass always overwrites in
                // place, so only one backup copy is made.
                lProc.StartInfo.Arguments = (Properties.Settings.Default.RemoveAllExif ? "-all= " : "") + " -sep \", \"" +
                            ((Properties.Settings.Default.BackupOriginals && (!Properties.Settings.Default.RebuildTags)) ? "" : " -overwrite_original") +
                            ((lTempTitle.Length > 0) ? " -IPTC:ObjectName<=\"" + lTempTitle + "\"" : "") + // set the IPTC version
                            ((lTempTitle.Length > 0) ? " -XMP:Title<=\"" + lTempTitle + "\"" : "") + // set the XMP version
                            ((lTempKeywords.Length > 0) ? " -MWG:Keywords<=\"" + lTempKeywords + "\"" : "") +
                            ((lTempCaption.Length > 0) ? " -MWG:Description<=\"" + lTempCaption + "\"" : "") +

                            ((lTempCopyright.Length > 0) ? " -MWG:Copyright<=\"" + lTempCopyright + "\"" : "") +
                            ((lTempCreator.Length > 0) ? " -MWG:Creator<=\"" + lTempCreator + "\"" : "") +
                            ((lTempEMail.Length > 0) ? " -XMP:CreatorWorkEmail<=\"" + lTempEMail + "\"" : "") +
                            " " + lFN;

                // stderr is drained line by line through the event while stdout is read to the end
                // below, so both pipes are emptied during the run.
                lProc.ErrorDataReceived += new DataReceivedEventHandler(write_ErrorDataReceived);
                lProc.Start();
                lProc.BeginErrorReadLine();
                string lStrBufferOut = lProc.StandardOutput.ReadToEnd();
                addLogAsync(lStrBufferOut);
                lProc.WaitForExit();
                lProc.Close();

                // removetemporary files
                cleanTempFiles();
            }
            catch (Exception e)
            {
                // Any failure for this file is logged and the worker moves on to the next file.
                addLogAsync(e.Message + "\n");
            }
        }

        private void addLogAsync(String in_Text)
        {
            // Called from the worker thread and from process event threads, so the append is
            // posted to the log box's dispatcher instead of touching the control directly.
            Action<TextBox, String> lAct = (in_tb, in_DelText) =>
            {
                in_tb.Text += in_DelText;
            };
            txb_Log.Dispatcher.BeginInvoke(lAct, txb_Log, in_Text);
        }

        void write_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The final callback at end of stream carries null data and is skipped here, like
            // empty lines.
            if (!String.IsNullOrEmpty(e.Data))
            {
                addLogAsync(e.Data + "\n");
            }
        }

        private void btn_ToWrite_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the drop handler, but files come from a multi-select open dialog.
            OpenFileDialog lOFileDlg = new OpenFileDialog();
            lOFileDlg.Multiselect = true;
            if (lOFileDlg.ShowDialog().Value)
            {
                BackgroundWorker lBW = new BackgroundWorker();
                lBW.DoWork += new DoWorkEventHandler(writer_DoWork);
                lBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(writer_RunWorkerCompleted);
                lBW.ProgressChanged += new ProgressChangedEventHandler(writer_ProgressChanged);

                // deliver the process data
                filesToWrite = lOFileDlg.FileNames.ToList<String>();
                dataStrings = new string[]{txb_Title.Text, txb_Caption.Text, txb_Keywords.Text};

                // continue the operation
                enableForProcessing(false);
                lBW.RunWorkerAsync();
            }
        }


        /// <summary>
        /// read metada from the request file
        /// </summary>
        /// <param name="in_FileName">input file name</param>
        /// <param name="out_Title">output title</param>
        /// <param name="out_Caption">output caption</param>
        /// <param name="out_Keywords">output keywords</param>
        /// <param name="out_DateTimeOriginal">output original date and time</param>
        /// <returns>true if all data found</returns>
        private bool readExif(string in_FileName, out string out_Title, out string out_Caption, out string out_Keywords, out string out_DateTimeOriginal)
        {
            bool outIsFound = false;
            // All outputs start as empty strings, so callers get "" for any tag that is missing or
            // when the read fails.
            out_Title = out_Caption = out_Keywords = out_DateTimeOriginal = "";
            try
            {
                Process lProc = new Process();

                string lStartupDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                lProc.StartInfo.FileName = lStartupDir + "\\exiftool.exe";

                lProc.StartInfo.CreateNoWindow = true;
                lProc.StartInfo.RedirectStandardOutput = true;
                lProc.StartInfo.RedirectStandardInput = true;
                lProc.StartInfo.RedirectStandardError = true;
                lProc.StartInfo.UseShellExecute = false;
                // Without this, the decoded output would not match exiftool's UTF-8 text for
                // non-ASCII values.
                lProc.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8; // exiftool prints its values as UTF-8
                string lFN = (in_FileName.IndexOf(' ') == -1) ? in_FileName : '"' + in_FileName + '"';
                // -T prints one tab-separated line with one column per requested tag, in this
                // order, and "-" for tags that are absent.
                lProc.StartInfo.Arguments = " -T -IPTC:ObjectName -XMP:Title -MWG:Description -MWG:Keywords -EXIF:DateTimeOriginal " + lFN;
                
                // we can get the result from the standard output in this case.
                // there are other cases that we'll have to go over the standard error as well.
                lProc.Start();
    
                string lStrBuffer = lProc.StandardOutput.ReadToEnd();
                lProc.WaitForExit();
                // Exactly five columns are required; any other count, such as a value that itself
                // contains a tab, leaves everything empty and returns false.
                string[] lSplitBuffer = lStrBuffer.Split('\t');
                if (lSplitBuffer.Length == 5)
                {
                    // The IPTC title is preferred, and the XMP title is used only when the IPTC
                    // one is missing.
                    if (lSplitBuffer[0] != "-")
                    {
                        out_Title = lSplitBuffer[0];
                    }
                    else
                    {
                        if (lSplitBuffer[1] != "-")
                        {
                            out_Title = lSplitBuffer[1];
                        }
                    }
                    if (lSplitBuffer[2] != "-")
                    {
                        out_Caption = lSplitBuffer[2];
                    }
                    if (lSplitBuffer[3] != "-")
                    {
                        // Line-ending characters are stripped from the end of these columns; the
                        // last column carries the line terminator.
                        out_Keywords = lSplitBuffer[3].TrimEnd('\r', '\n');
                    }
                    if (lSplitBuffer[4] != "-")
                    {
                        out_DateTimeOriginal = lSplitBuffer[4].TrimEnd('\r', '\n');
                    }
                    outIsFound = true;
                }
            }
            catch (Exception e)
            {
                addLogAsync(e.Message + "\n");
            }
            return outIsFound;
        }

        /// <summary>
        /// open a file dialog to read the metadata of the chosen file
        /// </summary>
        private void btn_ToRead_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog lOFileDlg = new OpenFileDialog();
            string lTitle, lCaption, lKeywords, lDate;
            // Multiselect is not set, so this loop normally sees a single file.
            if (lOFileDlg.ShowDialog().Value)
            {
                foreach (string zFileName in lOFileDlg.FileNames)
                {
                    if (readExif(zFileName, out lTitle, out lCaption, out lKeywords, out lDate))
                    {
                        txb_Title.Text = lTitle;
                        txb_Caption.Text = lCaption;
                        txb_Keywords.Text = lKeywords;
                        // exiftool prints dates as "yyyy:MM:dd HH:mm:ss". An unparsable or empty
                        // date resets the stored date to DateTime's default, which the caption
                        // buttons then use.
                        if (!DateTime.TryParseExact(lDate, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out mReadDateTime))
                        {
                            mReadDateTime = new DateTime();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// count how many keywords we have and update the label
        /// </summary>
        private void txb_Keywords_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counts commas, then adds one if a non-space character follows the last comma.
            // Example: "a, b, c" has 2 commas plus a trailing "c", giving 3; "a, b, " scans back
            // past the space to a comma, giving 2; empty text gives 0.
            int lCount = txb_Keywords.Text.Count(c => c == ',');
            bool extra = false, foundNoneSpace = false;
            for (int i = txb_Keywords.Text.Length-1; (!foundNoneSpace) && (i >= 0); i--)
            {
                char lChar = txb_Keywords.Text[i];
                if (lChar == ',')
                {
                    foundNoneSpace = true;
                    continue;
                }
                if (lChar != ' ' )
                {                    
                    foundNoneSpace = extra = true;
                }
            }
            if (extra) lCount++;
            lbl_Keywords.Content = "keywords (" + lCount.ToString() + "):";
        }

        private void txb_Caption_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the caption length in characters.
            lbl_Caption.Content = "caption (" + txb_Caption.Text.Length.ToString() + "):";
        }

        /// <summary>
        /// write a keywords set as XML file
        /// </summary>
        private void writeSet(string in_FileName, string in_Title, string in_Caption, string in_Keywords)
        {
            // The set file has a DoKeywordsSet root with Title, Caption and Keywords children;
            // readSet reads the same element names back.
            XElement lRootXml = 
                new XElement("DoKeywordsSet"
                , new XElement("Title", in_Title)
                , new XElement("Caption", in_Caption)
                , new XElement("Keywords", in_Keywords));
            StreamWriter wr = new StreamWriter(in_FileName);                
            wr.Write(lRootXml);
            wr.Close();
        }

        private bool readSet(string in_Filename, out string out_Title, out string out_Caption, out string out_Keywords)
        {
            StreamReader lRd = new StreamReader(in_Filename);
            
            // The whole file is parsed as one XML element; malformed content makes XElement.Parse
            // throw.
            XElement lRootXml = XElement.Parse(lRd.ReadToEnd());            
            lRd.Close();
            Console.Write(lRootXml);
            out_Title = out_Caption = out_Keywords = "";
            // Child elements may come in any order. Unknown names are ignored, and a repeated name
            // keeps the last value.
            foreach (var zElement in lRootXml.Elements())
            {
                if (zElement.Name == "Title")
                {
                    out_Title = zElement.Value;
                }
                else if (zElement.Name == "Caption")
                {
                    out_Caption = zElement.Value;
                }
                else if (zElement.Name == "Keywords")
                {
                    out_Keywords= zElement.Value;
                }
            }                                    
            // A set loads only when all three values are non-empty, so a saved set with an empty
            // caption is not loaded back into the boxes.
            return (out_Caption.Length > 0) && (out_Title.Length > 0) && (out_Keywords.Length > 0);
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog lOFileDlg = new OpenFileDialog();
            // Dialogs start in a DoKeywords folder under the user's documents folder, shared with
            // Save As.
            lOFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DoKeywords";
            lOFileDlg.DefaultExt = ".DoKeys";
            lOFileDlg.Filter = "DoKeywords metada (*.DoKeys)|*.DoKeys";
            lOFileDlg.Multiselect = false;
            string lTitle, lCaption, lKeywords;
            bool? lRes = lOFileDlg.ShowDialog();
            // ShowDialog returns a nullable bool, so both HasValue and Value are checked before
            // reading the file.
            if ((lRes.HasValue) && (lRes.Value) && readSet(lOFileDlg.FileName, out lTitle, out lCaption, out lKeywords))
            {
                txb_Title.Text = lTitle;
                txb_Caption.Text = lCaption;
                txb_Keywords.Text = lKeywords;
            }
        }

        private void mni_Save_Click(object sender, RoutedEventArgs e)
        {

        }

        private void mni_SaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog lDlg = new SaveFileDialog();
            lDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DoKeywords";
            lDlg.DefaultExt = ".DoKeys";
            lDlg.Filter = "DoKeywords metada (*.DoKeys)|*.DoKeys";
            bool? lRes = lDlg.ShowDialog();
            if ((lRes.HasValue) && (lRes.Value))
            {
                // Writes the current box contents, whether or not they were validated.
                writeSet(lDlg.FileName, txb_Title.Text, txb_Caption.Text, txb_Keywords.Text);
            }
        }

        private void mni_CheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            // An explicit check, so errors and an "up to date" message are shown.
            checkVersionRequest(false);
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the log here also triggers txb_Log_TextChanged.
            txb_Title.Text = txb_Caption.Text = txb_Keywords.Text = txb_Log.Text = "";
        }

        private void btn_ToRead_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;                
            }
        }

        private void btn_ToRead_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
        }

        private void btn_ToRead_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {                
                string lTitle, lCaption, lKeywords, lDate;
                string[] lFileList = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Every dropped file is read in turn, so the boxes end up holding the last file
                // that read successfully.
                foreach (string zFilename in lFileList)
                {
                    if (readExif(zFilename, out lTitle, out lCaption, out lKeywords, out lDate))
                    {
                        txb_Title.Text = lTitle;
                        txb_Caption.Text = lCaption;
                        txb_Keywords.Text = lKeywords;
                        // Same date handling as btn_ToRead_Click; a failed read leaves the earlier
                        // date in place.
                        if (!DateTime.TryParseExact(lDate, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out mReadDateTime))
                        {
                            mReadDateTime = new DateTime();
                        }
                    }
                }
            }
        }

        private void btn_copyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Title, caption and keywords are separated by blank lines.
            string lTotal = txb_Title.Text + "\n\n" + txb_Caption.Text + "\n\n" + txb_Keywords.Text;
            Clipboard.SetText(lTotal, TextDataFormat.UnicodeText);
        }

        private void mni_Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWnd lDlg = new SettingsWnd();
            lDlg.ShowDialog();
        }

        private void btn_IstockCaption_Click(object sender, RoutedEventArgs e)
        {
            // A fixed en-US culture keeps month names in English whatever the system culture is.
            IFormatProvider lFormat = new CultureInfo("en-US", true);

            // Prefix "City, Country - <date>: " uses placeholder words when a setting is empty.
            // The date is the one from the last successful read, or DateTime's default if none was
            // parsed.
            string lLocation = ((Properties.Settings.Default.City.Length > 0) ? Properties.Settings.Default.City : "City")
                             + ", " + 
                              ((Properties.Settings.Default.Country.Length > 0) ? Properties.Settings.Default.Country : "Country") 
                              + " - " + mReadDateTime.ToString("MMMM dd, yyy", lFormat) + ": ";
            string lEnd = "";
            // The trailing ", City, Country" is added only when both settings are set.
            if ((Properties.Settings.Default.City.Length > 0) && (Properties.Settings.Default.Country.Length > 0))
            {
                lEnd = ", " + Properties.Settings.Default.City + ", " + Properties.Settings.Default.Country;
            }
            // Every click adds another prefix and suffix to the caption that is already there.
            txb_Caption.Text = lLocation + txb_Caption.Text + lEnd;
        }

        private void btn_ShutterCaption_Click(object sender, RoutedEventArgs e)
        {
            IFormatProvider lFormat = new CultureInfo("en-US", true);

            string lLocation = ((Properties.Settings.Default.City.Length > 0) ? Properties.Settings.Default.City : "City") 
                             + ", " + 
                              ((Properties.Settings.Default.Country.Length > 0) ? Properties.Settings.Default.Country : "Country") 
                              + " - " 
                              + mReadDateTime.ToString("MMMM dd, yyy", lFormat) + ": ";
            string lEnd = "";
            if ((Properties.Settings.Default.City.Length > 0) && (Properties.Settings.Default.Country.Length > 0))
            {
                lEnd = ", " + Properties.Settings.Default.City + ", " + Properties.Settings.Default.Country;
            }
            // Same as the iStock variant, except that only the prefix is upper-cased.
            txb_Caption.Text = lLocation.ToUpper() + txb_Caption.Text + lEnd;
        }

        private void txb_Keywords_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+D tidies spacing and delimiters in place without removing duplicates or
                    // sorting, and the caret position is kept as far as possible.
                    int lOriCI = txb_Keywords.CaretIndex;
                    bool lIsLast = (lOriCI == txb_Keywords.Text.Length);
                    // do for validate
                    txb_Keywords.Text = cleanKeywords(txb_Keywords.Text, false, false);
                    // A caret that was at the end stays at the end, even though cleaning may
                    // change the text length.
                    if (lIsLast)
                    {
                        lOriCI = txb_Keywords.Text.Length;
                    }
                    // Clamped because cleaning can shorten the text below the old caret index.
                    txb_Keywords.CaretIndex = Math.Min(lOriCI, txb_Keywords.Text.Length);
                }
            }
        }

        private void btn_ClearLog_Click(object sender, RoutedEventArgs e)
        {
            txb_Log.Text = "";
        }

        private void txb_Log_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus and caret move to the end of the log so each appended line scrolls into view.
            txb_Log.Focus();
            txb_Log.CaretIndex = txb_Log.Text.Length; // move cursor to the end, so it will check for space to scroll 
            txb_Log.ScrollToEnd(); // this forces it anyway
        }

        private void mni_About_Click(object sender, RoutedEventArgs e)
        {
            AboutWnd lAboutDlg = new AboutWnd();
            // Owned by the main window so it stays on top of it while shown modally.
            lAboutDlg.Owner = this;
            lAboutDlg.ShowDialog();
        }
    }
}
