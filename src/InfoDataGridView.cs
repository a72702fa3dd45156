/*
 * Base grid for the analyzer's result tables. The constructor applies a shared look: black bold
 * centered headers, centered cells, no row headers, no user-added rows, and columns generated from
 * the bound data. The helper methods size the grid to its content, run redraws on the UI thread
 * and add typed columns to a DataTable. CrankDomainDGV and TimeDomainDGV derive from it and change
 * some of these defaults after construction.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    public class InfoDataGridView :  DataGridView
    {
        public InfoDataGridView()
            : base()
        {
            DoubleBuffered = true;

            // Read-only by default; both derived grids turn this off after base construction.
            ReadOnly = true;

            this.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
            this.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.White;

            this.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);

            // Selected cells keep the normal white background and black text, so a selection is
            // not highlighted.
            this.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.White;
            this.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;

            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            CellBorderStyle = DataGridViewCellBorderStyle.Single;

            GridColor = System.Drawing.Color.Black;
            RowHeadersVisible = false;
            AllowUserToAddRows = false;
            AutoGenerateColumns = true;

            ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            DataError += dataGridView_DataError;
        }

        /// <summary>
        /// Re-declares the protected base property as public so code outside the grid can set it.
        /// </summary>
        public new bool DoubleBuffered { get => base.DoubleBuffered; set => base.DoubleBuffered = value; }

        //Used for when data cannot be parsed into the DGV
        private void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Only columns that exist at the time of the call are changed, so it has to run after
        /// binding and again after any rebind that regenerates columns.
        /// </summary>
        public void disableColumnSort()
        {
            foreach (DataGridViewColumn column in Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        public void FitContentToSize()
        {
            // The width is the sum of the column widths and the height is the visible rows plus
            // the header row, so the grid exactly fits its content.
            int width = Columns.Cast<DataGridViewColumn>().Sum(column => column.Width);
            int height = Rows.GetRowsHeight(DataGridViewElementStates.Visible) + ColumnHeadersHeight;

            Size = new System.Drawing.Size(width, height);
        }

        public int GetContentHeight()
        {
            return Rows.GetRowsHeight(DataGridViewElementStates.Visible) + ColumnHeadersHeight;
        }

        public void InvokeRedraw()
        {
            // Invalidate runs on the UI thread and the caller blocks until it has been queued
            // there; the control's handle must already exist.
            this.Invoke(new Action(() =>
            {
                Invalidate();
            }));
        }

        /// <summary>
        /// Adding a name that already exists in the table makes DataColumnCollection.Add throw a
        /// DuplicateNameException.
        /// </summary>
        public void addColumnToDataSet(DataTable table, Type type, string columnName)
        {
            DataColumn column = new DataColumn();
            column.DataType = type;
            column.ColumnName = columnName;
            table.Columns.Add(column);
        }

    }
}
