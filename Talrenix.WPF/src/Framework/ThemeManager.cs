/*
 * Keeps the application's base theme, primary color and accent color, stores them in the current
 * user's registry and publishes them as WPF resources. The static constructor loads the color
 * palette and the global registry values and applies them. Initialize then layers the global
 * values, the startup values and the per-application values and applies the result, and it does so
 * again when Startup is raised. Every change goes through the three-value SetTheme, which stores
 * the values on a DependencyTheme, rebuilds the brush resources by reflection over Themes.Theme
 * and raises ThemeChanged. The save methods write the applied values back to either the
 * company-wide key or the per-application key.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Ext = Talrenix.WPF;
using System.Text;

namespace Talrenix.WPF.Framework
{
    public static class ThemeManager
    {
        /// <summary>
        /// Holds values set through LocalTheme, LocalPrimary and LocalAccent. It starts as a
        /// default ThemeGroup with no part marked set, so it changes nothing when layered until one
        /// of those setters runs.
        /// </summary>
        private static ThemeGroup startupTheme;

        /// <summary>
        /// Raised with a null sender three times per applied change, once each for Theme, Primary
        /// and Accent. Because it is static, handlers stay subscribed until they are removed.
        /// </summary>
        public static event PropertyChangedEventHandler ThemeChanged;

        #region Reg key paths

        /// <summary>
        /// Company-wide key, opened under HKEY_CURRENT_USER by SaveValue and LoadTheme. LocalRegKey
        /// nests the application title beneath it, so per-application values sit in a subkey of the
        /// global ones.
        /// </summary>
        private static string GlobalRegKey
        {
            get
            {
                return $"SOFTWARE\\{About.Company}";
            }
        }

        private static string LocalRegKey
        {
            get
            {
                return $"SOFTWARE\\{About.Company}\\{About.Title}";
            }
        }

        #endregion

        #region Theme values

        /// <summary>
        /// These setters write into the startupTheme field itself, not a copy, and mark the part as
        /// set. The applied theme changes only at the next layered SetTheme(), which Initialize and
        /// Startup run.
        /// </summary>
        internal static Ext.Themes.AppTheme LocalTheme
        {
            get
            {
                return startupTheme.Theme;
            }
            set
            {
                startupTheme.Theme = value;
            }
        }

        internal static Ext.Themes.PrimaryColor LocalPrimary
        { 
            get
            {
                return startupTheme.Primary;
            }
            set
            {
                startupTheme.Primary = value;
            }
        }

        internal static Ext.Themes.AccentColor LocalAccent
        {
            get
            {
                return startupTheme.Accent;
            }
            set
            {
                startupTheme.Accent = value;
            }
        }

        #endregion

        /// <summary>
        /// Holds the applied values as dependency properties, which the public Theme, Primary and
        /// Accent read and write. Its defaults Light, Blue and Amber match each enum's zero value.
        /// </summary>
        internal static DependencyTheme DependencyObject { get; }
        /// <summary>
        /// Receives the Colors.* palette entries once, and the Brush.* entries on every ApplyTheme.
        /// </summary>
        internal static MergedResourceDictionary Resources { get; }

        #region Public theme values

        /// <summary>
        /// The setters are private, so outside code changes these only through SetTheme, SetPrimary
        /// or SetAccent.
        /// </summary>
        public static Ext.Themes.AppTheme Theme
        {
            get
            {
                return DependencyObject.Theme;
            }

            private set
            {
                DependencyObject.Theme = value;
            }
        }

        public static Ext.Themes.PrimaryColor Primary
        {
            get
            {
                return DependencyObject.Primary;
            }

            private set
            {
                DependencyObject.Primary = value;
            }
        }

        public static Ext.Themes.AccentColor Accent
        {
            get
            {
                return DependencyObject.Accent;
            }

            private set
            {
                DependencyObject.Accent = value;
            }
        }

        #endregion
        
        static ThemeManager()
        {
            DependencyObject = new DependencyTheme();
            Resources = new MergedResourceDictionary("Theme Manager");

            // The palette goes in first. The global values are then written directly through the
            // private setters, skipping SetTheme's equality check, so ApplyTheme runs once here
            // even when nothing differs from the defaults. With no registry key, the group's
            // fields hold Light, Blue and Amber, the enum zero values.
            LoadPalette();
            ThemeGroup global = LoadGlobalTheme();
            Theme = global.Theme;
            Primary = global.Primary;
            Accent = global.Accent;
            ApplyTheme();
        }

        private static bool _Initialized;
        /// <summary>
        /// Subscribes to Startup once only; calling it again does nothing. Application.Current must
        /// already exist when this is called. Its caller, the first Controls.Window, is built after
        /// Startup has been raised, so the layered theme is also applied at once.
        /// </summary>
        internal static void Initialize()
        {
            if (_Initialized) return;
            Application.Current.Startup += Application_Startup;
            SetTheme();
            _Initialized = true;
        }

        private static void Application_Startup(object sender, StartupEventArgs e)
        {
            SetTheme();
        }

        #region Set theme

        private static void SetTheme()
        {
            // Later layers win per part. For example, with global Dark/Red, nothing in
            // startupTheme and a local Primary of Teal, the result is Dark, Teal and the currently
            // applied accent, because SetTheme(ThemeGroup) keeps the current value for any unset
            // part.
            ThemeGroup t = new ThemeGroup();
            t.Layer(LoadGlobalTheme());
            t.Layer(startupTheme);
            t.Layer(LoadLocalTheme());

            SetTheme(t);
        }

        #endregion

        #region Save Global

        public static void SaveGlobalTheme()
        {
            // Saves the currently applied value, not the startup or registry layers.
            SaveValue(GlobalRegKey, "Theme", Theme);
        }

        public static void SaveGlobalPrimary()
        {
            SaveValue(GlobalRegKey, "Primary", Primary);
        }

        public static void SaveGlobalAccent()
        {
            SaveValue(GlobalRegKey, "Accent", Accent);
        }

        /// <summary>
        /// Makes three separate registry writes, and each one opens the key again.
        /// </summary>
        public static void SaveGlobalThemeGroup()
        {
            SaveGlobalTheme();
            SaveGlobalPrimary();
            SaveGlobalAccent();
        }

        #endregion

        #region Save Local

        public static void SaveLocalTheme()
        {
            SaveValue(LocalRegKey, "Theme", Theme);
        }

        public static void SaveLocalPrimary()
        {
            SaveValue(LocalRegKey, "Primary", Primary);
        }

        public static void SaveLocalAccent()
        {
            SaveValue(LocalRegKey, "Accent", Accent);
        }

        public static void SaveLocalThemeGroup()
        {
            SaveLocalTheme();
            SaveLocalPrimary();
            SaveLocalAccent();
        }

        #endregion

        #region Save helper

        private static void SaveValue(string key, string name, object value)
        {
            // CreateSubKey opens the key under HKEY_CURRENT_USER, creating it if it is missing,
            // and the using block closes it after the single write.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(name, value);
            }
        }

        #endregion

        #region Load themes

        private static ThemeGroup LoadGlobalTheme()
        {
            return LoadTheme(GlobalRegKey);
        }

        private static ThemeGroup LoadLocalTheme()
        {
            return LoadTheme(LocalRegKey);
        }

        private static ThemeGroup LoadTheme(string key)
        {
            // A part is marked set only if its value exists and parses. A missing key or value
            // leaves that part unset, so layering skips it rather than resetting it; the string
            // cast of a missing value gives null, which TryParse rejects.
            ThemeGroup theme = new ThemeGroup();
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
            {
                if (k != null)
                {
                    Ext.Themes.AppTheme themecolor;
                    // This TryParse overload is case-sensitive, so a name in the wrong case fails.
                    // It also accepts a numeric string, and a number that matches no member still
                    // parses.
                    if (Enum.TryParse((string)k.GetValue("Theme"), out themecolor))
                    {
                        theme.Theme = themecolor;
                    }

                    Ext.Themes.PrimaryColor primcolor;
                    if (Enum.TryParse((string)k.GetValue("Primary"), out primcolor))
                    {
                        theme.Primary = primcolor;
                    }

                    Ext.Themes.AccentColor accentcolor;
                    if (Enum.TryParse((string)k.GetValue("Accent"), out accentcolor))
                    {
                        theme.Accent = accentcolor;
                    }
                }
            }
            return theme;
        }

        #endregion

        #region Change theme

        public static void SetTheme(Ext.Themes.AppTheme theme)
        {
            SetTheme(theme, Primary, Accent);
        }
        public static void SetPrimary(Ext.Themes.PrimaryColor primary)
        {
            SetTheme(Theme, primary, Accent);
        }
        public static void SetAccent(Ext.Themes.AccentColor accent)
        {
            SetTheme(Theme, Primary, accent);
        }
        internal static void SetTheme(ThemeGroup t)
        {
            // Unset parts fall back to the currently applied values, so a group with no part set
            // changes nothing.
            SetTheme(t.ThemeSet ? t.Theme : Theme,
                t.PrimarySet ? t.Primary : Primary,
                t.AccentSet ? t.Accent : Accent);
        }
        public static void SetTheme(Ext.Themes.AppTheme theme, Ext.Themes.PrimaryColor primary, Ext.Themes.AccentColor accent)
        {
            // Returns before ApplyTheme when nothing differs, so ThemeChanged is raised only for a
            // real change.
            if (Theme == theme && Primary == primary && Accent == accent)
            {
                return;
            }

            Theme = theme;
            Primary = primary;
            Accent = accent;

            ApplyTheme();
        }

        #endregion

        #region Apply

        private static void ApplyTheme()
        {
            // Themes.Theme.Create builds the values for the three settings, and ApplyTheme
            // overwrites the existing resources under the same keys.
            ApplyTheme(Ext.Themes.Theme.Create(Theme, Primary, Accent), Resources);
            OnThemeChanged();
        }

        internal static void ApplyTheme(Ext.Themes.Theme theme, ResourceDictionary resources)
        {
            // Every public instance field and property of Themes.Theme becomes a resource named by
            // ResourceName. Freezable values are frozen first, which makes them read-only and
            // usable from any thread. Adding a member to Theme therefore adds a resource with no
            // change here.
            foreach (FieldInfo f in typeof(Ext.Themes.Theme).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object o = f.GetValue(theme);
                (o as Freezable)?.Freeze();
                resources[ResourceName("Brush", f.Name)] = o;
            }

            foreach (PropertyInfo p in typeof(Ext.Themes.Theme).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object o = p.GetValue(theme);
                (o as Freezable)?.Freeze();
                resources[ResourceName("Brush", p.Name)] = o;
            }
        }

        #endregion

        #region Load

        private static void LoadPalette()
        {
            // Each public static field of Colors is unboxed to Color, so each one must hold a
            // Color. The keys are "Colors." plus the field name, with no dot splitting.
            foreach (FieldInfo f in typeof(Ext.Themes.Colors).GetFields
                (BindingFlags.Public | BindingFlags.Static))
            {
                object o = f.GetValue(null);
                (o as Freezable)?.Freeze();
                Resources["Colors." + f.Name] = (Color)o;
            }
        }

        private static string ResourceName(string prefix, string memberName)
        {
            // Inserts a dot before each uppercase letter, then rejoins Bar and Box to the word
            // before them. For example, "ScrollBarThumb" becomes "Brush.Scroll.Bar.Thumb" and then
            // "Brush.ScrollBar.Thumb", while "WindowBackground" becomes "Brush.Window.Background".
            StringBuilder sb = new StringBuilder();
            sb.Append(prefix);

            foreach (char c in memberName)
            {
                if (char.IsUpper(c))
                {
                    sb.Append('.');
                }
                sb.Append(c);
            }
            // The replacement applies to every ".Bar" and ".Box" in the name, including ones that
            // start longer words. A leading one joins the prefix: "BarColor" gives
            // "BrushBar.Color".
            sb.Replace(".Bar", "Bar");
            sb.Replace(".Box", "Box");
            return sb.ToString();
        }

        #endregion

        private static void OnThemeChanged()
        {
            // Raises one event per property name, all three even if only one part changed.
            ThemeChanged?.Invoke(null, new PropertyChangedEventArgs("Theme"));
            ThemeChanged?.Invoke(null, new PropertyChangedEventArgs("Primary"));
            ThemeChanged?.Invoke(null, new PropertyChangedEventArgs("Accent"));
        }

        #region Inner Classes

        /// <summary>
        /// A mutable struct that records which of the three parts were assigned, and the default
        /// instance has none set. Because it is a value type, Layer changes only the variable it is
        /// called on; startupTheme changes in place because it is accessed as a field.
        /// </summary>
        internal struct ThemeGroup
        {
            public bool ThemeSet { get; private set; }
            private Ext.Themes.AppTheme theme;
            public Ext.Themes.AppTheme Theme
            {
                get
                {
                    return theme;
                }
                set
                {
                    theme = value;
                    ThemeSet = true;
                }
            }

            public bool PrimarySet { get; private set; }
            private Ext.Themes.PrimaryColor primary;
            public Ext.Themes.PrimaryColor Primary
            {
                get
                {
                    return primary;
                }
                set
                {
                    primary = value;
                    PrimarySet = true;
                }
            }

            public bool AccentSet { get; private set; }
            private Ext.Themes.AccentColor accent;
            public Ext.Themes.AccentColor Accent
            {
                get
                {
                    return accent;
                }
                set
                {
                    accent = value;
                    AccentSet = true;
                }
            }

            /// <summary>
            /// Copies only the parts that are set in t and leaves the others as they are.
            /// </summary>
            public void Layer(ThemeGroup t)
            {
                if (t.ThemeSet)
                {
                    Theme = t.Theme;
                }
                if (t.PrimarySet)
                {
                    Primary = t.Primary;
                }
                if (t.AccentSet)
                {
                    Accent = t.Accent;
                }
            }
        }

        /// <summary>
        /// As a DispatcherObject, it belongs to the thread that first touched ThemeManager. Setting
        /// its properties from another thread throws.
        /// </summary>
        internal class DependencyTheme : DependencyObject
        {
            public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(nameof(Theme), typeof(Ext.Themes.AppTheme), typeof(DependencyTheme),
            new PropertyMetadata(Ext.Themes.AppTheme.Light));

            public Ext.Themes.AppTheme Theme
            {
                get
                {
                    return (Ext.Themes.AppTheme)GetValue(ThemeProperty);
                }
                set
                {
                    SetValue(ThemeProperty, value);
                }
            }

            public static readonly DependencyProperty PrimaryProperty =
                DependencyProperty.Register(nameof(Primary), typeof(Ext.Themes.PrimaryColor), typeof(DependencyTheme),
                new PropertyMetadata(Ext.Themes.PrimaryColor.Blue));

            public Ext.Themes.PrimaryColor Primary
            {
                get
                {
                    return (Ext.Themes.PrimaryColor)GetValue(PrimaryProperty);
                }
                set
                {
                    SetValue(PrimaryProperty, value);
                }
            }

            public static readonly DependencyProperty AccentProperty =
                DependencyProperty.Register(nameof(Accent), typeof(Ext.Themes.AccentColor), typeof(DependencyTheme),
                new PropertyMetadata(Ext.Themes.AccentColor.Amber));

            public Ext.Themes.AccentColor Accent
            {
                get
                {
                    return (Ext.Themes.AccentColor)GetValue(AccentProperty);
                }
                set
                {
                    SetValue(AccentProperty, value);
                }
            }

            public DependencyTheme()
            { }
        }

        #endregion
    }
}
