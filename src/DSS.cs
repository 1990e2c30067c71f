using log4net;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeLia
{
    /// <summary>
    /// A DSS/BLF key: shows the contact's name and number and whom it is talking to, coloured by
    /// the contact's state. Whoever changes the state calls Invalidate() to repaint it.
    /// </summary>
    public class DSS : Button
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DSS));

        /// <summary>
        /// "DTMF", "VOIP" or the extension type (for example "Group").
        /// </summary>
        public string DSSType { get; set; }
        public string DSSName { get; set; }
        public string DSSNumber { get; set; }
        /// <summary>
        /// "Idle", "ringing", "confirmed", "hold" or "unregistered".
        /// </summary>
        public string DSSStatus { get; set; }
        public string DSSTalkingTo { get; set; }
        /// <summary>
        /// "initiator" or "recipient" of the contact's current call.
        /// </summary>
        public string DSSDirection { get; set; }

        public DSS()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            Cursor = Cursors.Hand;
        }

        private Color StatusColor()
        {
            switch (DSSStatus)
            {
                case "Idle": return Color.SeaGreen;
                case "ringing": return Color.DarkOrange;
                case "confirmed": return Color.Crimson;
                case "hold": return Color.RoyalBlue;
                case "unregistered": return Color.Gray;
                default: return Color.DimGray;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.Clear(StatusColor());
                using (Pen border = new Pen(Color.White, 2))
                    g.DrawRectangle(border, 1, 1, Width - 3, Height - 3);

                // Name on top in bold, then the number, then the party it talks to (or its type
                // when there is none).
                int lineHeight = Height / 3;
                TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
                using (Font bold = new Font(Font, FontStyle.Bold))
                    TextRenderer.DrawText(g, DSSName ?? "", bold, new Rectangle(2, 2, Width - 4, lineHeight), Color.White, flags);
                TextRenderer.DrawText(g, DSSNumber ?? "", Font, new Rectangle(2, lineHeight, Width - 4, lineHeight), Color.White, flags);
                string talkingTo = string.IsNullOrEmpty(DSSTalkingTo) ? DSSType : DSSTalkingTo;
                TextRenderer.DrawText(g, talkingTo ?? "", Font, new Rectangle(2, 2 * lineHeight, Width - 4, Height - 2 * lineHeight - 2), Color.White, flags);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in DSS OnPaint {0} Error:{1}", DSSNumber, ex));
            }
        }
    }
}
