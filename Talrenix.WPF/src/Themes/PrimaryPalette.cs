/*
 * Stores a primary color scheme in readonly fields and picks a scheme by enum. Each subclass
 * forwards seventeen colors to the protected constructor, which copies them and derives Color,
 * Light and Dark from the 500, 300 and 700 shades. Create maps a PrimaryColor value to a new
 * subclass instance, whose fields Theme turns into brushes.
 */
using System.Windows;
using System.Windows.Media;

using Talrenix.WPF.Themes.Primary;

namespace Talrenix.WPF.Themes
{
    public abstract class PrimaryPalette
    {
        // NOTE: 不要使用属性，会降低构造效率，而且调用相关效率才变高
        public readonly Color Color50;
        public readonly Color Color100;
        public readonly Color Color200;
        public readonly Color Color300;
        public readonly Color Color400;
        public readonly Color Color500;
        public readonly Color Color600;
        public readonly Color Color700;
        public readonly Color Color800;
        public readonly Color Color900;

        /// <summary>
        /// Four accent-grade shades; the gray and brown schemes pass their ordinary 100, 200, 400
        /// and 700 shades here instead.
        /// </summary>
        public readonly Color ColorA100;
        public readonly Color ColorA200;
        public readonly Color ColorA400;
        public readonly Color ColorA700;

        /// <summary>
        /// Color is the 500 shade; Foreground is whatever the subclass passes for content drawn on
        /// it.
        /// </summary>
        public readonly Color Color;
        public readonly Color Foreground;

        public readonly Color Light;
        public readonly Color LightForeground;

        public readonly Color Dark;
        public readonly Color DarkForeground;


        /// <summary>
        /// Fields are assigned once here and cannot change afterwards; Color is a struct, so each
        /// palette holds its own copies of the values.
        /// </summary>
        protected PrimaryPalette(Color c50, Color c100, Color c200, Color c300, Color c400, Color c500, Color c600, Color c700, Color c800, Color c900,
            Color cA100, Color cA200, Color cA400, Color cA700,
            Color foreground, Color lightForeground, Color darkForeground)
        {
            this.Color50 = c50;
            this.Color100 = c100;
            this.Color200 = c200;
            this.Color300 = c300;
            this.Color400 = c400;
            this.Color500 = c500;
            this.Color600 = c600;
            this.Color700 = c700;
            this.Color800 = c800;
            this.Color900 = c900;

            this.ColorA100 = cA100;
            this.ColorA200 = cA200;
            this.ColorA400 = cA400;
            this.ColorA700 = cA700;

            // Color, Light and Dark are copies of c500, c300 and c700, not independent arguments,
            // so a subclass cannot set them apart from the scale.
            this.Color = c500;

            this.Light = c300;
            this.Dark = c700;

            this.Foreground = foreground;
            this.LightForeground = lightForeground;
            this.DarkForeground = darkForeground;
        }

        // 定义为静态，避免对象生成属性
        public static PrimaryPalette Create(PrimaryColor primary)
        {
            // Every case returns a new instance, so two calls with the same value give separate
            // palettes.
            switch (primary)
            {
                case PrimaryColor.Red:
                    return new Red();

                case PrimaryColor.Pink:
                    return new Pink();

                case PrimaryColor.Purple:
                    return new Purple();

                case PrimaryColor.DeepPurple:
                    return new DeepPurple();

                case PrimaryColor.Indigo:
                    return new Indigo();

                // Blue shares its label with default, so any value not listed, such as an integer
                // cast to PrimaryColor outside the enum, yields Blue.
                case PrimaryColor.Blue:
                default:
                    return new Blue();

                case PrimaryColor.LightBlue:
                    return new LightBlue();

                case PrimaryColor.Cyan:
                    return new Cyan();

                case PrimaryColor.Teal:
                    return new Teal();

                case PrimaryColor.Green:
                    return new Green();

                case PrimaryColor.LightGreen:
                    return new LightGreen();

                case PrimaryColor.Lime:
                    return new Lime();

                case PrimaryColor.Yellow:
                    return new Yellow();

                case PrimaryColor.Amber:
                    return new Amber();

                case PrimaryColor.Orange:
                    return new Orange();

                case PrimaryColor.DeepOrange:
                    return new DeepOrange();

                case PrimaryColor.Brown:
                    return new Brown();

                case PrimaryColor.Gray:
                    return new Gray();

                case PrimaryColor.BlueGray:
                    return new BlueGray();

                case PrimaryColor.NavyGray:
                    return new NavyGray();
            }
        }
    }
}
