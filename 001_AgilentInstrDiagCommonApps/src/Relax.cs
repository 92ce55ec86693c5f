/*
 * Hosts the box-pushing puzzle as an app screen. Init installs an application-wide key filter,
 * reads per-user progress from a text file and builds the rules and board for the saved level;
 * Release removes the filter and writes the progress back. Arrow keys reach NextMove through
 * PreFilterMessage, which asks the rules to move, repaints the board and updates the status label.
 * Progress is kept in _mUsers as name|level lines, and _mUserID is only ever set to 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.UI;
using System.IO;
using System.Reflection;

namespace Agilent.InstrDiag.CommonApps
{
    public partial class Relax : UserControl, IAppScreen, IMessageFilter
    {
        private event EventHandler<AppCallEventArgs> _callbackEvent;

        public Relax()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stored in DataStoragePath with one user per line in the form name|level, for example
        /// User1|7.
        /// </summary>
        const string mStorageFileName = "RelaxData.txt";

        const int mMaxLevels = 40;

        /// <summary>
        /// Assigned through DataStoragePath; it must be set before Init and Release, which combine
        /// it with mStorageFileName.
        /// </summary>
        string _mDataPath = "";

        #region private methods

        /// <summary>
        /// Raw lines from the storage file; ReadData replaces them with a single User1|1 line when
        /// the file is missing or has no valid name|level line.
        /// </summary>
        string[] _mUsers = null;
        int _mUserID = 0;
        RelaxBoard relaxBoard = null;
        RelaxRules relaxRules = null;

        /// <summary>
        /// Takes the level from the selected user's entry and clamps it. User1|7 gives 7, User1|99
        /// gives 40, and User1|abc gives 1, because a failed TryParse leaves 0. A malformed entry
        /// keeps the default of 1.
        /// </summary>
        private void StartGame()
        {
            int number = 1;
            if ((_mUsers != null) && (_mUserID < _mUsers.Length) && (_mUsers[_mUserID].Split('|').Length == 2))
            {
                Int32.TryParse(_mUsers[_mUserID].Split('|')[1], out number);
                number = Math.Max(1, Math.Min(number, mMaxLevels));
            }
            labelLevel.Text = String.Format(Resources.Strings.RelaxAppNumberOfLevels, number, mMaxLevels);

            relaxRules = new RelaxRules(log);
            // Level data is an XML resource embedded in this assembly; without it no level is
            // loaded and only an error text is shown.
            Stream res = Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Agilent.InstrDiag.CommonApps.Resources.boxworld.xml");
            if (res == null)
            {
                labelInfo.Text = "Error: no level data found";
            }
            else
            {
                relaxRules.LoadLevels(res);
                relaxRules.LoadLevel(number);
            }

            Image img = Helper.LoadIconFromResource("Agilent.InstrDiag.CommonApps.Resources.AgilentLC.png");
            relaxBoard = new RelaxBoard(null, new Logger(log), relaxRules, img);
            relaxBoard.Bounds = panelGame.ClientRectangle;
            panelGame.Controls.Add(relaxBoard);
        }

        /// <summary>
        /// Maps an arrow key to a one-cell step, with y growing downward; Escape and other keys
        /// make no move. Returns true only when the rules accepted the move, which tells
        /// PreFilterMessage to swallow the key.
        /// </summary>
        private bool NextMove(Keys key)
        {
            bool handled = false;
            Move m = null;
            switch (key)
            {
                case Keys.Up: m = relaxRules.TryMove(0, -1, true); break;
                case Keys.Down: m = relaxRules.TryMove(0, +1, true); break;
                case Keys.Left: m = relaxRules.TryMove(-1, 0, true); break;
                case Keys.Right: m = relaxRules.TryMove(+1, 0, true); break;
                case Keys.Escape: break;
            }
            if (m != null)
            {
                handled = true;
                relaxBoard.Repaint();
                int number = relaxRules.MoveCount;
                // MoveCount already includes this move here, because TryMove recorded it in the
                // history.
                if (relaxRules.Solved)
                {
                    labelInfo.ForeColor = System.Drawing.Color.Red;
                    labelInfo.Text = String.Format(Resources.Strings.RelaxAppSolvedNumberOfMoves, number);

                    //次のレベルに進める
                    int newNumber = 1;
                    // Advances the stored level by one, so User1|7 becomes User1|8 and an
                    // unparsable level becomes 1. The board is not reloaded here; the next
                    // StartGame, run from Init, loads the new level.
                    if ((_mUsers != null) && (_mUserID < _mUsers.Length) && (_mUsers[_mUserID].Split('|').Length == 2))
                    {
                        Int32.TryParse(_mUsers[_mUserID].Split('|')[1], out newNumber);
                        newNumber++;
                    }
                    _mUsers[_mUserID] = _mUsers[_mUserID].Split('|')[0] + "|" + newNumber.ToString();
                }
                else if (number == 1)
                {
                    labelInfo.Text = Resources.Strings.RelaxAppFirstMove;
                }
                else
                {
                    labelInfo.Text = String.Format(Resources.Strings.RelaxAppNumberOfMoves, number);
                }
            }
            return handled;
        }

        private void panelGame_Resize(object sender, EventArgs e)
        {
            if (relaxBoard != null)
            {
                relaxBoard.Bounds = panelGame.ClientRectangle;
            }
        }
        /// <summary>
        /// This is the subroutine called by the game classes that
        /// want to log their results. For simplicity, all messages
        /// are just printed to stdout.
        /// </summary>
        private void log(string s)
        {
            Console.WriteLine(s);
        }

        /// <summary>
        /// Fills the hidden user combo box with the names from name|level lines and always leaves
        /// entry 0 selected.
        /// </summary>
        private void ReadData()
        {
            string path = Path.Combine(_mDataPath, mStorageFileName);
            if (File.Exists(path))
            {
                _mUsers = File.ReadAllLines(path);
                foreach (string line in _mUsers)
                {
                    string[] splitted = line.Split('|');
                    if (splitted.Length == 2)
                        comboBox1.Items.Add(splitted[0]);
                }
            }

            if (comboBox1.Items.Count == 0)
            {
                _mUsers = new String[1] { "User1|1" };
                comboBox1.Items.Add("User1");
            }
            comboBox1.SelectedIndex = 0;
            _mUserID = 0;
        }

        /// <summary>
        /// Rewrites the whole file with the current user's line first and the others after it in
        /// their old order. For example, users [A,B,C] with _mUserID 1 are written as B,A,C.
        /// </summary>
        private void WriteData()
        {
            if ((_mUsers != null) && (_mUsers.Length > 0))
            {
                string path = Path.Combine(_mDataPath, mStorageFileName);
                List<String> neu = new List<string>();
                neu.Add(_mUsers[_mUserID]);
                for (int i = 0; i < _mUsers.Length; i++)
                {
                    if (i != _mUserID)
                        neu.Add(_mUsers[i]);
                }
                File.WriteAllLines(path, neu.ToArray());
            }
        }
        #endregion private methods

        #region IAppScreen

        public string AppName
        {
            get { return Resources.Strings.RelaxAppName; }
        }

        public string Description
        {
            get { return Resources.Strings.RelaxAppDescription; }
        }

        public Image Icon
        {
            get { return Helper.LoadIconFromResource("Agilent.InstrDiag.CommonApps.Resources.games_badge.png"); }
        }

        public int Priority
        {
            get { return 2000000; }
        }

        public String HelpName
        {
            get { return "LabAdvisorApps"; }
        }

        public String HelpID
        {
            get { return ""; }
        }

        /// <summary>
        /// App version information, allows to migrate data from older versions
        /// </summary>
        public int MajorVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// App version information, allows to migrate data from older versions
        /// </summary>
        public int MinorVersion
        {
            get { return 0; }
        }

        public ProductLevel ValidForLevel
        {
            get { return ProductLevel.CommonApp; }
        }

        /// <summary>
        /// Return null if app is valid for all products, or
        /// return list with all product numbers the app is
        /// valid for.
        /// </summary>
        public List<int> ValidForProductNumbers
        {
            get { return null; }
        }

        public bool ShowBuyHint
        {
            get { return false; }
        }

        public String DataStoragePath
        {
            get { return _mDataPath; }
            set { _mDataPath = value; }
        }

        /// <summary>
        /// ReadData has to run before StartGame, which reads the level from _mUsers.
        /// </summary>
        public void Init()
        {
            Application.AddMessageFilter(this);

            ReadData();
            StartGame();
        }

        /// <summary>
        /// Progress is saved only here, so a solved level reaches the file only when the screen is
        /// released.
        /// </summary>
        public void Release()
        {
            Application.RemoveMessageFilter(this);

            WriteData();
        }

        public bool CheckPrerequisites(List<IAddonInstrument> availableAddons)
        {
            return true;
        }

        public event EventHandler<AppCallEventArgs> CallbackEvent
        {
            add { _callbackEvent += value; }
            remove { _callbackEvent -= value; }
        }

        #endregion IAppScreen

        #region IMessageFilter

        /// <summary>
        /// Sees key-down messages for the whole application while the filter is installed. The
        /// virtual key code in WParam is cast to Keys, and returning true consumes the message so
        /// the focused control does not also get the key.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == Winuser.WM_KEYDOWN)
            {
                return NextMove((Keys)m.WParam.ToInt32());
            }
            return false;
        }

        #endregion IMessageFilter
    }
}
