// The part's strongly typed resources (Resources.resx beside this file).
namespace Agilent.InstrDiag.UIControls.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Agilent.InstrDiag.UIControls.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap add { get { return (Bitmap)ResourceManager.GetObject("add", resourceCulture); } }
        internal static Bitmap delete { get { return (Bitmap)ResourceManager.GetObject("delete", resourceCulture); } }
        internal static Bitmap Navigation_Expanded { get { return (Bitmap)ResourceManager.GetObject("Navigation_Expanded", resourceCulture); } }
        internal static Bitmap Navigation_Collapsed { get { return (Bitmap)ResourceManager.GetObject("Navigation_Collapsed", resourceCulture); } }
        internal static Bitmap Filter1 { get { return (Bitmap)ResourceManager.GetObject("Filter1", resourceCulture); } }
        internal static Bitmap Generic_System { get { return (Bitmap)ResourceManager.GetObject("Generic_System", resourceCulture); } }
        internal static string RowModuleSerialNumber { get { return ResourceManager.GetString("RowModuleSerialNumber", resourceCulture); } }
        internal static string RowModuleFirmware { get { return ResourceManager.GetString("RowModuleFirmware", resourceCulture); } }
    }
}
