/*
 * Keeps the app's active theme as a settable static value and hands out palette colours. UI maps a
 * colour family to a colour, and Theme holds fixed colours for each theme in readonly fields; no
 * code here ties CurrentTheme to the Theme colours.
 */
using Xamarin.Forms;

namespace EvleNia
{
    /// <summary>The app's look: the theme in use and the colours of its palette.</summary>
    public static class UI
    {
        public enum UITheme
        {
            Itzme,
            EvleNia,
        }

        public enum UIFamily
        {
            IndigoDyeMist,
        }

        public static UITheme CurrentTheme { get; set; } = UITheme.Itzme;

        public static Color UIGetColor(UIFamily family)
        {
            switch (family)
            {
                case UIFamily.IndigoDyeMist:
                default:
                    // Every family lands here through the shared default, and so does a value cast
                    // from an int outside the enum.
                    return Color.FromHex("#7986CB");
            }
        }
    }

    public static class Theme
    {
        public static class Itzme
        {
            public static readonly Color Dull = Color.FromHex("#9E9E9E");
            public static readonly Color Mist = Color.FromHex("#C5CAE9");
        }

        public static class EvleNia
        {
            public static readonly Color SandDuneFaint = Color.FromHex("#EFE6D5");
            public static readonly Color SandDuneDarker = Color.FromHex("#7A5C12");
        }
    }
}
