using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Agilent.InstrDiag.CommonApps
{
    public static class Helper {
        /// <summary>
        /// Load an Image from an embeded resource 
        /// </summary>
        /// <param name="strResName">full manifest name of the embedded resource, eg MyNamespace.Resources.myImage.png</param>
        /// <returns>loaded icon</returns>
        public static Image LoadIconFromResource(String strResName)
        {
            // The name must match the full manifest name exactly, with namespace and folder, and
            // case counts.
            Stream imgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResName);
            // The caller owns the returned image.
            return Image.FromStream(imgStream);
        }
    };
}
