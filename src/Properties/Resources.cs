using System.Drawing;
using System.IO;

namespace melriza.Properties
{
    /// <summary>
    /// Resources embedded in the assembly. melriza.ico, the tray icon, is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Icon melriza
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("melriza.melriza.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
