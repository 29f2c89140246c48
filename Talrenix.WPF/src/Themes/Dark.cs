/*
 * Supplies the dark variant of the theme by overriding the base Theme's brush properties, pairing
 * fixed neutral colors from Colors with shades taken from PrimaryColor. The constructor hands both
 * palettes straight to the base, so PrimaryColor reflects whichever palette the caller chose. Each
 * property is expression-bodied, so every read calls Brush again rather than returning a stored
 * field.
 */
using System.Windows.Media;

namespace Talrenix.WPF.Themes
{
    public class Dark : Theme
    {
        public Dark(PrimaryPalette primary, AccentPalette accent) : base(primary, accent)
        {
        }

        /// <summary>
        /// The status bar is the darkest surface, plain black, below the Gray900 toolbar and
        /// caption.
        /// </summary>
        public override Brush StatusBar => Brush(Colors.Black);

        public override Brush ToolBar => Brush(Colors.Gray900);

        public override Brush WindowBackground => Brush(Colors.DarkGray);

        public override Brush Background => Brush(Colors.Gray800);

        public override Brush Foreground => Brush(Colors.White);

        /// <summary>
        /// Secondary and disabled text reuse white with a second Brush argument of 0.7 and 0.38
        /// instead of separate gray colors.
        /// </summary>
        public override Brush ForegroundSecondary => Brush(Colors.White, 0.7);

        public override Brush ForegroundDisabled => Brush(Colors.White, 0.38);

        public override Brush Button => Brush(Colors.Gray600);

        public override Brush ButtonDisabled => Brush(Colors.White, 0.12);

        public override Brush ButtonDisabledForeground => Brush(Colors.White, 0.3);

        public override Brush Divider => Brush(Colors.White, 0.12);

        /// <summary>
        /// Border, checkbox-on, switch-on, text box focus and label, and slider brushes are the
        /// only ones here that follow the primary palette, so changing it recolors them while the
        /// neutrals stay put.
        /// </summary>
        public override Brush WindowBorder => Brush(PrimaryColor.Dark);

        public override Brush WindowCaption => Brush(Colors.Gray900);

        public override Brush WindowCaptionForeground => Brush(Colors.White);

        public override Brush CheckBoxOn => Brush(PrimaryColor.Color);

        public override Brush CheckBoxOff => Brush(Colors.White, 0.7);

        public override Brush CheckBoxDisabled => Brush(Colors.White, 0.3);

        /// <summary>
        /// The switch uses the lighter Color400 shade, and its track reuses that shade with 0.5, so
        /// thumb and track share a hue.
        /// </summary>
        public override Brush SwitchThumbOn => Brush(PrimaryColor.Color400);

        public override Brush SwitchThumbOff => Brush(Colors.Gray400);

        public override Brush SwitchThumbDisabled => Brush(Colors.Gray800);

        public override Brush SwitchTrackOn => Brush(PrimaryColor.Color400, 0.5);

        public override Brush SwitchTrackOff => Brush(Colors.White, 0.3);

        public override Brush SwitchTrackDisabled => Brush(Colors.White, 0.1);

        public override Brush TextBoxPlaceholder => Brush(Colors.White, 0.5);

        public override Brush TextBoxUnderline => Brush(Colors.White, 0.7);

        public override Brush TextBoxFocusline => Brush(PrimaryColor.ColorA200);

        public override Brush TextBoxLabel => Brush(PrimaryColor.ColorA200);

        public override Brush SliderOn => Brush(PrimaryColor.Color200);

        public override Brush SliderOff => Brush(Colors.White, 0.3);

        /// <summary>
        /// The slider foreground takes the palette's LightForeground, where Light takes Foreground.
        /// </summary>
        public override Brush SliderForeground => Brush(PrimaryColor.LightForeground);
    }
}
