namespace TimeSheetControl.ObjectModel
{
    /// <summary>
    /// One time entry carrying its work item's id, project, title, area and iteration.
    /// </summary>
    public class TimesheetSummaryItem
    {
        public int WIID { get; set; }
        public TimeSheetEntry Entry { get; set; }
        public string ProjectName { get; set; }
        public string Title { get; set; }
        public string Area { get; set; }
        public string Iteration { get; set; }
    }
}
