// Stand-in for the host program's framework: the contract between the host and the app screens
// that it loads (IAppScreen), the add-on instruments it hands them, and the host's settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace Agilent.InstrDiag.Common
{
    /// <summary>An app screen that the host creates (empty constructor), sets up and shows.</summary>
    public interface IAppScreen
    {
        event EventHandler<AppCallEventArgs> CallbackEvent;
        string AppName { get; }
        string Description { get; }
        Image Icon { get; }
        int Priority { get; }
        string HelpName { get; }
        string HelpID { get; }
        ProductLevel ValidForLevel { get; }
        List<int> ValidForProductNumbers { get; }
        bool ShowBuyHint { get; }
        string DataStoragePath { get; set; }
        bool CheckPrerequisites(List<IAddonInstrument> availableAddons);
        void Init();
        void Release();
    }

    /// <summary>What an app screen asks of the host.</summary>
    public enum AppActions
    {
    }

    public class AppCallEventArgs : EventArgs
    {
        public AppCallEventArgs(AppActions action, object parameter)
        {
        }
    }

    /// <summary>The product level the host runs at, and the level an app screen is valid for.</summary>
    public enum ProductLevel
    {
        None,
        CommonApp,
        LevelPortal,
        Interchangeable,
        FSE,
        Factory
    }

    /// <summary>A lab device (module) as the host's add-ons describe it.</summary>
    public interface ILabDevice : INotifyPropertyChanged
    {
        string Type { get; }
        string Serial { get; }
        string Name { get; }
        string FwRevision { get; }
        Image DeviceImage { get; }
    }

    /// <summary>An instrument add-on of the host: it names itself and keeps the device records.</summary>
    public interface IAddonInstrument
    {
        string AddonName { get; }
        ILabDevice LoadLabDevice(Stream stream);
        ILabDevice CreateLabDevice(string type, string serial);
        Stream SaveLabDevice(ILabDevice device);
    }

    /// <summary>The host's settings.</summary>
    public static class AppSet
    {
        static AppSet()
        {
            Settings = new AppSettings();
        }

        public static AppSettings Settings { get; private set; }

        /// <summary>
        /// The host's data folder: the --data argument of the Host, else the environment variable
        /// INSTRDIAG_DATA, else a folder under the user's home.
        /// </summary>
        public static string AppPath { get; set; }

        public static string GetAppPath()
        {
            if (!string.IsNullOrEmpty(AppPath))
                return AppPath;
            string fromEnvironment = Environment.GetEnvironmentVariable("INSTRDIAG_DATA");
            if (!string.IsNullOrEmpty(fromEnvironment))
                return fromEnvironment;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "InstrDiag");
        }
    }

    public class AppSettings
    {
        public AppSettings()
        {
            ProductLevel = ProductLevel.None;
            AppNameShort = "InstrDiag";
            AppVersion = "1.0";
        }
        public string AppDataPath { get; set; }
        public string DumpPath { get; set; }
        public string LrsPath { get; set; }
        public string AppStoragePath { get; set; }
        public ProductLevel ProductLevel { get; set; }
        public string AppNameShort { get; set; }
        public string AppVersion { get; set; }
    }
}
