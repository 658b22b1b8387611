namespace TimeSheetControl.ObjectModel
{
    /// <summary>
    /// One work item's time sheet with the work item's id, project, title, area and iteration.
    /// </summary>
    public class TimesheetSummary
    {
        public int WorkItemID { get; set; }
        public string ProjectName { get; set; }
        public string Title { get; set; }
        public string Area { get; set; }
        public string Iteration { get; set; }
        public TimeSheet WorkItemTimeSheet { get; set; }
    }
}
