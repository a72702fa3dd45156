/*
 * Pairs a caption label with a drop-down list placed to its right, both added to a given parent
 * control, and exposes the pair's outer edges so callers can stack pairs. The list is filled and
 * set to its first item before the caller's handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class LabelAndComboBox
    {
        public Label inputLabel = new Label();
        public ComboBox comboBox = new ComboBox();

        public LabelAndComboBox(Control parent, string labelText, Point labelLocation, Size labelSize, int margin, Size ComboBoxSize, List<string> dropdownList, EventHandler eventHandler)
        {
            // Inside this initializer, inputLabel still refers to the label from the field
            // initializer, and its font family is borrowed for the 7-point font.
            inputLabel = new Label()
            {
                Parent = parent,
                Text = labelText,
                Location = labelLocation,
                Size = labelSize,
                Font = new Font(inputLabel.Font.FontFamily, 7)
            };

            comboBox = new ComboBox()
            {
                Parent = parent,
                Location = new Point(inputLabel.Right, inputLabel.Top - margin / 2),
                Size = ComboBoxSize,
                Font = new Font(comboBox.Font.FontFamily, 7),
                SelectionLength = 0
            };
            comboBox.Items.AddRange(dropdownList.Cast<object>().ToArray());
            // Selecting item 0 needs a non-empty dropdownList. The selection happens before the
            // handler is attached, so the handler does not fire for it.
            comboBox.SelectedIndex=0;
            comboBox.SelectedIndexChanged += eventHandler.Invoke;
            
            parent.Controls.AddRange(new Control[] { inputLabel, comboBox });

        }

        public int Top { get { return inputLabel.Top; } }
        public int Bottom { get { return inputLabel.Bottom; } }
        public int Left { get { return inputLabel.Left; } } 
        public int Right { get { return comboBox.Right; } }

        public void Relocate(int xLoc, int yLoc)
        {
            inputLabel.Location = new System.Drawing.Point(xLoc, yLoc);
            // Unlike the constructor, Relocate puts the list at the label's top, without the
            // half-margin raise.
            comboBox.Location = new Point(inputLabel.Right, inputLabel.Top);
        }
    }
}
