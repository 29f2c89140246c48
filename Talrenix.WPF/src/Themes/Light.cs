/*
 * Supplies the light variant with the same set of overrides as Dark, so a caller can swap themes
 * without changing which properties it reads. Neutrals come from light grays and from black at
 * fractions such as 0.87 for primary text. Caption, border and accent brushes take shades from
 * PrimaryColor. Unlike Dark, the window caption is filled from the primary palette rather than a
 * gray.
 */
using System.Windows.Media;

namespace Talrenix.WPF.Themes
{
    public class Light : Theme
    {
        public Light(PrimaryPalette primary, AccentPalette accent) : base(primary, accent)
        {
        }

        public override Brush StatusBar => Brush(Colors.Gray300);

        public override Brush ToolBar => Brush(Colors.Gray100);

        public override Brush WindowBackground => Brush(Colors.Gray50);

        public override Brush Background => Brush(Colors.White);

        /// <summary>
        /// Text is black at 0.87, 0.63 and 0.38 for primary, secondary and disabled, rather than
        /// separate gray colors.
        /// </summary>
        public override Brush Foreground => Brush(Colors.Black, 0.87);

        public override Brush ForegroundSecondary => Brush(Colors.Black, 0.63);

        public override Brush ForegroundDisabled => Brush(Colors.Black, 0.38);

        public override Brush Button => Brush(Colors.Gray200);

        public override Brush ButtonDisabled => Brush(Colors.Black, 0.12);

        public override Brush ButtonDisabledForeground => Brush(Colors.Black, 0.26);

        public override Brush Divider => Brush(Colors.Black, 0.12);

        public override Brush WindowBorder => Brush(PrimaryColor.Dark);

        /// <summary>
        /// Caption background and text come from the same palette, Dark and DarkForeground, so the
        /// pair is chosen together by whichever primary palette is passed in.
        /// </summary>
        public override Brush WindowCaption => Brush(PrimaryColor.Dark);

        public override Brush WindowCaptionForeground => Brush(PrimaryColor.DarkForeground);

        public override Brush CheckBoxOn => Brush(PrimaryColor.Color);

        public override Brush CheckBoxOff => Brush(Colors.Black, 0.54);

        public override Brush CheckBoxDisabled => Brush(Colors.Black, 0.26);

        /// <summary>
        /// The switch on-state uses the base Color, with the track at 0.5 of it, where Dark uses
        /// Color400.
        /// </summary>
        public override Brush SwitchThumbOn => Brush(PrimaryColor.Color);

        public override Brush SwitchThumbOff => Brush(Colors.Gray50);

        public override Brush SwitchThumbDisabled => Brush(Colors.Gray400);

        public override Brush SwitchTrackOn => Brush(PrimaryColor.Color, 0.5);

        public override Brush SwitchTrackOff => Brush(Colors.Black, 0.38);

        public override Brush SwitchTrackDisabled => Brush(Colors.Black, 0.12);

        public override Brush TextBoxPlaceholder => Brush(Colors.Black, 0.42);

        public override Brush TextBoxUnderline => Brush(Colors.Black, 0.42);

        public override Brush TextBoxFocusline => Brush(PrimaryColor.Color);

        /// <summary>
        /// The label takes the deeper ColorA700 shade at 0.87, the same fraction as Foreground.
        /// </summary>
        public override Brush TextBoxLabel => Brush(PrimaryColor.ColorA700, 0.87);

        public override Brush SliderOn => Brush(PrimaryColor.Color);

        public override Brush SliderOff => Brush(Colors.Black, 0.26);

        /// <summary>
        /// The slider foreground takes the palette's Foreground, where Dark takes LightForeground.
        /// </summary>
        public override Brush SliderForeground => Brush(PrimaryColor.Foreground);
    }
}
