using System.Drawing;
using System.Windows.Forms;

namespace Talrotro.OfficeTools.Controls
{
    /// <summary>
    /// A section of a dialog: a panel with a heading and a line under it.
    /// </summary>
    public class SectionPanel : Panel
    {
        private string _section = string.Empty;

        public string Section
        {
            get { return _section; }
            set
            {
                _section = value ?? string.Empty;
                Invalidate();
            }
        }

        public SectionPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Section, Font, new Point(0, 0), ForeColor);
            int y = Font.Height + 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
        }
    }
}
