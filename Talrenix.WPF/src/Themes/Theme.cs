/*
 * Turns a primary and an accent palette into the shared brushes of an app theme and picks the
 * light or dark variant. The protected constructor copies palette colors into new SolidColorBrush
 * fields, while subclasses supply the control-specific brushes through abstract properties.
 * Theme.Create first builds both palettes through their own Create methods, then hands them to
 * Light or Dark; a subclass may use the Brush helper for tinted brushes.
 */
using System.Windows;
using System.Windows.Media;

using Talrenix.WPF.Themes.Primary;
using Talrenix.WPF.Themes.Accent;

namespace Talrenix.WPF.Themes
{
    public abstract class Theme    
    {
        // NOTE: 不要使用属性，会降低构造效率，而且调用相关效率才变高
        protected readonly PrimaryPalette PrimaryColor;
        /// <summary>
        /// Both palettes are kept as protected fields, readable by subclasses after construction.
        /// </summary>
        protected readonly AccentPalette AccentColor;



        /// <summary>
        /// Primary50 to Primary900 each wrap one palette shade in its own SolidColorBrush.
        /// </summary>
        public readonly Brush Primary50;
        public readonly Brush Primary100;
        public readonly Brush Primary200;
        public readonly Brush Primary300;
        public readonly Brush Primary400;
        public readonly Brush Primary500;
        public readonly Brush Primary600;
        public readonly Brush Primary700;
        public readonly Brush Primary800;
        public readonly Brush Primary900;
        /// <summary>
        /// Primary, PrimaryLight and PrimaryDark are set to the same brush objects as Primary500,
        /// Primary300 and Primary700, not new brushes.
        /// </summary>
        public readonly Brush Primary;
        public readonly Brush PrimaryLight;
        public readonly Brush PrimaryDark;

        public readonly Brush PrimaryForeground;
        public readonly Brush PrimaryLightForeground;
        public readonly Brush PrimaryDarkForeground;

        /// <summary>
        /// The accent scale has only 100, 200, 400 and 700 shades, so Accent is the 400 brush
        /// rather than a 500.
        /// </summary>
        public readonly Brush Accent100;
        public readonly Brush Accent200;
        public readonly Brush Accent400;
        public readonly Brush Accent700;
        public readonly Brush Accent;
        public readonly Brush AccentLight;
        public readonly Brush AccentDark;

        public readonly Brush AccentForeground;
        public readonly Brush AccentLightForeground;
        public readonly Brush AccentDarkForeground;




        /// <summary>
        /// Gray brushes come from the fixed gray scale in Colors, not from the chosen palette, so
        /// they are the same across primary colors.
        /// </summary>
        public readonly Brush Gray50;
        public readonly Brush Gray100;
        public readonly Brush Gray200;
        public readonly Brush Gray300;
        public readonly Brush Gray400;
        public readonly Brush Gray500;
        public readonly Brush Gray600;
        public readonly Brush Gray700;
        public readonly Brush Gray800;
        public readonly Brush Gray900;

        /// <summary>
        /// ValidationError is always RedA400, whichever accent is chosen.
        /// </summary>
        public readonly Brush ValidationError;



        /// <summary>
        /// Window, text and control brushes are abstract; Light and Dark, built by Create,
        /// implement them.
        /// </summary>
        public abstract Brush StatusBar { get; }
        public abstract Brush ToolBar { get; }

        public abstract Brush WindowBackground { get; }
        public abstract Brush Background { get; }
        public abstract Brush Foreground { get; }
        public abstract Brush ForegroundSecondary { get; }
        public abstract Brush ForegroundDisabled { get; }

        public abstract Brush Button { get; }
        public abstract Brush ButtonDisabled { get; }
        public abstract Brush ButtonDisabledForeground { get; }

        public abstract Brush Divider { get; }

        public abstract Brush WindowBorder { get; }
        public abstract Brush WindowCaption { get; }
        public abstract Brush WindowCaptionForeground { get; }

        public abstract Brush CheckBoxOn { get; }
        public abstract Brush CheckBoxOff { get; }
        public abstract Brush CheckBoxDisabled { get; }

        public abstract Brush SwitchThumbOn { get; }
        public abstract Brush SwitchThumbOff { get; }
        public abstract Brush SwitchThumbDisabled { get; }
        public abstract Brush SwitchTrackOn { get; }
        public abstract Brush SwitchTrackOff { get; }
        public abstract Brush SwitchTrackDisabled { get; }

        public abstract Brush TextBoxPlaceholder { get; }
        public abstract Brush TextBoxUnderline { get; }
        public abstract Brush TextBoxFocusline { get; }
        public abstract Brush TextBoxLabel { get; }

        public abstract Brush SliderOn { get; }
        public abstract Brush SliderOff { get; }
        public abstract Brush SliderForeground { get; }




        /// <summary>
        /// Both palettes must be non-null, since their fields are read at once; every brush is
        /// built here once, and later reads of the public fields return these same objects.
        /// </summary>
        protected Theme(PrimaryPalette primary, AccentPalette accent)
        {
            this.PrimaryColor = primary;
            this.AccentColor = accent;

            this.Primary50 = new SolidColorBrush(this.PrimaryColor.Color50);
            this.Primary100 = new SolidColorBrush(this.PrimaryColor.Color100);
            this.Primary200 = new SolidColorBrush(this.PrimaryColor.Color200);
            this.Primary300 = new SolidColorBrush(this.PrimaryColor.Color300);
            this.Primary400 = new SolidColorBrush(this.PrimaryColor.Color400);
            this.Primary500 = new SolidColorBrush(this.PrimaryColor.Color500);
            this.Primary600 = new SolidColorBrush(this.PrimaryColor.Color600);
            this.Primary700 = new SolidColorBrush(this.PrimaryColor.Color700);
            this.Primary800 = new SolidColorBrush(this.PrimaryColor.Color800);
            this.Primary900 = new SolidColorBrush(this.PrimaryColor.Color900);
            // Aliasing: Primary and Primary500 name one brush object, so anything done to one,
            // such as changing Opacity, shows through the other.
            this.Primary = this.Primary500;
            this.PrimaryLight = this.Primary300;
            this.PrimaryDark = this.Primary700;

            this.PrimaryForeground = new SolidColorBrush(this.PrimaryColor.Foreground);
            this.PrimaryLightForeground = new SolidColorBrush(this.PrimaryColor.LightForeground);
            this.PrimaryDarkForeground = new SolidColorBrush(this.PrimaryColor.DarkForeground);

            this.Accent100 = new SolidColorBrush(AccentColor.Color100);
            this.Accent200 = new SolidColorBrush(AccentColor.Color200);
            this.Accent400 = new SolidColorBrush(AccentColor.Color400);
            this.Accent700 = new SolidColorBrush(AccentColor.Color700);
            this.Accent = this.Accent400;
            this.AccentLight = this.Accent200;
            this.AccentDark = this.Accent700;

            // Foreground brushes are separate objects even when two foreground colors are equal,
            // such as the three whites of the accent Red palette.
            this.AccentForeground = new SolidColorBrush(AccentColor.Foreground);
            this.AccentLightForeground = new SolidColorBrush(AccentColor.LightForeground);
            this.AccentDarkForeground = new SolidColorBrush(AccentColor.DarkForeground);




            this.Gray50 = new SolidColorBrush(Colors.Gray50);
            this.Gray100 = new SolidColorBrush(Colors.Gray100);
            this.Gray200 = new SolidColorBrush(Colors.Gray200);
            this.Gray300 = new SolidColorBrush(Colors.Gray300);
            this.Gray400 = new SolidColorBrush(Colors.Gray400);
            this.Gray500 = new SolidColorBrush(Colors.Gray500);
            this.Gray600 = new SolidColorBrush(Colors.Gray600);
            this.Gray700 = new SolidColorBrush(Colors.Gray700);
            this.Gray800 = new SolidColorBrush(Colors.Gray800);
            this.Gray900 = new SolidColorBrush(Colors.Gray900);
            this.ValidationError = new SolidColorBrush(Colors.RedA400);
        }

        /// <summary>
        /// Returns a new SolidColorBrush each call; Opacity applies on top of the color's own
        /// alpha, so Brush(c, 0.5) with an opaque c paints at half strength, and the default 1
        /// leaves it unchanged.
        /// </summary>
        protected static Brush Brush(Color color, double opacity = 1)
        {
            return new SolidColorBrush(color) { Opacity = opacity };
        }

       
        public static Theme Create(AppTheme theme, PrimaryColor primary, AccentColor accent)
        {
            // Both palette Create calls run before the switch, whatever theme value is passed.
            var primaryPalette = PrimaryPalette.Create(primary);
            var accentPalette = AccentPalette.Create(accent);

            switch (theme)
            {
                // Light shares its label with default, so any AppTheme value other than Dark
                // yields a Light theme.
                case AppTheme.Light:
                default:
                    return new Light(primaryPalette, accentPalette);

                case AppTheme.Dark:
                    return new Dark(primaryPalette, accentPalette);
            }
        }
    }
}
