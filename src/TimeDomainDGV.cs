/*
 * Shows per-channel voltage figures in a grid with a Parameter label column and eight channel
 * columns, CH1 to CH8. The table is built once with up to four labelled rows. UpdateTableContent
 * fills the rows from per-channel statistics objects. UpdateFirstRowContent overwrites row 0 with
 * each channel's raw sample at a given position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
class TimeDomainDGV : InfoDataGridView
    {
        private DataSet dataSetTD;
        private const string TIME_DOMAIN_TABLE_ID = "TimeDomainStats";
        /// <summary>
        /// The number of rows UpdateTableContent writes for each channel. The table must have at
        /// least this many rows.
        /// </summary>
        public const int NUMBER_OF_TIME_DOMAIN_PARAMETERS = 4;

        private readonly List<string> channelList = new List<string>{ "CH1", "CH2", "CH3", "CH4", "CH5", "CH6", "CH7", "CH8" };
        private readonly List<string> parameterList = new List<string> { "Volt Nominal", "Volt Max", "Volt Min", "Volt Average" };

        private const string PARAMETER = "Parameter";

        /// <summary>
        /// numRows limits how many of the four parameter rows are created; any value above 4 still
        /// gives four rows.
        /// </summary>
        public TimeDomainDGV(Control parent, int numRows)
        {
            Parent = parent;

            ReadOnly = false;

            dataSetTD = new DataSet();
            AddTimeDomainToDataSet(numRows);
            DataSource = dataSetTD;
            DataMember = TIME_DOMAIN_TABLE_ID;
            disableColumnSort();

            AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;

            parent.Controls.Add(this);
        }

        private void AddTimeDomainToDataSet(int numRows)
        {
            DataTable TableResult = new DataTable(TIME_DOMAIN_TABLE_ID);

            addColumnToDataSet(TableResult, typeof(string), PARAMETER);
            for (int i = 0; i < 8; i++ )
            {
                addColumnToDataSet(TableResult, typeof(double), channelList[i]);
            }

            for (int i = 0; i < parameterList.Count; i++)
            {
                // Only the first numRows labels are used, so numRows 2 gives the rows "Volt
                // Nominal" and "Volt Max".
                if (i < numRows)
                {
                    DataRow row = TableResult.NewRow();
                    row[PARAMETER] = parameterList[i];
                    // Column 0 is the label and columns 1 to 8 are the channels, each starting at
                    // 0 so no cell is null.
                    for (int j = 1; j < 9; j++)
                    {
                        row[j] = 0;
                    }
                    TableResult.Rows.Add(row);
                }
            }

            dataSetTD.Tables.Add(TableResult);
        }

        /// <summary>
        /// The width is taken as given, and the height fits the visible rows plus the header.
        /// </summary>
        public void ResizeBasedOnWidth(int allowedWith)
        {
            Width = allowedWith;
            Height = Rows.GetRowsHeight(DataGridViewElementStates.Visible) + ColumnHeadersHeight;
        }
        public void UpdateFirstRowContent(double currentPosition, TimeDomainData timeDomainData)
        {
            //Uses the analog data 1 row
            double newPosition = currentPosition * Utility.SAMPLING_FREQUENCY;
            // The position times Utility.SAMPLING_FREQUENCY is cast to int, which truncates it to
            // a sample index; a product of 2500.7 reads sample 2500. That index must exist in
            // every channel array. Row 0 is also the row UpdateTableContent fills with statistic
            // 0, so whichever method runs last is what shows.
            DataRow row = dataSetTD.Tables[TIME_DOMAIN_TABLE_ID].Rows[0];

            for (int i = 1; i < 9; i++)
            {
                // Channel arrays are zero-based while column 0 is the label, hence the i - 1.
                row[i] = Math.Round(timeDomainData.analogChannels[i - 1][(int)newPosition], 3);
            }
        }
        public void UpdateTableContent(TimeDomainStats[] timeDomainStatsArr)
        {
            int channelCount = 0;
            // Null entries are skipped without using up a column, so the non-null statistics are
            // packed from CH1 onward. For example, [a, null, b] puts a in CH1 and b in CH2. At
            // most eight non-null entries fit.
            foreach (TimeDomainStats timeDomainStats in timeDomainStatsArr)
            {
                if (timeDomainStats != null)
                {
                    for (int i = 0; i < NUMBER_OF_TIME_DOMAIN_PARAMETERS; i++)
                    {
                        // GetStats(i) goes into row i, in the same order as parameterList.
                        dataSetTD.Tables[TIME_DOMAIN_TABLE_ID].Rows[i][channelList[channelCount]]
                            = Math.Round(timeDomainStats.GetStats(i), 3);
                    }
                    channelCount++;
                }
            }
        }
    }
}
