/*
 * Shows a grid of per-firing-order combustion results, with a checkbox column that picks which
 * firing orders are plotted. The grid is bound to a single DataTable inside a DataSet, found by
 * CRANK_DOMAIN_TABLE_ID. Construction builds four rows, and UpdateNumberOfRows swaps in a table
 * with a chosen row count. RequestUpdateData writes one AnalysisResult into the row whose index
 * equals the firing order. Row updates and rebinding both go through Control.Invoke, so callers on
 * other threads can use them once the control's handle exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class CrankDomainDGV : InfoDataGridView
    {
        private DataSet dataSetCD;
        private const string CRANK_DOMAIN_TABLE_ID = "CrankDomainTable";
        /// <summary>
        /// This counts the columns, checkbox included. The loops that lock columns 1 to 13 and
        /// format them depend on this value matching the columns added in both
        /// AddCrankDomainToDataSet and UpdateNumberOfRows.
        /// </summary>
        private const int TOTOL_NUM_OF_COLS = 14;

        /// <summary>
        /// Each header string is also the DataTable column name used to read and write cells, so
        /// the constants must stay unique. The checkbox column's name is blank spaces, and the
        /// embedded line breaks split headers over two lines.
        /// </summary>
        private const string PLOT_LIST = "   ";
        private const string CYLINDER = "Firing \r\nOrder";
        private const string ENG_SPEED = "N\r\n(RPM)";
        private const string P_MANIFOLD = "P Manifold \r\n(bar)";
        private const string P_SHIFT = "P shift \r\n(bar)";
        private const string MAX_P = "Max P \r\n(bar)";
        private const string MAX_P_ANGLE = "Max P Angle\r\n(deg)";
        private const string MAX_P_RATE = "Max dP \r\n(bar/deg)";
        private const string HR50 = "HR50 \r\n(Joule)";
        private const string CA50 = "CA50 \r\n(deg ATDC)";
        private const string GROSS_IMEP = "Gross IMEP \r\n(bar)";
        private const string NET_IMEP = "Net IMEP \r\n(bar)";
        private const string PUMP_LOSS = "Pump Loss \r\n(bar)";
        private const string RINGING_INTENSITY = "Max RI \r\n(MW/m²)";

        //Delegates for all data to be updated
        UpdateDataDelegate updateDataDelegate;

        /// <summary>
        /// Passed to Control.Invoke so UpdateDataMethod runs on the UI thread whatever thread calls
        /// RequestUpdateData.
        /// </summary>
        private delegate void UpdateDataDelegate(uint fo, AnalysisResult analysisResult);

        /// <summary>
        /// Receives one flag per row, indexed like the rows, after every checkbox click.
        /// </summary>
        Action<bool[]> LineSelectionCallback;

        public CrankDomainDGV(Control parent, Action<bool[]> lineSelectionCallback)
        {
            dataSetCD = new DataSet();

            // Grid-wide editing is switched on so the checkbox column can be toggled; the loop
            // below locks every other column.
            ReadOnly = false;
            LineSelectionCallback = lineSelectionCallback;
            AddCrankDomainToDataSet();
            Parent = parent;
            DataSource = dataSetCD;
            DataMember = CRANK_DOMAIN_TABLE_ID;
            disableColumnSort();

            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            // Column 0, the checkbox, stays editable. Column 1 holds the text label, so only
            // columns from 2 onward get the three-decimal number format.
            for (int c = 1; c < TOTOL_NUM_OF_COLS; c++)
            {
                Columns[c].ReadOnly = true;
                if (c > 1)
                {
                    Columns[c].DefaultCellStyle.Format = "N3";
                }
            }

            // Very tricky, event handler is bind to DataGridView instead of CheckBox Column
            // The event handler is not for the editing/committing behavior but a side effect 
            // which is automatically for any checkbox clicking, so you can trace the checkbox
            // status change by tracing the cell value clicking. It's what we want here.
            CellContentClick += new DataGridViewCellEventHandler(CellValueChanged_EventHandler);

            updateDataDelegate = new UpdateDataDelegate(UpdateDataMethod);

            parent.Controls.Add(this);

       }

        private void CellValueChanged_EventHandler(object sender, DataGridViewCellEventArgs e)
        {
            // ColumnIndex 0 is the check box column. It will trigger once a cell content is clicked;
            // a click on its header comes with row index -1.
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                // The grid cell still holds its value from before the click, so negating it gives
                // the new state. That state is written straight into the DataTable rather than
                // waiting for the grid to commit the edit. The cast needs a non-empty cell, which
                // holds because every row starts as true.
                bool isChecked = !(bool)Rows[e.RowIndex].Cells[PLOT_LIST].Value;
                dataSetCD.Tables[CRANK_DOMAIN_TABLE_ID].Rows[e.RowIndex][PLOT_LIST] = isChecked;
                // The whole table is read back, so the callback always gets every row's state, not
                // just the clicked row.
                bool[] lineIsSelected = new bool[Rows.Count];
                for (int c = 0; c < Rows.Count; c++)
                {
                    lineIsSelected[c] = (bool)dataSetCD.Tables[CRANK_DOMAIN_TABLE_ID].Rows[c][PLOT_LIST];
                }
                LineSelectionCallback(lineIsSelected);
            }
        }

        /// <summary>
        /// Let grid add all columns to dataSet
        /// </summary>
        private void AddCrankDomainToDataSet()
        {
            DataTable TableResult = new DataTable(CRANK_DOMAIN_TABLE_ID);

            addColumnToDataSet(TableResult, typeof(bool), PLOT_LIST);
            addColumnToDataSet(TableResult, typeof(string), CYLINDER);
            addColumnToDataSet(TableResult, typeof(double), CA50);
            addColumnToDataSet(TableResult, typeof(double), GROSS_IMEP);
            addColumnToDataSet(TableResult, typeof(double), NET_IMEP);
            addColumnToDataSet(TableResult, typeof(double), PUMP_LOSS);
            addColumnToDataSet(TableResult, typeof(double), MAX_P);
            addColumnToDataSet(TableResult, typeof(double), MAX_P_ANGLE);
            addColumnToDataSet(TableResult, typeof(double), MAX_P_RATE);
            addColumnToDataSet(TableResult, typeof(double), HR50);
            addColumnToDataSet(TableResult, typeof(double), ENG_SPEED);
            addColumnToDataSet(TableResult, typeof(double), P_MANIFOLD);
            addColumnToDataSet(TableResult, typeof(double), P_SHIFT);            
            addColumnToDataSet(TableResult, typeof(double), RINGING_INTENSITY);
            
            // The row index is the zero-based firing order, so row 0 is labelled FO1 and row 3
            // FO4. Every row starts checked, so every line is plotted at first.
            for (int i = 0; i < 4; i++)
            {
                DataRow row = TableResult.NewRow();
                row[PLOT_LIST] = true;
                row[CYLINDER] = "FO" + (i + 1);
                TableResult.Rows.Add(row);
            }
            dataSetCD.Tables.Add(TableResult);
        }

        public void ResizeDGV(int allowedWith, int MARGIN)
        {
            // This sum of all column widths is the width needed to show every column without
            // scrolling.
            int neededWidth = Columns.Cast<DataGridViewColumn>().Sum(column => column.Width);
            // When the columns don't fit, the width is capped and a horizontal scroll bar is
            // shown, and 2 * MARGIN is added to the height to leave room for it. For example,
            // columns summing to 900 with allowedWith 800 give a Width of 800.
            if (neededWidth >= allowedWith)
            {
                Width = allowedWith;
                Height = Rows.GetRowsHeight(DataGridViewElementStates.Visible) + ColumnHeadersHeight + 2 * MARGIN;
                ScrollBars = ScrollBars.Horizontal;
            }
            else
            {
                Width = neededWidth;
                Height = Rows.GetRowsHeight(DataGridViewElementStates.Visible) + ColumnHeadersHeight;
                ScrollBars = ScrollBars.None;
            }
        }

        /// <summary>
        /// Builds a fresh table with numOfCylindersToPlot rows, so every value in the previous rows
        /// is dropped and all checkboxes reset to checked. The column list repeats
        /// AddCrankDomainToDataSet and must stay in the same order for the column-index loop below.
        /// </summary>
        public void UpdateNumberOfRows(int numOfCylindersToPlot)
        {
            DataTable TableResult = new DataTable(CRANK_DOMAIN_TABLE_ID);

            addColumnToDataSet(TableResult, typeof(bool), PLOT_LIST);
            addColumnToDataSet(TableResult, typeof(string), CYLINDER);
            addColumnToDataSet(TableResult, typeof(double), CA50);
            addColumnToDataSet(TableResult, typeof(double), GROSS_IMEP);
            addColumnToDataSet(TableResult, typeof(double), NET_IMEP);
            addColumnToDataSet(TableResult, typeof(double), PUMP_LOSS);
            addColumnToDataSet(TableResult, typeof(double), MAX_P);
            addColumnToDataSet(TableResult, typeof(double), MAX_P_ANGLE);
            addColumnToDataSet(TableResult, typeof(double), MAX_P_RATE);
            addColumnToDataSet(TableResult, typeof(double), HR50);
            addColumnToDataSet(TableResult, typeof(double), ENG_SPEED);
            addColumnToDataSet(TableResult, typeof(double), P_MANIFOLD);
            addColumnToDataSet(TableResult, typeof(double), P_SHIFT);
            addColumnToDataSet(TableResult, typeof(double), RINGING_INTENSITY);

            for (int i = 0; i < numOfCylindersToPlot; i++)
            {
                DataRow row = TableResult.NewRow();
                row[PLOT_LIST] = true;
                row[CYLINDER] = "FO" + (i + 1);
                TableResult.Rows.Add(row);
            }

            // The binding change runs on the UI thread. The old table is emptied first, because
            // Mono's grid re-measures the rows of its old binding while it unbinds, and then
            // replaced under the same name, so UpdateDataMethod keeps finding it by
            // CRANK_DOMAIN_TABLE_ID. Columns are regenerated by the new binding, so sorting, the
            // read-only result columns and their format have to be set again afterwards.
            Invoke (new Action(() =>
            {
                dataSetCD.Tables[CRANK_DOMAIN_TABLE_ID].Rows.Clear();
                this.DataSource = TableResult;
                dataSetCD.Tables.Remove(CRANK_DOMAIN_TABLE_ID);
                dataSetCD.Tables.Add(TableResult);
                disableColumnSort();
                for (int c = 1; c < TOTOL_NUM_OF_COLS; c++)
                {
                    Columns[c].ReadOnly = true;
                    // Column 1 holds text, so its format is cleared instead of set to N3.
                    Columns[c].DefaultCellStyle.Format = c > 1 ? "N3" : "";
                }
            }));
            
        }

        private void UpdateDataMethod(uint firingOrder, AnalysisResult analysisResult)
        {
            // firingOrder is used directly as the row index and must be below the current row
            // count; firing order 2, for example, updates the row labelled FO3.
            DataRow row = dataSetCD.Tables[CRANK_DOMAIN_TABLE_ID].Rows[(int)firingOrder];
            // Values are rounded before storage: speed and HR50 to whole numbers, the rest to one
            // decimal. They are then displayed with the N3 format, so a CA50 of 3.14159 is stored
            // as 3.1 and shown as 3.100.
            row[ENG_SPEED] = Math.Round(analysisResult.engineSpeed, 0);
            row[P_SHIFT] = Math.Round(analysisResult.pressureShift, 1); 
            row[P_MANIFOLD] = Math.Round(analysisResult.pressureManifold, 1);
            row[MAX_P] = Math.Round(analysisResult.maxPressure, 1);
            row[MAX_P_ANGLE] = Math.Round(analysisResult.maxPressureAngle, 1);
            row[MAX_P_RATE] = Math.Round(analysisResult.maxPressureRiseRate, 1);
            row[HR50] = Math.Round(analysisResult.heatRelease50, 0);
            row[CA50] = Math.Round(analysisResult.crankAngle50, 1);
            row[GROSS_IMEP] = Math.Round(analysisResult.grossImep, 1);
            row[NET_IMEP] = Math.Round(analysisResult.netImep, 1);
            row[PUMP_LOSS] = Math.Round(analysisResult.pumpingLoss, 1);
            row[RINGING_INTENSITY] = Math.Round(analysisResult.maxRingingIntensity, 1);
        }

        /// <summary>
        /// update the values of one firing order row of dataGridView.
        /// </summary>
        public void RequestUpdateData(uint firingOrder, AnalysisResult analysisResult)
        {
            // Control.Invoke blocks the calling thread until UpdateDataMethod has finished on the
            // UI thread.
            Invoke(updateDataDelegate, new object[] { firingOrder, analysisResult });
        }

    }
}
