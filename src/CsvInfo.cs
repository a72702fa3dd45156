namespace HighSpeedDataAnalyzer
{
    /// <summary>
    /// Named by the static import in DataLinePlot; it holds no members.
    /// </summary>
    static class CsvInfo
    {
    }
}
