// Stand-in for the MaterialSkin WinForms library's skin manager (namespace MaterialSkin): it keeps the theme and
// colour scheme the program chooses. Only the members the program uses.
namespace MaterialSkin
{
    public enum Primary { BlueGrey500, BlueGrey800, BlueGrey900 }

    public enum Accent { LightBlue200 }

    public enum TextShade { BLACK, WHITE }

    public enum MouseState { OUT, HOVER }

    public class ColorScheme
    {
        public readonly Primary PrimaryColor, DarkPrimaryColor, LightPrimaryColor;
        public readonly Accent AccentColor;
        public readonly TextShade TextColor;

        public ColorScheme(Primary primary, Primary darkPrimary, Primary lightPrimary, Accent accent, TextShade textShade)
        {
            PrimaryColor = primary;
            DarkPrimaryColor = darkPrimary;
            LightPrimaryColor = lightPrimary;
            AccentColor = accent;
            TextColor = textShade;
        }
    }

    public class MaterialSkinManager
    {
        public enum Themes { LIGHT, DARK }

        public static MaterialSkinManager Instance { get; } = new MaterialSkinManager();

        public Themes Theme { get; set; }

        public ColorScheme ColorScheme { get; set; }

        private MaterialSkinManager() { }
    }
}
