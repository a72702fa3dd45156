using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    /// <summary>
    /// Flat icon button with the resource name shown as its caption beneath the image.
    /// </summary>
    class CustomButton : Button
    {

        public CustomButton(Control parent, Assembly myAssembly, ToolTip toolTip, string toolTipText, int margin, EventHandler eventHandler, string imageName)
        {
            
            Parent = parent;
            Click += eventHandler.Invoke;
            Enabled = true;
            
            toolTip.SetToolTip(this, toolTipText);

            // The icon is read from the embedded resource "ECHO.icons.<imageName>.png" and scaled
            // to a square of three margins; the stream and the decoded image are released once copied.
            using (var stream = myAssembly.GetManifestResourceStream("ECHO.icons." + imageName + ".png"))
            using (Image img = Image.FromStream(stream))
            {
                Image = new Bitmap(img, new Size(3 * margin, 3 * margin));
            }
            this.Text = imageName;

            this.Font = new Font(this.Font.FontFamily, 8);

            Location = new Point(margin, margin + margin/3);
            // Caller must move the button if several share a parent, since every one starts at the
            // same location.
            Size = new Size(6 * margin, 5 * margin + margin/3);

            ImageAlign = ContentAlignment.TopCenter;
            TextAlign = ContentAlignment.BottomCenter;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            parent.Controls.Add(this);

        }
    }
}
