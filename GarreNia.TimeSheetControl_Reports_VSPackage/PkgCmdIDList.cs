namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    /// <summary>
    /// Helper class that encapsulates all CommandIDs uses across VS Package.
    /// </summary>
    internal static class PkgCmdIDList
    {
        /// <summary>
        /// Command ID of the menu item that opens this report; it must equal the value used in the
        /// command table.
        /// </summary>
        public const uint cmdidTFSTimesheetReport = 0x0101;
    }
}
