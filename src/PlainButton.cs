/*
 * A flat-text button sized by the caller; it is created at the parent's origin and moved into
 * place later with Relocate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class PlainButton : Button
    {
        const int FONT_SIZE = 8;

        public PlainButton(Control controlParent, ToolTip toolTip, string toolTipText, int width, int height, EventHandler eventHandler)
        {
            Parent = controlParent;
            Click += eventHandler.Invoke;
            Enabled = true;

            toolTip.SetToolTip(this, toolTipText);
            Location = new Point(0, 0);
            Size = new Size(width, height);
            // The caption is the tooltip text, so the same words show on the button and on hover.
            this.Text = toolTipText;
            this.Font = new Font(this.Font.FontFamily, FONT_SIZE);
            
            TextAlign = ContentAlignment.MiddleCenter;
            FlatStyle = FlatStyle.System;
            FlatAppearance.BorderSize = 0;
            controlParent.Controls.Add(this);

        }
        public void Relocate(int xLoc, int yLoc)
        {
            Location = new Point(xLoc, yLoc);
        }
    }
}
