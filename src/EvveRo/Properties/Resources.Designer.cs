using System.Drawing;
using System.Globalization;
using System.Resources;

namespace EvveRo.Properties
{
    /// <summary>
    /// The program's resources. The strings come from Resources.resx (embedded as
    /// EvveRo.Properties.Resources.resources); the images are blank placeholders made in code, so
    /// the build needs no preserialized bitmaps and runs the same on .NET Framework and Mono.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("EvveRo.Properties.Resources", typeof(Resources).Assembly));

        internal static string json => ResourceManager.GetString("json", Culture);
        internal static string EncKey => ResourceManager.GetString("EncKey", Culture);

        private static Bitmap Blank(int width, int height) => new Bitmap(width, height);

        internal static Bitmap CSV_24x24 => Blank(24, 24);
        internal static Bitmap Excel_24x24 => Blank(24, 24);
        internal static Bitmap MsAccess_24x24 => Blank(24, 24);
        internal static Bitmap MySQL24x24 => Blank(24, 24);
        internal static Bitmap ODBC_24x24 => Blank(24, 24);
        internal static Bitmap Postgres24x24 => Blank(24, 24);
        internal static Bitmap edit1 => Blank(16, 16);
        internal static Bitmap list_refresh => Blank(16, 16);
        internal static Bitmap misc_help => Blank(16, 16);
        internal static Bitmap misc_search => Blank(16, 16);
        internal static Bitmap ParseOFF_c => Blank(16, 16);
        internal static Bitmap ParseON_c => Blank(16, 16);
        internal static Bitmap password_hide => Blank(16, 16);
        internal static Bitmap password_lock => Blank(16, 16);
        internal static Bitmap password_show => Blank(16, 16);
        internal static Bitmap password_unlock => Blank(16, 16);
        internal static Bitmap source_agentoff => Blank(16, 16);
        internal static Bitmap source_delete => Blank(16, 16);
        internal static Bitmap source_refresh => Blank(16, 16);
        internal static Bitmap source_refreshagent => Blank(16, 16);
        internal static Bitmap Splash => Blank(32, 32);
        internal static Bitmap Tableau => Blank(16, 16);
        internal static Bitmap target_collapse => Blank(16, 16);
        internal static Bitmap target_edit => Blank(16, 16);
        internal static Bitmap target_expand => Blank(16, 16);
        internal static Bitmap WorkFolder => Blank(16, 16);
    }
}
