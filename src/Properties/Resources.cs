using System.Drawing;
using System.IO;

namespace RadioHubTrayApp.Properties
{
    /// <summary>
    /// The tray menu's images and the tray icon, read from the files in Properties/ that the
    /// exe embeds. The files are blank placeholders: the program's art is not part of the project.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap TextFile => new Bitmap(Open("TextFile.png"));

        internal static Bitmap Exit => new Bitmap(Open("Exit.png"));

        internal static Icon SystemTrayApp => new Icon(Open("SystemTrayApp.ico"));

        private static Stream Open(string fileName)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("RadioHubTrayApp.Properties." + fileName);
        }
    }
}
