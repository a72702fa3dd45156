using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace HighSpeedDataAnalyzer
{
    class Utility
    {
        //common parameters used in the entire program
        public const int NUMBER_OF_ANALOG_INPUTS = 8;
        public const int NUMBER_OF_COUNTER_INPUTS = 2;
        /// <summary>
        /// Kept equal to the analog plus counter input counts, 8 + 2.
        /// </summary>
        public const int TOTAL_NUMBER_OF_CHANNELS = 10;
        public const double SAMPLING_FREQUENCY = 50000;
        public const int MAX_NUM_OF_ROLLING_POINTS = 5000;
        public static List<string> foAssignList = new List<string>() { "FO#1", "FO#2", "FO#3", "FO#4", "FO#5", "FO#6", "FO#7", "FO#8", "Shared", "N/A" };
        public static List<string> analysisResultList = new List<string>() { "RPM", "CA50", "Gross IMEP", "Net IMEP", "Pump Loss", "Max_Pressure", "Max_P_Angle", "Max_delta_P",  "HR50" , "Max RI"};
    
        /// <summary>
        /// Maps a raw count to volts as count / 100000 - 10, so 0 gives -10 V, 1000000 gives 0 V
        /// and 2000000 gives +10 V.
        /// </summary>
        public static double convertToVolts(uint value)
        {
            return value / 100000.0 - 10.0;
        }
        public static bool IsValidFilename(string testName)
        {
            // Only invalid path characters are rejected; the name is not checked against the
            // invalid file name characters.
            var containsABadCharacter = new Regex("[" + Regex.Escape(new string(Path.GetInvalidPathChars())) + "]");
            if (containsABadCharacter.IsMatch(testName)) { return false; };

            return true;
        }

        public static void addColumnToDataSet(DataTable table, Type type, string columnName)
        {
            DataColumn column = new DataColumn();
            column.DataType = type;
            column.ColumnName = columnName;
            table.Columns.Add(column);
        }

        /// <summary>
        /// The table must already have a first column that accepts a string and a second that
        /// accepts a double.
        /// </summary>
        public static void addTableRow(DataTable table, string param, double value)
        {
            int rowCount = table.Rows.Count;
            DataRow Row = table.NewRow();
            table.Rows.Add(Row);
            // The first column holds the parameter name and the second its value.
            table.Rows[rowCount][0] = param;
            table.Rows[rowCount][1] = value;
        }

        /// <summary>
        /// Both bounds are inclusive, and a NaN value always fails the check.
        /// </summary>
        public static bool checkLowerUpperLimits(double val, double lowerBound, double upperBound) //good versus no good check - checks that a number is within a certain range
        {
            bool criteriaFlag = false;
            if (val >= lowerBound && val <= upperBound)
            {
                criteriaFlag = true;
            }
            return criteriaFlag;
        }
        /// <summary>
        /// Handling this event stops the grid from showing its default error dialog; nothing is
        /// done with the exception.
        /// </summary>
        public static void dataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }
    }

    enum DataFilterType { NO_FILTER, THREE_POINT_MOVING_AVERGAE, FIVE_POINT_MOVING_AVERGAE }
}
