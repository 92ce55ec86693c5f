/*
 * Imports self-test results from a zip archive into the application's result and device stores,
 * driven from a two-panel form. OnActivated works out where the archive is, from the ArchivePath
 * setter or else a fixed folder under common application data, and shows either a proceed prompt
 * or a not-found message. Pressing OK swaps to the status panel and runs StartImport on the UI
 * thread. That call rebuilds a temp folder, sets storage paths and logging, extracts the archive,
 * counts the result files to size the progress bar, then walks the TestType tree. Each result file
 * is trimmed to its XML, saved as an .lrs file and added to its device record, which is written
 * back as XML, while mLrsCount and mLrsSaved carry progress between the counting and saving steps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.Ctrl;
using Agilent.InstrDiag.LcAddon;
using Ionic.Zip;

namespace Agilent.InstrDiag.DataMigration
{
    public partial class ImportForm : Form
    {
        /// <summary>
        /// Holds either a folder to search, as set by Program, or, once OnActivated finds it, the
        /// full path of the archive file itself; StartImport treats an empty value as no archive.
        /// </summary>
        private string mArchivePath;

        /// <summary>
        /// Extraction folder under the user temp path; set in StartImport and read by UnzipArchive
        /// and RetrieveLRS, so both must run after it is set.
        /// </summary>
        private string mTempPath;
        /// <summary>
        /// Files counted before the walk and files saved during it; the first sets the progress bar
        /// maximum, the second its value.
        /// </summary>
        private int mLrsCount = 0;
        private int mLrsSaved = 0;
        /// <summary>
        /// Set by a /SETUP argument; closes the form unattended when the archive is missing or the
        /// import finishes.
        /// </summary>
        bool mAutoClose = false;

        public ImportForm(string[] args)
        {
            InitializeComponent();
            // The proceed panel fills the form first; btnOk_Click hides it and shows the status
            // panel in its place.
            this.panelProceed.Dock = DockStyle.Fill;
            this.panelStatus.Visible = false;
            if (args.Length > 0)
            {
                foreach (string arg in args)
                {
                    // Contains is case-sensitive and matches /SETUP anywhere inside an argument.
                    if (arg.Contains("/SETUP"))
                    {
                        mAutoClose = true;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; Program passes the result of ParseCmdArgs, which is an existing folder or an
        /// empty string.
        /// </summary>
        public string ArchivePath
        {
            set { mArchivePath = value; }
        }

        /// <summary>
        /// Runs on every activation. Until the archive is found, it looks for it in the folder
        /// given by /PATH:, else in the common application data folder, each time the form gains
        /// focus.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Once mArchivePath holds the found file it is no longer a directory, so later
            // activations skip the search and only refresh the found message.
            if (String.IsNullOrEmpty(mArchivePath) || Directory.Exists(mArchivePath))
            {
                string archivePath = mArchivePath;
                if (String.IsNullOrEmpty(archivePath))
                {
                    archivePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    archivePath = Path.Combine(archivePath, "Agilent");
                    archivePath = Path.Combine(archivePath, "Lab Monitor");
                }
                // The archive file name is fixed; only the folder varies.
                archivePath = Path.Combine(archivePath, "LMDArchive.zip");
                if (File.Exists(archivePath))
                {
                    mArchivePath = archivePath;
                }
                else
                {
                    label1.Text = Strings.PleaseLoadAnArchive;
                    btnCancelStatus.Enabled = true;
                    btnCancelStatus.Text = Strings.ButtonCancel;
                    if (mAutoClose)
                        Close();
                    lblInfo.Text = String.Format(Strings.NotFoundArchive, archivePath);
                    btnOk.Visible = false;
                    // With OK hidden, the cancel button moves to x = 133 and keeps its vertical
                    // position.
                    btnCancelProceed.Location = new Point(133, btnCancelProceed.Top);
                    return;
                }
            }
            lblInfo.Text = String.Format(Strings.FoundArchive, mArchivePath);
            this.Refresh();
        }

        #region Main Logic
        /// <summary>
        /// Runs entirely on the UI thread; the Application.DoEvents calls between steps let the
        /// status panel repaint, and the cancel button stays disabled until the run ends, whether
        /// it succeeds or fails.
        /// </summary>
        private void StartImport()
        {
            // Without a path there is nothing to extract; the message is then formatted with the
            // empty path.
            if (String.IsNullOrEmpty(mArchivePath))
            {
                label2.Text = String.Format(Strings.ErrorFindingArchive, mArchivePath);
                btnCancelStatus.Enabled = true;
                return;
            }
            btnCancelStatus.Enabled = false;
            mTempPath = Path.Combine(Path.GetTempPath(), "LMDArchive");
            //Remove the temp folder if it still exists.
            try
            {
                // A temp folder left by an earlier failed run is deleted first so its files are
                // not mixed into this import; RemoveDir already returns false on errors, and the
                // IOException catch leads to the same message.
                bool retVal = RemoveDir(mTempPath);
                if (!retVal)
                {
                    label2.Text = Strings.ErrorRemovingTempDirectory;
                    btnCancelStatus.Enabled = true;
                    return;
                }
            }
            catch (IOException)
            {
                label2.Text = Strings.ErrorRemovingTempDirectory;
                btnCancelStatus.Enabled = true;
                return;
            }
            Application.DoEvents();
            //Create a new temp folder
            bool creatingResult = CreateDir(mTempPath);
            if (!creatingResult)
            {
                label2.Text = Strings.ErrorCreatingTempDirectory;
                btnCancelStatus.Enabled = true;
                return;
            }
            // InitCtrl must come before the logger, which is created in
            // AppSet.Settings.AppDataPath, and before any save, which writes under LrsPath and
            // AppDataPath.
            InitCtrl();
            Application.DoEvents();
            // start logging
            FileLogger.Create(AppSet.Settings.AppDataPath);
            // init add-ons
            FileController.Instance.LoadTypeAddons();

            // Extract the files from the archive into the temp directory

            UnzipArchive(mArchivePath);
            Application.DoEvents();
            // scan for LRS within the TestType folder within the unzipped LMDArchive
            bool result = RetrieveLRS();
            // On failure the temp folder is kept; the next run deletes it at the start.
            if (!result)
            {
                label2.Text = Strings.ErrorReadingWritingResultFile;
                btnCancelStatus.Enabled = true;
            }
            else
            {
                // A failed cleanup is only logged by RemoveDir; the run still reports done.
                RemoveDir(mTempPath);
                label2.Text = Strings.StatusDone;
                // Fills the bar even when some counted files were skipped without being saved.
                progressBar1.Value = progressBar1.Maximum;
                btnCancelStatus.Enabled = true;
                if(mAutoClose)
                    Close();
            }
        }

        /// <summary>
        /// All four folders sit under the folder from AppSet.GetAppPath; each is created if absent,
        /// and a failed creation is only logged.
        /// </summary>
        private void InitCtrl()
        {
            string appStoragePath = AppSet.GetAppPath();
            AppSet.Settings.AppDataPath = Path.Combine(appStoragePath, "Data");
            AppSet.Settings.DumpPath = Path.Combine(appStoragePath, "Dumps");
            AppSet.Settings.LrsPath = Path.Combine(appStoragePath, "Results");
            AppSet.Settings.AppStoragePath = Path.Combine(appStoragePath, "AppStorage");

            CreateDir(AppSet.Settings.AppDataPath);
            CreateDir(AppSet.Settings.DumpPath);
            CreateDir(AppSet.Settings.LrsPath);
            CreateDir(AppSet.Settings.AppStoragePath);
            return;
        }

        // Create a sub-directory if it is not present.
        private bool CreateDir(string path)
        {
            // Returns true when the folder already exists or was created, and false after logging
            // any exception.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);

                }
                catch (Exception e)
                {
                    FileLogger.Write(LogCategory.Ctrl, LogLevel.Error, "IS-Import - creating dir: " + path + " --- Msg: " + e.Message);
                    return false;
                }
            }
            return true;
        }

        // Remove a sub-directory if it is present.
        private bool RemoveDir(string path)
        {
            // Deletes recursively with all contents; a missing folder counts as success.
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception e)
                {
                    FileLogger.Write(LogCategory.Ctrl, LogLevel.Error, "IS-Import - removing dir: " + path + " --- Msg: " + e.Message);
                    return false;
                }
            }
            return true;
        }

        private void UnzipArchive(string archivePath)
        {
            label2.Text = Strings.StatusExtractingArchive;
            Application.DoEvents();
            // Extracts every entry into mTempPath, which StartImport has just recreated empty.
            ZipFile zip = new ZipFile(archivePath);
            zip.ExtractAll(mTempPath);
        }

        private bool RetrieveLRS()
        {
            // Results are looked for under TestType in the extracted archive; if that folder is
            // absent, both the count and the walk find nothing and the import reports success with
            // nothing saved.
            DirectoryInfo dirInfo = (new DirectoryInfo(Path.Combine(mTempPath, "TestType")));

            mLrsCount = CountResults(dirInfo);
            // With a maximum of 0 the bar stays empty; each save raises its value by one.
            progressBar1.Maximum = mLrsCount;
            Application.DoEvents();
            if (!SearchDirForLRS(dirInfo))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same folder rules as SearchDirForLRS: a folder whose name contains %3A
        /// counts its own files without descending, and any other folder sums its subfolders. For
        /// example, TestType with two device folders holding 3 and 4 files gives 7.
        /// </summary>
        private int CountResults(DirectoryInfo dirInfo)
        {
            int count = 0;
            // A missing folder counts as having no results, as in SearchDirForLRS.
            if (!dirInfo.Exists)
                return count;
            if (dirInfo.Name.Contains("%3A"))
            {
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    count++;
                }
                return count;
            }
            else
            {
                foreach (DirectoryInfo digInfo in dirInfo.GetDirectories())
                {
                    count += CountResults(digInfo);
                }
                return count;
            }
        }

        private bool SearchDirForLRS(DirectoryInfo dirInfo)
        {
            // A device folder is recognised by %3A in its name; any other folder is treated as a
            // grouping folder and searched recursively.
            if (dirInfo.Name.Contains("%3A"))
            {
                // The name is read by position, with characters 0 to 5 as the device type and 9 to
                // 18 as the serial, so it needs at least 19 characters.
                string devType = dirInfo.Name.Substring(0, 6);
                string devSerial = dirInfo.Name.Substring(9, 10);

                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    string fileText = "";
                    try
                    {
                        // A read failure ends the whole walk, not just this folder.
                        fileText = File.ReadAllText(fileInfo.FullName);
                    }
                    catch (Exception e)
                    {
                        FileLogger.Write(LogCategory.Ctrl, LogLevel.Error, "IS-Import - Error reading File: " + fileInfo.FullName + " --- Msg: " + e.Message);
                        return false;
                    }

                    // Keeps only the text from the XML declaration through the closing TESTSET
                    // tag, dropping anything before or after it. A file without either holds no
                    // whole result and is skipped.
                    int start = fileText.IndexOf("<?xml ");
                    int end = fileText.IndexOf("</TESTSET>");
                    if (start == -1 || end == -1)
                    {
                        continue;
                    }
                    // Adds the 10 characters of the closing tag so it is kept; for example start 5
                    // and the tag at 200 give end 210 and a substring of length 205 covering
                    // indices 5 to 209.
                    end += 10;
                    fileText = fileText.Substring(start, end - start);

                    int indStart = fileText.IndexOf("<TESTSTOPTIME>");
                    int indEnd = fileText.IndexOf("</TESTSTOPTIME>");
                    // A file without a stop time is skipped without an error; the remaining files
                    // in the folder are still read.
                    if (indStart == -1)
                    {
                        continue;
                    }

                    // 14 is the length of the opening tag; for example the opening tag at 100 and
                    // the closing tag at 130 give length 16, the text from 114 up to 130.
                    int length = (indEnd - 14) - (indStart);
                    // The default DateTime, formatted as text, is the fallback; it replaces the
                    // extracted text when the closing tag is missing, since the negative length
                    // makes Substring throw, or when the text does not parse.
                    DateTime nonsense = new DateTime();
                    string strDateTime = nonsense.ToString();
                    try
                    {
                        strDateTime = fileText.Substring(indStart + 14, length);
                        // Parsed only to check it; the string is parsed again for the SaveLRS
                        // call.
                        DateTime temp = DateTime.Parse(strDateTime);
                    }
                    catch (Exception)
                    {
                        nonsense = new DateTime();
                        strDateTime = nonsense.ToString();
                    }

                    // A failed save stops the walk, so the remaining files and folders are not
                    // processed.
                    bool retVal = SaveLRS(devType, devSerial, fileText, DateTime.Parse(strDateTime));
                    if (!retVal)
                        return false;

                }
            }
            else
            {
                //We must be in the type folder, so search all subfolders.
                try
                {
                    // A DirectoryNotFoundException here, as for a missing TestType folder, leaves
                    // this branch returning true.
                    DirectoryInfo[] subDirInfos = dirInfo.GetDirectories();

                    foreach (DirectoryInfo subDirInfo in subDirInfos)
                    {
                        bool retVal = SearchDirForLRS(subDirInfo);
                        if (!retVal)
                            return false;
                    }
                }
                catch (DirectoryNotFoundException)
                {
                }

            }
            return true;
        }

        /// <summary>
        /// Writes one result as an .lrs file, then loads or creates the matching device record,
        /// adds the result to it and rewrites the device XML. Returns false on a write failure, a
        /// missing add-on or a failed AddResult.
        /// </summary>
        private bool SaveLRS(string devType, string devSerial, string lrsText, DateTime logTime)
        {
            string dateFormat = "dd-MM-yyyy_HH-mm_ff";
            // The name depends only on the stop time down to hundredths of a second, so results
            // from different devices with the same time share one name.
            string fileName = "LDT_Diagnosis_" + logTime.ToString(dateFormat) + ".lrs";
            string lrsFile = Path.Combine(AppSet.Settings.LrsPath, fileName);
            label2.Text = fileName;
            label2.Refresh();
            // An existing file is left untouched, yet the result is still added to the device
            // record below.
            if (!File.Exists(lrsFile))
            {
                try
                {
                    File.WriteAllText(lrsFile, lrsText);
                }
                catch (Exception exc)
                {
                    FileLogger.Write(LogCategory.Ctrl, LogLevel.Error, "IS-Import - Error writing File: " + lrsFile + " --- Msg: " + exc.Message);
                    return false;
                }
            }

            // 16 and 12 are the lengths of the opening markers, so each substring starts just
            // after its marker and runs up to the closing text.
            int start = lrsText.IndexOf("NAME_LOCALIZED=\"") + 16;
            int end = lrsText.IndexOf("\" DESCRIPTION=\"");
            string title = lrsText.Substring(start, end - start);

            start = lrsText.IndexOf("<TESTSTATUS>") + 12;
            end = lrsText.IndexOf("</TESTSTATUS>");
            string testStatusText = lrsText.Substring(start, end - start);

            LogResult result = new LogResult();
            result.DeviceType = devType;
            result.DeviceSerial = devSerial;
            result.FilePath = fileName;
            result.InstrumentResult = false;
            result.TimeStamp = logTime;
            result.Result = testStatusText;
            result.Title = title;
            result.LogType = ResultType.SELFTEST.ToString();

            // Earlier device state is read from type-serial.xml in the data folder, but the save
            // below names the file from UniqueId with colons turned to dashes, so a later result
            // reloads it only when those two names agree.
            FileInfo lrsPath = new FileInfo(Path.Combine(AppSet.Settings.AppDataPath, devType + "-" + devSerial + ".xml"));
            LcDevice lcDev = null;
            IAddonInstrument typeAddon = null;
            // Takes the first add-on with the matching name; without one the walk stops, though
            // the .lrs file above has already been written.
            foreach (IAddonInstrument strategy in LabAddons.InstrumentAddons)
            {
                if (strategy.AddonName == "Agilent LC/CE")
                {
                    typeAddon = strategy;
                    break;
                }
            }
            if (typeAddon == null)
            {
                return false;
            }

            if (lrsPath.Exists)
            {
                FileStream fs = new FileStream(lrsPath.FullName, FileMode.Open, FileAccess.Read);
                using (fs)
                {
                    lcDev = (typeAddon.LoadLabDevice(fs)) as LcDevice;
                }
            }
            // Covers both a missing device file and a loaded device that is not an LcDevice.
            if (lcDev == null)
            {
                lcDev = (typeAddon.CreateLabDevice(devType, devSerial)) as LcDevice;
            }

            try
            {
                lcDev.AddResult(result);
            }
            catch (Exception exc)
            {
                FileLogger.Write(LogCategory.Ctrl, LogLevel.Error, "IS-Import - Error adding Log: " + lcDev.UniqueId + " --- Msg: " + exc.Message);
                return false;
            }

            Stream labDevStream = typeAddon.SaveLabDevice(lcDev);
            using (labDevStream)
            {
                // Rewinds before reading, since the returned stream may be positioned at its end.
                labDevStream.Position = 0;
                string devStoreName = lcDev.UniqueId.Replace(":", "-");
                devStoreName += ".xml";
                devStoreName = Path.Combine(AppSet.Settings.AppDataPath, devStoreName);

                // FileMode.Create replaces any earlier device file of the same name.
                using (FileStream file = new FileStream(devStoreName, FileMode.Create))
                {
                    byte[] bytes = new byte[labDevStream.Length];
                    labDevStream.Read(bytes, 0, (int)bytes.Length);
                    file.Write(bytes, 0, bytes.Length);
                }
            }

            mLrsSaved++;
            try
            {
                // The catch keeps any failure to update the bar from stopping the import.
                progressBar1.Value = mLrsSaved;
                Application.DoEvents();
            }
            catch (Exception)
            {
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Closes the form from the status panel.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the status panel before the import starts so its progress is visible; this call
        /// returns only when StartImport ends.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.panelProceed.Visible = false;
            this.panelStatus.Dock = DockStyle.Fill;
            this.panelStatus.Visible = true;
            Application.DoEvents();
            StartImport();
        }

        private void btnCancelProceed_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
