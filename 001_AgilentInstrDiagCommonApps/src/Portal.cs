/*
 * Provides a user control, used as an app screen, that opens a compiled help file from a path the
 * user chooses and shows web pages from a drop-down list in an embedded browser. The host sets
 * DataStoragePath and then calls Init. Init restores the saved help path and any extra links from
 * two text files in that folder, merges those links with the built-in ones, and selects the first
 * link so it loads. Opening a valid help file saves its path for the next Init, and the arrow
 * pictures step back and forward through the browser history.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using System.IO;
using System.Drawing;

namespace Agilent.InstrDiag.CommonApps
{
    public partial class Portal : UserControl, IAppScreen
    {
        public Portal()
        {
            InitializeComponent();
        }

        #region IAppScreen Members

        public event EventHandler<AppCallEventArgs> CallbackEvent;

        public string AppName
        {
            get { return Resources.Strings.PortalAppName; }
        }
        public string Description
        {
            get { return Resources.Strings.PortalAppDescription; }
        }
        public Image Icon
        {
            // Loads a new image from the embedded resource every time the property is read.
            get { return Helper.LoadIconFromResource( "Agilent.InstrDiag.CommonApps.Resources.ServicePortal_32.png");  }
        }
        public int Priority
        {
            get { return 10000; }
        }
        public string HelpName
        {
            get { return "LabAdvisorApps"; }
        }
        public string HelpID
        {
            get { return "Apps_ServicePortal_Descr.html"; }
        }
        public ProductLevel ValidForLevel
        {
            get { return ProductLevel.LevelPortal; }
        }
        public List<int> ValidForProductNumbers
        {
            get { return null; }
        }
        public bool ShowBuyHint
        {
            get { return false; }
        }
        private string mDataPath = "";
        /// <summary>
        /// Must be set before Init, because ReadData combines it with the storage file names; if
        /// left empty, both files are looked up relative to the current directory.
        /// </summary>
        public string DataStoragePath
        {
            get { return mDataPath; }
            set { mDataPath = value; }
        }

        public bool CheckPrerequisites(List<IAddonInstrument> availableAddons)
        {
            return true;
        }
        public void Init()
        {
            // Default path, replaced in ReadData only when the saved file holds exactly one line.
            tbPathSNV.Text = @"C:\snviewer\SNViewer.chm";
            ReadData();
            AddBuiltInLinks();
            foreach ( LinkData link in mLinks )
                cmbLinks.Items.Add(link);
            // Index 0 always exists because the five built-in links are always added. Setting it
            // raises SelectedIndexChanged, which sends the browser to that link.
            cmbLinks.SelectedIndex = 0;
        }
        public void Release()
        {}
        #endregion
        #region own members
        /// <summary>
        /// Holds the links in the same order as cmbLinks and is filled only during Init.
        /// </summary>
        List<LinkData> mLinks = new List<LinkData>();
        private void AddBuiltInLinks()
        {
            mLinks.Add(new LinkData(Resources.Strings.PortalLink_LabAdvisor, Resources.Strings.PortalLinkGroup_Intranet, @"http://advisor.service.example/index.html"));
            mLinks.Add(new LinkData(Resources.Strings.PortalLink_SupportPortal, Resources.Strings.PortalLinkGroup_Intranet, @"http://intranet.vendor.example/sites/partners/support/default.aspx"));
            mLinks.Add(new LinkData(Resources.Strings.PortalLink_LCFirmware, Resources.Strings.PortalLinkGroup_Internet, @"http://intranet.vendor.example/sites/partners/support/Product%20Pages/LC%20Products%20Firmware.aspx"));
            mLinks.Add(new LinkData(Resources.Strings.PortalLink_LCTroubleshooting, Resources.Strings.PortalLinkGroup_Internet, @"http://www.vendor.example/en-US/Products/columns-supplies/lc-lc-mscolumns/Pages/lctroubleshootingvideos.aspx"));
            mLinks.Add(new LinkData(Resources.Strings.PortalLink_CommunicationTraining, Resources.Strings.PortalLinkGroup_Internet, @"http://www.university.example/~someuser/dilbert.html"));
        }
        private void ReadData()
        {
            string totalPath = Path.Combine(mDataPath, mStorageFileName);
            if (File.Exists(totalPath))
            {
                // Read data
                string[] content = File.ReadAllLines(totalPath);
                // A file that is empty or has two or more lines is ignored, and the default path
                // stays.
                if ( content.Length == 1)
                {
                    this.tbPathSNV.Text = content[0];
                }
            }
            // now read the links
            totalPath = Path.Combine(mDataPath, mStorageFileName2);
            if (File.Exists(totalPath))
            {
                // Read data
                string[] content = File.ReadAllLines(totalPath);
                foreach ( string line in content)
                {
                    // Each line becomes both the title and the address of a link in the Internet
                    // group, with no check here, so a blank line also becomes an entry.
                    mLinks.Add(new LinkData( line, Resources.Strings.PortalLinkGroup_Internet, line));
                }
            }
        }
        private void WriteData()
        {
            string totalPath = Path.Combine(mDataPath, mStorageFileName);
            // Overwrites the file with just the current path, which is the one-line form ReadData
            // accepts.
            File.WriteAllLines( totalPath, new string[] { tbPathSNV.Text});
        }
        #endregion

        private void btnOpen_Click(object sender, EventArgs e)
        {
            errorProvider1.Clear();
            // The suffix check is case-sensitive, so a path ending in ".CHM" is rejected and the
            // error icon appears beside the text box.
            if (File.Exists(this.tbPathSNV.Text) && tbPathSNV.Text.EndsWith( ".chm"))
            {
                Help.ShowHelp(this, this.tbPathSNV.Text, HelpNavigator.Topic);
                // The path is saved only after the help file has been shown, so a rejected path
                // never replaces the stored one.
                WriteData();
            }
            else
            {
                errorProvider1.SetError(this.tbPathSNV, Resources.Strings.PortalAppOpenCHMError);
            }
        }
        const string mStorageFileName = "NoteViewerData.txt";
        const string mStorageFileName2 = "NoteViewerLinks.txt";


        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = @"Help File (*.chm)|*.chm";
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                tbPathSNV.Text = ofd.FileName;
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            LinkData data = cmbLinks.SelectedItem as LinkData;
            // Only absolute URLs are accepted. A blank or relative line in the links file is
            // not loaded.
            Uri uriResult;
            // If parsing fails, the browser stays on its current page.
            if (Uri.TryCreate(data.LinkURL, UriKind.Absolute, out uriResult))
                browserCtrl.Url = uriResult;
        }

        private void picBack_Click(object sender, EventArgs e)
        {
            this.browserCtrl.GoBack();
        }

        private void picForward_Click(object sender, EventArgs e)
        {
            this.browserCtrl.GoForward();
        }

        private void browserCtrl_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // An arrow is hidden when the browser has no history in that direction, and this is
            // refreshed after every completed navigation.
            this.picBack.Visible = this.browserCtrl.CanGoBack;
            this.picForward.Visible = this.browserCtrl.CanGoForward;
        }
    }

    class LinkData
    {
        public string LinkTitel;
        public string LinkGroup;
        public string LinkURL;

        public LinkData(string linkTitel, string linkGroup, string linkURL)
        {
            this.LinkTitel = linkTitel;
            this.LinkGroup = linkGroup;
            this.LinkURL = linkURL;
        }
        /// <summary>
        /// The combo box shows this text for each item, so the title is what the user picks from.
        /// </summary>
        public override string ToString()
        {            
            return LinkTitel;
        }
    }
}
