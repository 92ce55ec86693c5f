// Stand-in for the host program: finds the app screens in the parts' assemblies and creates
// and shows them as the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.Ctrl;

namespace Host
{
    public static class AppLoader
    {
        /// <summary>Every IAppScreen class in the assemblies beside the Host.</summary>
        public static List<Type> AppScreenTypes()
        {
            return TypesBesideHost(typeof(IAppScreen));
        }

        /// <summary>Every class with an empty constructor, beside the Host, that is a baseType.</summary>
        public static List<Type> TypesBesideHost(Type baseType)
        {
            List<Type> found = new List<Type>();
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                Type[] types;
                try { types = Assembly.LoadFrom(dll).GetTypes(); }
                catch (Exception) { continue; }
                found.AddRange(types.Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null));
            }
            return found;
        }

        /// <summary>The app screen class with this class name (short or full) or AppName.</summary>
        public static Type Find(string name)
        {
            foreach (Type t in AppScreenTypes())
            {
                if (t.Name == name || t.FullName == name)
                    return t;
            }
            foreach (Type t in AppScreenTypes())
            {
                if (AppName(t) == name)
                    return t;
            }
            return null;
        }

        /// <summary>The AppName of an app screen class, read from a fresh instance.</summary>
        public static string AppName(Type type)
        {
            IAppScreen screen = (IAppScreen)Activator.CreateInstance(type);
            string name = screen.AppName;
            (screen as IDisposable)?.Dispose();
            return name;
        }

        /// <summary>
        /// Creates the screen as the host does: empty constructor, DataStoragePath set,
        /// CheckPrerequisites with the loaded add-ons, then Init. Null when its prerequisites fail.
        /// </summary>
        public static IAppScreen Create(Type type)
        {
            IAppScreen screen = (IAppScreen)Activator.CreateInstance(type);
            string dataPath = AppSet.GetAppPath();
            Directory.CreateDirectory(dataPath);
            screen.DataStoragePath = dataPath;
            FileController.Instance.LoadTypeAddons();
            if (!screen.CheckPrerequisites(LabAddons.InstrumentAddons))
                return null;
            screen.Init();
            return screen;
        }

        /// <summary>A window showing the screen docked; closing it calls Release.</summary>
        public static Form Open(IAppScreen screen)
        {
            Form window = new Form { Text = screen.AppName, Width = 1024, Height = 768 };
            Control control = (Control)screen;
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            // the host's status line: the newest status message of the screen
            Label status = new Label { Dock = DockStyle.Bottom, Height = 24 };
            window.Controls.Add(status);
            EventHandler showStatus = (s, e) => { if (window.IsHandleCreated) window.BeginInvoke((Action)(() => status.Text = UIController.Instance.StatusText)); };
            UIController.Instance.StatusChanged += showStatus;
            window.FormClosed += (s, e) => UIController.Instance.StatusChanged -= showStatus;
            window.FormClosed += (s, e) => screen.Release();
            return window;
        }
    }
}
