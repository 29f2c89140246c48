/*
 * Extracts the first icon embedded in an executable and turns it into a WPF bitmap, trying sizes
 * from largest to smallest until one succeeds. GetExeImage calls ExtractIconFromExe, which calls
 * the native extractor once per size. It clones each icon it gets so the native handles can be
 * destroyed at once. Any size whose attempt throws is logged and skipped.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using Talrenix.WPF;
using System.Linq;
using System.Windows.Media.Effects;

namespace Launcher.Models
{
    public class IconHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern uint PrivateExtractIcons(string lpszFile, int nIconIndex, int cxIcon, int cyIcon, IntPtr[] phicon, IntPtr[] piconid, uint nIcons, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DestroyIcon(IntPtr hIcon);

        //Largest icon sizes are tried first.
        private static int[] iconSizes = new int[] { 256, 128, 64, 48, 32, 16 };

        public static ImageSource GetExeImage(string file)
        {
            Icon original = ExtractIconFromExe(file);
            if(original == null)
            {
                return null;
            }
            // Dispose comes after the conversion because the bitmap is built from the icon's
            // handle.
            BitmapSource imageSource = Imaging.CreateBitmapSourceFromHIcon(original.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            original.Dispose();
            return imageSource;
        }

        public static Icon ExtractIconFromExe(string file)
        {
            IntPtr[] phicon = { IntPtr.Zero };
            IntPtr[] picon = { IntPtr.Zero };

            foreach(int iconSize in iconSizes)
            {
                try
                {
                    //Extract the first icon from the EXE at the requested size
                    var res = PrivateExtractIcons(file, 0, iconSize, iconSize, phicon, picon, 1, 0);

                    //Check if extraction succeeded
                    if(res > 0 && phicon[0] != IntPtr.Zero)
                    {
                        // Cloning gives an Icon that owns its own handle, so the finally block can
                        // destroy the extracted handle without invalidating the returned icon.
                        return (Icon)Icon.FromHandle(phicon[0]).Clone();
                    }
                }
                catch
                {
                    Logger.Log($"Failed to extract {iconSize}x{iconSize} icon from: {file}");
                }
                finally
                {
                    //Release the icons
                    foreach(var hIcon in phicon.Where(x => x != IntPtr.Zero))
                    {
                        DestroyIcon(hIcon);
                    }

                    foreach(var hIcon in picon.Where(x => x != IntPtr.Zero))
                    {
                        DestroyIcon(hIcon);
                    }
                }
            }

            // No size produced an icon, and GetExeImage then returns null.
            return null;
        }
    }
}
