/*
 * Starts the import tool. It registers an assembly resolver for the LC add-on library, reads an
 * optional /PATH: folder from the command line and runs ImportForm with all arguments and that
 * folder. The resolver is attached before the form is created, so types from that library that are
 * needed later load from the add-on folder under the startup directory.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace Agilent.InstrDiag.DataMigration
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string archivePath = ParseCmdArgs(args);
            ImportForm frmImport = new ImportForm(args);
            frmImport.ArchivePath = archivePath;

            Application.Run(frmImport);


        }


        private static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("Agilent.InstrDiag.LcAddonMain"))
            {
                // The path is fixed relative to the executable's folder.
                string dllPath = Application.StartupPath + "\\Addons\\Agilent_LC-CE\\Agilent.InstrDiag.LcAddonMain.dll";
                Assembly assembly = Assembly.LoadFrom(dllPath, AppDomain.CurrentDomain.Evidence);
                return assembly;
            }
            // Other assembly names return null, so their normal load failure stands.
            return null;
        }

        /// <summary>
        /// Returns the first "/PATH:" argument that names an existing directory, or an empty
        /// string. The form looks for the archive in that directory, or, given an empty string,
        /// in its default location.
        /// </summary>
        private static string ParseCmdArgs(string[] args)
        {
            if (args.Length > 0)
            {
                foreach (string arg in args)
                {
                    if (arg.Contains("/PATH:"))
                    {
                        // Takes the text after the marker, so "/PATH:folder" yields "folder"; an
                        // argument naming a missing folder is passed over for the next one.
                        string archivePath = arg.Substring(arg.IndexOf("/PATH:") + "/PATH:".Length);
                        if (System.IO.Directory.Exists(archivePath))
                        {
                            return archivePath;
                        }
                    }
                }
            }
            return string.Empty;
        }

    }
}
