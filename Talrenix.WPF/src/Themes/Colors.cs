/*
 * Defines a fixed table of named opaque colors. They are grouped by hue family in steps numbered
 * 50 to 900, most families also have A100 to A700 entries, and a few standalone neutrals follow.
 * Every entry is a static readonly field filled by passing hex text through Hex, so all parsing
 * happens once, in declaration order, when the class is first touched. Inside the
 * Talrenix.WPF.Themes namespace the simple name Colors binds to this class ahead of the imported
 * System.Windows.Media.Colors, so code there must qualify the framework class to reach it.
 */
using System.Windows.Media;

namespace Talrenix.WPF.Themes
{
  /// <summary>
  /// The fields are readonly rather than const because C# cannot declare a Color struct as a
  /// constant. Each read hands back a copy, so callers cannot alter the stored value.
  /// </summary>
  public static class Colors
  {
    /// <summary>
    /// Parses text through the WPF ColorConverter, which also accepts known color names, and
    /// unboxes the result to Color. For example "#F44336" gives R 244, G 67, B 54 with alpha 255,
    /// since six-digit forms imply full opacity, while an eight-digit "#AARRGGBB" form carries its
    /// own alpha.
    /// </summary>
    public static Color Hex(string hex)
    {
      // Text the converter cannot parse throws here. When that happens inside one of the field
      // initializers below, it surfaces as a TypeInitializationException on first use of the
      // class, and the whole class becomes unusable rather than a single field.
      return (Color)ColorConverter.ConvertFromString(hex);
    }

    // http://material-design.storage.googleapis.com/publish/v_1/material_ext_publish/0B5nMybXm-KrIQkVKa2xSemt3WXM/material_design_color.pdf
    public static readonly Color Red50 = Hex("#FFEBEE");
    /// <summary>
    /// Within the Red run the low numbers are pale and the high ones deep: Red100 at #FFCDD2 is
    /// 255, 205, 210, while Red900 at #B71C1C drops to 183, 28, 28.
    /// </summary>
    public static readonly Color Red100 = Hex("#FFCDD2");
    public static readonly Color Red200 = Hex("#EF9A9A");
    public static readonly Color Red300 = Hex("#E57373");
    public static readonly Color Red400 = Hex("#EF5350");
    public static readonly Color Red500 = Hex("#F44336");
    public static readonly Color Red600 = Hex("#E53935");
    public static readonly Color Red700 = Hex("#D32F2F");
    public static readonly Color Red800 = Hex("#C62828");
    public static readonly Color Red900 = Hex("#B71C1C");
    /// <summary>
    /// The A entries form a separate run of four that sits outside the numbered scale; RedA100 at
    /// #FF8A80 is 255, 138, 128.
    /// </summary>
    public static readonly Color RedA100 = Hex("#FF8A80");
    public static readonly Color RedA200 = Hex("#FF5252");
    public static readonly Color RedA400 = Hex("#D50000");
    public static readonly Color RedA700 = Hex("#D50000");
    /// <summary>
    /// Pink follows the same layout as Red: ten numbered steps from 50 to 900, then A100, A200,
    /// A400 and A700, fourteen fields in all.
    /// </summary>
    public static readonly Color Pink50 = Hex("#FCE4EC");
    public static readonly Color Pink100 = Hex("#F8BBD0");
    public static readonly Color Pink200 = Hex("#F48FB1");
    public static readonly Color Pink300 = Hex("#F06292");
    public static readonly Color Pink400 = Hex("#EC407A");
    public static readonly Color Pink500 = Hex("#E91E63");
    public static readonly Color Pink600 = Hex("#D81B60");
    public static readonly Color Pink700 = Hex("#C2185B");
    public static readonly Color Pink800 = Hex("#AD1457");
    public static readonly Color Pink900 = Hex("#880E4F");
    public static readonly Color PinkA100 = Hex("#FF80AB");
    public static readonly Color PinkA200 = Hex("#FF4081");
    public static readonly Color PinkA400 = Hex("#F50057");
    public static readonly Color PinkA700 = Hex("#C51162");
    /// <summary>
    /// Purple500 at #9C27B0 is 156, 39, 176. The AccentPalette constructor only has parameters for
    /// the 100, 200, 400 and 700 shades, so steps such as 500 have no slot there.
    /// </summary>
    public static readonly Color Purple50 = Hex("#F3E5F5");
    public static readonly Color Purple100 = Hex("#E1BEE7");
    public static readonly Color Purple200 = Hex("#CE93D8");
    public static readonly Color Purple300 = Hex("#BA68C8");
    public static readonly Color Purple400 = Hex("#AB47BC");
    public static readonly Color Purple500 = Hex("#9C27B0");
    public static readonly Color Purple600 = Hex("#8E24AA");
    public static readonly Color Purple700 = Hex("#7B1FA2");
    public static readonly Color Purple800 = Hex("#6A1B9A");
    public static readonly Color Purple900 = Hex("#4A148C");
    public static readonly Color PurpleA100 = Hex("#EA80FC");
    public static readonly Color PurpleA200 = Hex("#E040FB");
    public static readonly Color PurpleA400 = Hex("#D500F9");
    public static readonly Color PurpleA700 = Hex("#AA00FF");
    /// <summary>
    /// Multiword hue names stay joined in the field name, as in DeepPurple400, the same spelling as
    /// the AccentColor.DeepPurple case in AccentPalette.Create.
    /// </summary>
    public static readonly Color DeepPurple50 = Hex("#EDE7F6");
    public static readonly Color DeepPurple100 = Hex("#D1C4E9");
    public static readonly Color DeepPurple200 = Hex("#B39DDB");
    public static readonly Color DeepPurple300 = Hex("#9575CD");
    public static readonly Color DeepPurple400 = Hex("#7E57C2");
    public static readonly Color DeepPurple500 = Hex("#673AB7");
    public static readonly Color DeepPurple600 = Hex("#5E35B1");
    public static readonly Color DeepPurple700 = Hex("#512DA8");
    public static readonly Color DeepPurple800 = Hex("#4527A0");
    public static readonly Color DeepPurple900 = Hex("#311B92");
    public static readonly Color DeepPurpleA100 = Hex("#B388FF");
    public static readonly Color DeepPurpleA200 = Hex("#7C4DFF");
    /// <summary>
    /// DeepPurpleA400 at #651FFF is 101, 31, 255, a full blue channel with little green.
    /// </summary>
    public static readonly Color DeepPurpleA400 = Hex("#651FFF");
    public static readonly Color DeepPurpleA700 = Hex("#6200EA");
    /// <summary>
    /// Indigo500 at #3F51B5 is 63, 81, 181.
    /// </summary>
    public static readonly Color Indigo50 = Hex("#E8EAF6");
    public static readonly Color Indigo100 = Hex("#C5CAE9");
    public static readonly Color Indigo200 = Hex("#9FA8DA");
    public static readonly Color Indigo300 = Hex("#7986CB");
    public static readonly Color Indigo400 = Hex("#5C6BC0");
    public static readonly Color Indigo500 = Hex("#3F51B5");
    public static readonly Color Indigo600 = Hex("#3949AB");
    public static readonly Color Indigo700 = Hex("#303F9F");
    public static readonly Color Indigo800 = Hex("#283593");
    public static readonly Color Indigo900 = Hex("#1A237E");
    public static readonly Color IndigoA100 = Hex("#8C9EFF");
    public static readonly Color IndigoA200 = Hex("#536DFE");
    public static readonly Color IndigoA400 = Hex("#3D5AFE");
    public static readonly Color IndigoA700 = Hex("#304FFE");
    /// <summary>
    /// Blue, LightBlue and Cyan are separate families, each with its own fourteen literal values
    /// rather than values derived from one another, so editing one never shifts the others.
    /// </summary>
    public static readonly Color Blue50 = Hex("#E3F2FD");
    public static readonly Color Blue100 = Hex("#BBDEFB");
    public static readonly Color Blue200 = Hex("#90CAF9");
    public static readonly Color Blue300 = Hex("#64B5F6");
    public static readonly Color Blue400 = Hex("#42A5F5");
    public static readonly Color Blue500 = Hex("#2196F3");
    public static readonly Color Blue600 = Hex("#1E88E5");
    public static readonly Color Blue700 = Hex("#1976D2");
    public static readonly Color Blue800 = Hex("#1565C0");
    public static readonly Color Blue900 = Hex("#0D47A1");
    public static readonly Color BlueA100 = Hex("#82B1FF");
    public static readonly Color BlueA200 = Hex("#448AFF");
    public static readonly Color BlueA400 = Hex("#2979FF");
    public static readonly Color BlueA700 = Hex("#2962FF");
    public static readonly Color LightBlue50 = Hex("#E1F5FE");
    public static readonly Color LightBlue100 = Hex("#B3E5FC");
    public static readonly Color LightBlue200 = Hex("#81D4FA");
    public static readonly Color LightBlue300 = Hex("#4FC3F7");
    public static readonly Color LightBlue400 = Hex("#29B6F6");
    public static readonly Color LightBlue500 = Hex("#03A9F4");
    public static readonly Color LightBlue600 = Hex("#039BE5");
    public static readonly Color LightBlue700 = Hex("#0288D1");
    public static readonly Color LightBlue800 = Hex("#0277BD");
    public static readonly Color LightBlue900 = Hex("#01579B");
    public static readonly Color LightBlueA100 = Hex("#80D8FF");
    public static readonly Color LightBlueA200 = Hex("#40C4FF");
    public static readonly Color LightBlueA400 = Hex("#00B0FF");
    public static readonly Color LightBlueA700 = Hex("#0091EA");
    /// <summary>
    /// Cyan50 at #E0F7FA is 224, 247, 250, the lightest of the Cyan run, and Cyan900 at #006064 is
    /// 0, 96, 100.
    /// </summary>
    public static readonly Color Cyan50 = Hex("#E0F7FA");
    public static readonly Color Cyan100 = Hex("#B2EBF2");
    public static readonly Color Cyan200 = Hex("#80DEEA");
    public static readonly Color Cyan300 = Hex("#4DD0E1");
    public static readonly Color Cyan400 = Hex("#26C6DA");
    public static readonly Color Cyan500 = Hex("#00BCD4");
    public static readonly Color Cyan600 = Hex("#00ACC1");
    public static readonly Color Cyan700 = Hex("#0097A7");
    public static readonly Color Cyan800 = Hex("#00838F");
    public static readonly Color Cyan900 = Hex("#006064");
    public static readonly Color CyanA100 = Hex("#84FFFF");
    public static readonly Color CyanA200 = Hex("#18FFFF");
    public static readonly Color CyanA400 = Hex("#00E5FF");
    public static readonly Color CyanA700 = Hex("#00B8D4");
    /// <summary>
    /// Teal900 at #004D40 is 0, 77, 64, the darkest Teal step.
    /// </summary>
    public static readonly Color Teal50 = Hex("#E0F2F1");
    public static readonly Color Teal100 = Hex("#B2DFDB");
    public static readonly Color Teal200 = Hex("#80CBC4");
    public static readonly Color Teal300 = Hex("#4DB6AC");
    public static readonly Color Teal400 = Hex("#26A69A");
    public static readonly Color Teal500 = Hex("#009688");
    public static readonly Color Teal600 = Hex("#00897B");
    public static readonly Color Teal700 = Hex("#00796B");
    public static readonly Color Teal800 = Hex("#00695C");
    public static readonly Color Teal900 = Hex("#004D40");
    public static readonly Color TealA100 = Hex("#A7FFEB");
    public static readonly Color TealA200 = Hex("#64FFDA");
    public static readonly Color TealA400 = Hex("#1DE9B6");
    public static readonly Color TealA700 = Hex("#00BFA5");
    /// <summary>
    /// Green500 at #4CAF50 is 76, 175, 80.
    /// </summary>
    public static readonly Color Green50 = Hex("#E8F5E9");
    public static readonly Color Green100 = Hex("#C8E6C9");
    public static readonly Color Green200 = Hex("#A5D6A7");
    public static readonly Color Green300 = Hex("#81C784");
    public static readonly Color Green400 = Hex("#66BB6A");
    public static readonly Color Green500 = Hex("#4CAF50");
    public static readonly Color Green600 = Hex("#43A047");
    public static readonly Color Green700 = Hex("#388E3C");
    public static readonly Color Green800 = Hex("#2E7D32");
    public static readonly Color Green900 = Hex("#1B5E20");
    public static readonly Color GreenA100 = Hex("#B9F6CA");
    public static readonly Color GreenA200 = Hex("#69F0AE");
    public static readonly Color GreenA400 = Hex("#00E676");
    public static readonly Color GreenA700 = Hex("#00C853");
    /// <summary>
    /// LightGreen, like LightBlue, is its own family with separate literals rather than a lighter
    /// copy of Green.
    /// </summary>
    public static readonly Color LightGreen50 = Hex("#F1F8E9");
    public static readonly Color LightGreen100 = Hex("#DCEDC8");
    public static readonly Color LightGreen200 = Hex("#C5E1A5");
    public static readonly Color LightGreen300 = Hex("#AED581");
    public static readonly Color LightGreen400 = Hex("#9CCC65");
    public static readonly Color LightGreen500 = Hex("#8BC34A");
    public static readonly Color LightGreen600 = Hex("#7CB342");
    public static readonly Color LightGreen700 = Hex("#689F38");
    public static readonly Color LightGreen800 = Hex("#558B2F");
    public static readonly Color LightGreen900 = Hex("#33691E");
    public static readonly Color LightGreenA100 = Hex("#CCFF90");
    public static readonly Color LightGreenA200 = Hex("#B2FF59");
    public static readonly Color LightGreenA400 = Hex("#76FF03");
    public static readonly Color LightGreenA700 = Hex("#64DD17");
    public static readonly Color Lime50 = Hex("#F9FBE7");
    public static readonly Color Lime100 = Hex("#F0F4C3");
    public static readonly Color Lime200 = Hex("#E6EE9C");
    public static readonly Color Lime300 = Hex("#DCE775");
    public static readonly Color Lime400 = Hex("#D4E157");
    public static readonly Color Lime500 = Hex("#CDDC39");
    public static readonly Color Lime600 = Hex("#C0CA33");
    public static readonly Color Lime700 = Hex("#AFB42B");
    public static readonly Color Lime800 = Hex("#9E9D24");
    public static readonly Color Lime900 = Hex("#827717");
    public static readonly Color LimeA100 = Hex("#F4FF81");
    public static readonly Color LimeA200 = Hex("#EEFF41");
    public static readonly Color LimeA400 = Hex("#C6FF00");
    public static readonly Color LimeA700 = Hex("#AEEA00");
    /// <summary>
    /// YellowA200 at #FFFF00 is 255, 255, 0, with no blue at all.
    /// </summary>
    public static readonly Color Yellow50 = Hex("#FFFDE7");
    public static readonly Color Yellow100 = Hex("#FFF9C4");
    public static readonly Color Yellow200 = Hex("#FFF59D");
    public static readonly Color Yellow300 = Hex("#FFF176");
    public static readonly Color Yellow400 = Hex("#FFEE58");
    public static readonly Color Yellow500 = Hex("#FFEB3B");
    public static readonly Color Yellow600 = Hex("#FDD835");
    public static readonly Color Yellow700 = Hex("#FBC02D");
    public static readonly Color Yellow800 = Hex("#F9A825");
    public static readonly Color Yellow900 = Hex("#F57F17");
    public static readonly Color YellowA100 = Hex("#FFFF8D");
    public static readonly Color YellowA200 = Hex("#FFFF00");
    public static readonly Color YellowA400 = Hex("#FFEA00");
    public static readonly Color YellowA700 = Hex("#FFD600");
    /// <summary>
    /// Amber is the hue AccentPalette.Create falls back to for values it does not list; Amber500 at
    /// #FFC107 is 255, 193, 7.
    /// </summary>
    public static readonly Color Amber50 = Hex("#FFF8E1");
    public static readonly Color Amber100 = Hex("#FFECB3");
    public static readonly Color Amber200 = Hex("#FFE082");
    public static readonly Color Amber300 = Hex("#FFD54F");
    public static readonly Color Amber400 = Hex("#FFCA28");
    public static readonly Color Amber500 = Hex("#FFC107");
    public static readonly Color Amber600 = Hex("#FFB300");
    public static readonly Color Amber700 = Hex("#FFA000");
    public static readonly Color Amber800 = Hex("#FF8F00");
    public static readonly Color Amber900 = Hex("#FF6F00");
    public static readonly Color AmberA100 = Hex("#FFE57F");
    public static readonly Color AmberA200 = Hex("#FFD740");
    public static readonly Color AmberA400 = Hex("#FFC400");
    public static readonly Color AmberA700 = Hex("#FFAB00");
    public static readonly Color Orange50 = Hex("#FFF3E0");
    public static readonly Color Orange100 = Hex("#FFE0B2");
    public static readonly Color Orange200 = Hex("#FFCC80");
    public static readonly Color Orange300 = Hex("#FFB74D");
    public static readonly Color Orange400 = Hex("#FFA726");
    public static readonly Color Orange500 = Hex("#FF9800");
    public static readonly Color Orange600 = Hex("#FB8C00");
    public static readonly Color Orange700 = Hex("#F57C00");
    public static readonly Color Orange800 = Hex("#EF6C00");
    public static readonly Color Orange900 = Hex("#E65100");
    public static readonly Color OrangeA100 = Hex("#FFD180");
    public static readonly Color OrangeA200 = Hex("#FFAB40");
    public static readonly Color OrangeA400 = Hex("#FF9100");
    public static readonly Color OrangeA700 = Hex("#FF6D00");
    /// <summary>
    /// DeepOrange is the last family with A entries; every family declared after it stops at 900.
    /// </summary>
    public static readonly Color DeepOrange50 = Hex("#FBE9E7");
    public static readonly Color DeepOrange100 = Hex("#FFCCBC");
    public static readonly Color DeepOrange200 = Hex("#FFAB91");
    public static readonly Color DeepOrange300 = Hex("#FF8A65");
    public static readonly Color DeepOrange400 = Hex("#FF7043");
    public static readonly Color DeepOrange500 = Hex("#FF5722");
    public static readonly Color DeepOrange600 = Hex("#F4511E");
    public static readonly Color DeepOrange700 = Hex("#E64A19");
    public static readonly Color DeepOrange800 = Hex("#D84315");
    public static readonly Color DeepOrange900 = Hex("#BF360C");
    public static readonly Color DeepOrangeA100 = Hex("#FF9E80");
    public static readonly Color DeepOrangeA200 = Hex("#FF6E40");
    public static readonly Color DeepOrangeA400 = Hex("#FF3D00");
    public static readonly Color DeepOrangeA700 = Hex("#DD2C00");
    /// <summary>
    /// Brown, Gray, BlueGray and NavyGray have only the ten numbered steps, and none of them has a
    /// case in AccentPalette.Create.
    /// </summary>
    public static readonly Color Brown50 = Hex("#EFEBE9");
    public static readonly Color Brown100 = Hex("#D7CCC8");
    public static readonly Color Brown200 = Hex("#BCAAA4");
    public static readonly Color Brown300 = Hex("#A1887F");
    public static readonly Color Brown400 = Hex("#8D6E63");
    public static readonly Color Brown500 = Hex("#795548");
    public static readonly Color Brown600 = Hex("#6D4C41");
    public static readonly Color Brown700 = Hex("#5D4037");
    public static readonly Color Brown800 = Hex("#4E342E");
    public static readonly Color Brown900 = Hex("#3E2723");
    /// <summary>
    /// Every Gray entry has equal red, green and blue channels, so each is a pure neutral; Gray500
    /// at #9E9E9E is 158 on all three.
    /// </summary>
    public static readonly Color Gray50 = Hex("#FAFAFA");
    public static readonly Color Gray100 = Hex("#F5F5F5");
    public static readonly Color Gray200 = Hex("#EEEEEE");
    public static readonly Color Gray300 = Hex("#E0E0E0");
    public static readonly Color Gray400 = Hex("#BDBDBD");
    public static readonly Color Gray500 = Hex("#9E9E9E");
    public static readonly Color Gray600 = Hex("#757575");
    public static readonly Color Gray700 = Hex("#616161");
    public static readonly Color Gray800 = Hex("#424242");
    public static readonly Color Gray900 = Hex("#212121");
    /// <summary>
    /// BlueGray900 at #263238 is 38, 50, 56, a neutral tilted slightly toward blue.
    /// </summary>
    public static readonly Color BlueGray50 = Hex("#ECEFF1");
    public static readonly Color BlueGray100 = Hex("#CFD8DC");
    public static readonly Color BlueGray200 = Hex("#B0BEC5");
    public static readonly Color BlueGray300 = Hex("#90A4AE");
    public static readonly Color BlueGray400 = Hex("#78909C");
    public static readonly Color BlueGray500 = Hex("#607D8B");
    public static readonly Color BlueGray600 = Hex("#546E7A");
    public static readonly Color BlueGray700 = Hex("#455A64");
    public static readonly Color BlueGray800 = Hex("#37474F");
    public static readonly Color BlueGray900 = Hex("#263238");
    /// <summary>
    /// NavyGray is written in lowercase hex, which the converter accepts. Each entry has equal
    /// channels, and the range is dark throughout: the 50 step at #646464 is only 100 per channel
    /// and the 900 step at #0c0c0c is 12.
    /// </summary>
    public static readonly Color NavyGray50 = Hex("#646464");
    public static readonly Color NavyGray100 = Hex("#5a5a5a");
    public static readonly Color NavyGray200 = Hex("#505050");
    public static readonly Color NavyGray300 = Hex("#474747");
    public static readonly Color NavyGray400 = Hex("#3d3d3d");
    public static readonly Color NavyGray500 = Hex("#333333");
    public static readonly Color NavyGray600 = Hex("#292929");
    public static readonly Color NavyGray700 = Hex("#333333");
    public static readonly Color NavyGray800 = Hex("#161616");
    public static readonly Color NavyGray900 = Hex("#0c0c0c");

    /// <summary>
    /// The trailing neutrals belong to no numbered family; Black and White sit at the channel
    /// extremes, 0 and 255, at full opacity.
    /// </summary>
    public static readonly Color Black = Hex("#000000");
    public static readonly Color White = Hex("#FFFFFF");
    /// <summary>
    /// LightGray at #F1F1F1 (241 per channel) and DarkGray at #303030 (48) match no step in the
    /// Gray or NavyGray scales.
    /// </summary>
    public static readonly Color LightGray = Hex("#F1F1F1");
    public static readonly Color DarkGray = Hex("#303030");
  }
}
