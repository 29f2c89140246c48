/*
 * Holds one launchable entry from the application map: a display name, an executable path and an
 * optional image path, with the picture resolved again on every read of Image.
 */
using System.Windows.Media;

namespace Launcher.Models
{
    public struct Applet
    {
        public string Name { get; private set; }
        public string Process { get; private set; }
        public ImageSource Image
        {
            get
            {
                if(!string.IsNullOrEmpty(image))
                {
                    ImageSourceConverter sourceConverter = new ImageSourceConverter();
                    return sourceConverter.ConvertFromString(image) as ImageSource;
                }
                
                // Without an image path, the executable's own icon is used.
                return IconHelper.GetExeImage(Process);
            }
        }

        private string image;
        
        public Applet(string name, string process, string image = null)
        {
            Name = name;
            Process = process;
            this.image = image;
        }
    }
}
