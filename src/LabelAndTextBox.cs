/*
 * Pairs a caption label with a text box placed to its right on a parent control, and exposes the
 * pair's outer edges so callers can lay pairs out.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class LabelAndTextBox
    {
        public Label inputLabel = new Label();
        public TextBox inputTextBox = new TextBox();

        public LabelAndTextBox(Control groupbox, string labelText, Point labelLocation, Size labelSize, int margin, Size textBoxSize)
        {
            // Inside this initializer, inputLabel still refers to the field-initializer label,
            // whose font family is borrowed for the 7-point font.
            inputLabel = new Label()
            {
                Parent = groupbox,
                Text = labelText,
                Location = labelLocation,
                Size = labelSize,
                Font = new Font(inputLabel.Font.FontFamily, 7)
            };

            inputTextBox = new TextBox()
            {
                Parent = groupbox,
                Location = new Point(inputLabel.Right, inputLabel.Top - margin / 2),
                Size = textBoxSize
            };
            groupbox.Controls.AddRange(new Control[] { inputLabel, inputTextBox });
        }

        public int Top { get { return inputLabel.Top; } } 
        public int Bottom { get { return inputLabel.Bottom; } }
        public int Left { get { return inputLabel.Left; } } 
        public int Right { get { return inputTextBox.Right; } }
    }
}
