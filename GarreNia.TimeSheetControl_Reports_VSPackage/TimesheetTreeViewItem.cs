using System.Collections.Generic;
using System.Windows.Controls;
using TimeSheetControl.ObjectModel;

namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    /// <summary>
    /// Tree node of one group (a week, a day, a project, ...) carrying that group's entries.
    /// </summary>
    public class TimesheetTreeViewItem : TreeViewItem
    {
        public List<TimesheetSummaryItem> TimeSheetSummaryItems { get; set; }
    }
}
