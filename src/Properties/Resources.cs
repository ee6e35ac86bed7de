using System.Drawing;
using System.Reflection;

namespace Up2Date.Properties
{
    internal static class Resources
    {
        internal static string ApplicationName
        {
            get { return "Up2Date"; }
        }

        /// <summary>
        /// The close box's image (a blank placeholder until the art is had).
        /// </summary>
        internal static Bitmap X
        {
            get { return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Up2Date.Properties.X.png")); }
        }
    }
}
