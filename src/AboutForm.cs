using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    public class AboutForm : Form
    { 
        private Label labelVersion;
        private PictureBox echoLogo;
        private PictureBox companyLogo;
        private Label labelCopyright;
        private TextBox textBoxDescription;
        private PictureBox pinoutGraphics;
        private PictureBox canFormat;
        private TabPage aboutTab1;
        private TabPage aboutTab2;
        private TabPage aboutTab3;
        private TabControl tabControl;
        /// <summary>
        /// Spacing unit in pixels used by every layout calculation. It is set in the constructor
        /// before any create method runs, since they all read it.
        /// </summary>
        private int margin;
        private int fontSize = 12;

        public AboutForm()
        {
            Text = "ECHO Information";
            Rectangle displayDimensions = Screen.PrimaryScreen.Bounds;
            // The form starts at, and cannot shrink below, 40% of the primary screen's width and
            // 60% of its height; on a 1920×1080 screen that is 768×648.
            Size minSize = new Size((int) (0.4 * displayDimensions.Width), (int) (0.6 * displayDimensions.Height));
            Size = minSize;
            MinimumSize = minSize;
            BackColor = Color.Honeydew;
            FormBorderStyle = FormBorderStyle.Sizable;
            Resize += aboutFormResize;
            // One percent of the screen height, truncated: 1080 gives 10.8, stored as 10.
            margin = (int) (displayDimensions.Height * 0.01);

            createTabControl();
            createEchoLogo();
            createDravevioLogo();
            createCopyrightLabel();
            createVersionLabel();
            createDescriptionTextBox();
            createCanInfo();
            createPinoutGraphics();
            // Index 2 is the third page added, so the window opens on the pinout page.
            tabControl.SelectedIndex= 2;
        }

        private void createTabControl()
        {
            aboutTab1 = new TabPage();
            aboutTab2 = new TabPage();
            aboutTab3 = new TabPage();

            // The tab control is inset by one margin on every side of the client area.
            tabControl = new TabControl()
            {
                Parent = this,
                Location = new Point(margin, margin),
                Size = new Size(ClientSize.Width - 2 * margin, ClientSize.Height - 2 * margin)
            };

            // Each page is three margins narrower and six margins shorter than the client area;
            // the later create methods read these page sizes to lay out their contents.
            Size tabSize = new Size(ClientSize.Width - 3 * margin, ClientSize.Height - 6 * margin);

            aboutTab1.Text = "About";
            aboutTab1.Size = tabSize ;

            aboutTab2.Text = "CAN Format";
            aboutTab2.Size = tabSize ;

            aboutTab3.Text = "Connector Pinout";
            aboutTab3.Size = tabSize;

            Controls.Add(tabControl);
            tabControl.Controls.AddRange(new Control[] { aboutTab1, aboutTab2, aboutTab3 });
            // Tab header padding is one margin horizontally and half a margin vertically, which
            // gives 10 and 5 when margin is 10.
            tabControl.Padding = new Point(margin, margin / 2);

        }


        private void createEchoLogo()
        {
            echoLogo = new PictureBox()
            {
                Parent = aboutTab1,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("ECHO.icons.echo-logo.png"))
            };

            echoLogo.Location = new Point(margin, margin);
            // The logo spans the page width less one margin on each side and is 15 margins tall;
            // it is stretched to fit, so the image's own proportions are not kept.
            echoLogo.Size = new Size(aboutTab1.Width - 2 * margin, margin * 15);
           
            echoLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            aboutTab1.Controls.Add(echoLogo);
        }


        private void createDravevioLogo()
        {
            companyLogo = new PictureBox()
            {
                Parent = aboutTab1,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("ECHO.icons.dravevio-logo.png"))
            };
            
            // The logo is indented eight margins and placed four margins below the first logo's
            // bottom edge, which is why createEchoLogo must run first.
            companyLogo.Location = new Point(margin * 8, echoLogo.Bottom + 4 * margin);

            int width = (int)(aboutTab1.Width * 0.25);
            // Width is a quarter of the page width, and height is a fixed fraction of that width;
            // a 400-pixel page gives width 100 and height 36.
            companyLogo.Size = new Size(width, (int)(width * 0.36908517350157727));
            companyLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            aboutTab1.Controls.Add(companyLogo);
        }

        private void createCopyrightLabel()
        {
            labelCopyright = new Label();
            labelCopyright.Parent = aboutTab1;
            labelCopyright.Text = "© 2020 Northwind Labs Ltd.";
            // The label starts at the logo's right edge, shares its top and height, and fills the
            // rest of the page width, so its centred text lines up with the logo's middle.
            labelCopyright.Location = new Point(companyLogo.Right, companyLogo.Top);
            labelCopyright.Size = new Size(aboutTab1.Width - companyLogo.Right, companyLogo.Height);
            labelCopyright.Font = new Font(labelCopyright.Font.FontFamily, fontSize);
            labelCopyright.TextAlign = ContentAlignment.MiddleCenter;

            aboutTab1.Controls.Add(labelCopyright);
        }

        private void createVersionLabel()
        {
            labelVersion = new Label();
            labelVersion.Parent = aboutTab1;
            labelVersion.Text = EchoForm.SOFTWARE_VERSION;
            labelVersion.Size = new Size(aboutTab1.Width - 2 * margin, 2 * margin);
            // The label is two margins narrower than the page, so the centring expression puts its
            // left edge at exactly one margin: a 400-pixel page with margin 10 gives width 380 and
            // x = 10.
            labelVersion.Location = new Point((aboutTab1.Width - labelVersion.Width) / 2, companyLogo.Bottom + margin);
            labelVersion.Font = new Font(labelVersion.Font.FontFamily, fontSize);
            labelVersion.TextAlign = ContentAlignment.MiddleCenter;

            aboutTab1.Controls.Add(labelVersion);
        }

        private void createDescriptionTextBox()
        {
            textBoxDescription = new TextBox();
            textBoxDescription.Parent = aboutTab1;
            // The box starts one margin below the version label, and its size makes the right edge
            // land on the page width and the bottom edge on the page height.
            textBoxDescription.Location = new Point(margin, labelVersion.Bottom + margin);
            textBoxDescription.Multiline = true;
            // The box is read-only and kept out of the tab order, so it only displays text.
            textBoxDescription.ReadOnly = true;
            textBoxDescription.ScrollBars = ScrollBars.Both;
            textBoxDescription.Size = new Size(aboutTab1.Width - margin, aboutTab1.Height - labelVersion.Bottom - margin);
            textBoxDescription.TabStop= false;
            textBoxDescription.Text = "ECHO is an Engine Controller High speed Oversight unit designed to provide engine ECUs " +
                "the ability to incorporate diagnostics and real-time feedback control on critical systems.  \r\n\r\nECHO synchronizes the analog data with engine crank wheel, " +
                "performs real-time analysis, and feeds the data to ECU via CAN communication. It can run with ECU alone or be used as a data visualization tool. " +
                "This graphical user is provide to calibrate ECHO and see the live data and analysis results. Additional features are customizable. " +
                "\r\n\r\nFor technical assistance and customization, please contact Northwind Labs Ltd.\r\n@Phone: 555-0100 \r\n@Email: support@northwind.example";
        }


        private void createCanInfo()
        {
            canFormat = new PictureBox()
            {
                Parent = aboutTab2,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("ECHO.icons.can-format.png"))
            };

            canFormat.Location = new Point(margin, 2 * margin);
         
            // The image starts two margins down and is stretched to the page width less two
            // margins and to 90% of the page height.
            canFormat.Size = new Size(aboutTab2.Width - 2 * margin, (int)(aboutTab2.Height * 0.9));
            canFormat.SizeMode = PictureBoxSizeMode.StretchImage;
            aboutTab2.Controls.Add(canFormat);
        }


        private void createPinoutGraphics()
        {
            pinoutGraphics = new PictureBox()
            {
                Parent = aboutTab3,
                Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("ECHO.icons.pinout.png"))
            };

            pinoutGraphics.Location = new Point(margin, margin);
            // The picture takes the page's full size, offset one margin from the page corner, and
            // is stretched to that size.
            pinoutGraphics.Size = aboutTab3.Size; 

            pinoutGraphics.SizeMode = PictureBoxSizeMode.StretchImage;
            aboutTab3.Controls.Add(pinoutGraphics);
        }

        private void aboutFormResize(object sender, EventArgs e)
        {
        }
    }
}
