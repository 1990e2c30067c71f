// Stand-in for the MaterialSkin WinForms library's controls (namespace MaterialSkin.Controls): plain WinForms
// Button and Label with the designer properties the program sets; the button shows its Icon as its Image.
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    public class MaterialButton : Button
    {
        public enum MaterialButtonDensity { Default }

        public enum MaterialButtonType { Contained }

        private Image icon;

        public MaterialButtonDensity Density { get; set; }
        public int Depth { get; set; }
        public bool HighEmphasis { get; set; }
        public MouseState MouseState { get; set; }
        public Color NoAccentTextColor { get; set; }
        public MaterialButtonType Type { get; set; }
        public bool UseAccentColor { get; set; }

        public Image Icon
        {
            get { return icon; }
            set { icon = value; Image = value; }
        }
    }

    public class MaterialLabel : Label
    {
    }
}
