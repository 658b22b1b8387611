/*
 * Flattens per-work-item summaries into one row per time sheet entry, copying each summary's work
 * item fields onto every row built from its entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace TimeSheetControl.ObjectModel
{
    public class TimeSheetSummaryList : List<TimesheetSummary>
    {
        public List<TimesheetSummaryItem> GetFlatTimesheetEntries()
        {
            List<TimesheetSummaryItem> result = new List<TimesheetSummaryItem>();
            foreach (TimesheetSummary workItemSummary in this.ToArray())
            {
                foreach (TimeSheetEntry entry in workItemSummary.WorkItemTimeSheet)
                {
                    // A summary holding three entries yields three items that share its ID,
                    // project, title, area and iteration.
                    result.Add(new TimesheetSummaryItem()
                    {
                        WIID = workItemSummary.WorkItemID,
                        Entry = entry,
                        ProjectName = workItemSummary.ProjectName,
                        Title = workItemSummary.Title,
                        Area = workItemSummary.Area,
                        Iteration = workItemSummary.Iteration
                    });
                }
            }
            // Summaries without entries add no rows, so an empty list returns empty.
            return result;
        }
    }
}
