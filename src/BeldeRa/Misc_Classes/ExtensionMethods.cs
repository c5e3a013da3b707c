using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;

namespace BeldeRa.Misc_Classes
{
    /// <summary>
    /// Keeps a window's place and size across runs, stored per user under a key of the caller's
    /// choosing.
    /// </summary>
    public static class ExtensionMethods
    {
        private const string RegistryPath = @"Software\Brasatec\Logger";

        public static void SaveWindowSettings(this Form form, string key)
        {
            // A minimised or maximised window keeps the bounds it had when it was last normal.
            var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            using (var registryKey = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                registryKey.SetValue(key, $"{bounds.X},{bounds.Y},{bounds.Width},{bounds.Height}");
            }
        }

        public static void RestoreWindowSettings(this Form form, string key)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                // With nothing stored yet, the window keeps its designed place and size.
                var parts = (registryKey?.GetValue(key) as string)?.Split(',');
                if (parts == null || parts.Length != 4)
                {
                    return;
                }

                form.Bounds = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
            }
        }
    }
}
