/*
 * Holds one accent hue as a fixed set of immutable colors. Subclasses supply the shades through
 * the protected constructor, and Create maps an AccentColor value to a new instance of the
 * matching subclass. Readers can use either the numbered shades or the role names, which point at
 * the same values.
 */
using Talrenix.WPF.Themes.Accent;
using System.Windows.Media;

namespace Talrenix.WPF.Themes
{
  public abstract class AccentPalette
  {
    public readonly Color Color100;
    public readonly Color Color200;
    public readonly Color Color400;
    public readonly Color Color700;
    public readonly Color Color;
    public readonly Color Foreground;
    public readonly Color Light;
    public readonly Color LightForeground;
    public readonly Color Dark;
    public readonly Color DarkForeground;

    /// <summary>
    /// Color, Light and Dark are not passed in on their own but copied from c400, c200 and c700. So
    /// Color always equals Color400, Light equals Color200 and Dark equals Color700.
    /// </summary>
    protected AccentPalette(Color c100, Color c200, Color c400, Color c700, Color foreground, Color lightForeground,
      Color darkForeground)
    {
      Color100 = c100;
      Color200 = c200;
      Color400 = c400;
      Color700 = c700;
      Color = c400;
      Light = c200;
      Dark = c700;
      Foreground = foreground;
      LightForeground = lightForeground;
      DarkForeground = darkForeground;
    }

    public static AccentPalette Create(AccentColor accent)
    {
      switch (accent)
      {
        case AccentColor.Red:
          return new Red();
        case AccentColor.Pink:
          return new Pink();
        case AccentColor.Purple:
          return new Purple();
        case AccentColor.DeepPurple:
          return new DeepPurple();
        case AccentColor.Indigo:
          return new Indigo();
        case AccentColor.Blue:
          return new Blue();
        case AccentColor.LightBlue:
          return new LightBlue();
        case AccentColor.Cyan:
          return new Cyan();
        case AccentColor.Teal:
          return new Teal();
        case AccentColor.Green:
          return new Green();
        case AccentColor.LightGreen:
          return new LightGreen();
        case AccentColor.Lime:
          return new Lime();
        case AccentColor.Yellow:
          return new Yellow();
        case AccentColor.Orange:
          return new Orange();
        case AccentColor.DeepOrange:
          return new DeepOrange();
        case AccentColor.Amber:
        // Amber shares the default branch, so any value without its own case, including an
        // undefined integer cast to AccentColor, yields Amber instead of throwing. Each call
        // builds a new instance.
        default:
          return new Amber();
      }
    }
  }
}
