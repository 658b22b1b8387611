/*
 * Builds a WPF tree that fills itself on demand and regroups timesheet summary items by week, day,
 * project, resource, work item or iteration. A GroupingTreeViewItem starts with a placeholder
 * child. On its first expansion the static Expanded handler picks a builder from GroupByType, and
 * the builder replaces the children with one TimesheetTreeViewItem per group, labelled with the
 * group's summed hours. CreateGroupingNodes then gives each group node new GroupingTreeViewItems
 * for the groupings not already on its path to the root, so the user can drill down by one
 * criterion after another. Work item nodes open the item in TFS when double-clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using TimeSheetControl.ObjectModel;
using Microsoft.VisualStudio.TeamFoundation.WorkItemTracking;
using Microsoft.TeamFoundation.Client;
using System.Windows.Input;

namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    public class GroupingTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// Each value picks the builder run on expansion and supplies the header text through
        /// Enum.GetName.
        /// </summary>
        public enum GroupBy
        {
            Week,
            Day,
            Resource,
            Project,
            WorkItem,
            Iteration
        }
        public string CurrentTFSUser { get; set; }
        /// <summary>
        /// These are the items this node groups when it expands; CreateGroupingNodes passes the
        /// enclosing group's list down.
        /// </summary>
        public List<TimesheetSummaryItem> TimeSheetSummaryItems { get; set; }

        /// <summary>
        /// Expanded is a bubbling routed event, so expanding a nested node also raises it on every
        /// GroupingTreeViewItem above it; sender is the node that owns the handler.
        /// </summary>
        private static void GroupingTreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            GroupingTreeViewItem node = sender as GroupingTreeViewItem;
            if (node != null)
            {
                // Without this check, each bubbled or repeated expansion would clear and rebuild
                // the children, collapsing whatever the user had opened below.
                if (node.IsAlreadyPopulated)
                    return;
                switch (node.GroupByType)
                {
                    case GroupBy.Week:
                        BuildTreeNodesByWeek(node, node.TimeSheetSummaryItems);
                        break;
                    case GroupBy.Resource:
                        BuildTreeNodesByResource(node, node.TimeSheetSummaryItems);
                        break;
                    case GroupBy.Day:
                        BuildTreeNodesByDay(node, node.TimeSheetSummaryItems);
                        break;
                    case GroupBy.Project:
                        BuildTreeNodesByProject(node, node.TimeSheetSummaryItems);
                        break;
                    case GroupBy.WorkItem:
                        BuildTreeNodesByWorkItem(node, node.TimeSheetSummaryItems);
                        break;
                    case GroupBy.Iteration:
                        BuildTreeNodesByIteration(node, node.TimeSheetSummaryItems);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // The flag is set only after the builder returns, so a builder that throws is
                // tried again on the next expansion.
                node.IsAlreadyPopulated = true;
            }
        }

        public GroupingTreeViewItem(GroupBy groupByType)
        {
            GroupByType = groupByType;
            // For example, GroupBy.WorkItem gives the header "By WorkItem".
            this.Header = String.Format("By {0}", Enum.GetName(typeof(GroupBy), groupByType));
            Expanded += new RoutedEventHandler(GroupingTreeViewItem_Expanded);
            // The placeholder makes the expander arrow show before any real children exist; each
            // builder removes it with Items.Clear.
            this.Items.Add(new TreeViewItem() { Header = "Loading ..." });
        }

        public GroupBy GroupByType { get; set; }

        private void BuildMyWorkThisWeek(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
        }

        static private void BuildTreeNodesByWeek(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // Sorting before grouping keeps the weeks in date order, because GroupBy yields groups
            // in the order each key first appears. Weeks are keyed by year and WeekOfYear, so the
            // same week number from different years falls into separate groups.
            var itemResourcesByWeek = summaryItems.OrderBy(item => item.Entry.TimeSheetDate).GroupBy(item => new { item.Entry.TimeSheetDate.Year, item.Entry.WeekOfYear }).Select(g => new { g.Key.Year, g.Key.WeekOfYear, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var item in itemResourcesByWeek)
            {
                // Index {2} puts the year last; week 12 with 7.5 hours reads "Week 12 of <year>
                // (7.50 hours)".
                TimesheetTreeViewItem node = new TimesheetTreeViewItem() 
                { 
                    Header = string.Format("Week {0} of {2} ({1:f2} hours)", item.WeekOfYear, item.Hours, item.Year),
                    TimeSheetSummaryItems = item.Items.ToList()
                };
                parent.Items.Add(node);
                // This call must come after Items.Add, because CreateGroupingNodes walks Parent
                // upward from the new node, and Parent is not set until the node is in the tree.
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        static private void BuildTreeNodesByDay(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // The anonymous key compares by value, so all entries on the same date join one group,
            // and the sort keeps the days in order. "{0:dddd} {0:d}" shows the weekday name, then
            // the short date in the current culture.
            var itemResourcesByDay = summaryItems.OrderBy(item => item.Entry.DateWithoutTime).GroupBy(item => new { item.Entry.DateWithoutTime }).Select(g => new { g.Key.DateWithoutTime, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var item in itemResourcesByDay)
            {
                TimesheetTreeViewItem node = new TimesheetTreeViewItem() 
                { 
                    Header = string.Format("{0:dddd} {0:d} ({1:f2} hours)", item.DateWithoutTime, item.Hours),
                    TimeSheetSummaryItems = item.Items.ToList()
                };
                parent.Items.Add(node);
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        static private void BuildTreeNodesByProject(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // The input is not sorted, so project nodes appear in the order each project first
            // occurs.
            var itemResourcesByProject = summaryItems.GroupBy(item => new { item.ProjectName }).Select(g => new { g.Key.ProjectName, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var item in itemResourcesByProject)
            {
                TimesheetTreeViewItem node = new TimesheetTreeViewItem() 
                { 
                    Header = string.Format("{0} ({1:f2} hours)", item.ProjectName, item.Hours),
                    TimeSheetSummaryItems = item.Items.ToList()
                };
                parent.Items.Add(node);
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        static private void BuildTreeNodesByWorkItem(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // The key also holds Iteration and Title, so one WIID with different iteration or
            // title values yields separate nodes.
            var itemResourcesByWorkItem = summaryItems.GroupBy(item => new { item.WIID, item.Iteration, item.Title }).Select(g => new { g.Key.WIID, g.Key.Iteration, g.Key.Title, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var item in itemResourcesByWorkItem)
            {
                TimesheetTreeViewItem node = new TimesheetTreeViewItem() 
                { 
                    Header = string.Format("{0} ({1:f2} hours). {2}", item.WIID, item.Hours, item.Title),
                    ToolTip = string.Format("{0}{1}{2}", item.Iteration, Environment.NewLine, item.Title),
                    TimeSheetSummaryItems = item.Items.ToList(),
                    Tag = item.WIID
                };
                node.MouseDoubleClick += new MouseButtonEventHandler(tvi_MouseDoubleClick);
                parent.Items.Add(node);
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        static private void BuildTreeNodesByIteration(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // Iteration is reached only below a Project grouping, so these groups split one
            // project's items.
            var itemResourcesByIteration = summaryItems.GroupBy(item => new { item.Iteration }).Select(g => new { g.Key.Iteration, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var item in itemResourcesByIteration)
            {
                TimesheetTreeViewItem node = new TimesheetTreeViewItem()
                {
                    Header = string.Format("{0} ({1:f2} hours).", item.Iteration, item.Hours),
                    ToolTip = string.Format("{0}", item.Iteration),
                    TimeSheetSummaryItems = item.Items.ToList()
                };
                parent.Items.Add(node);
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        /// <summary>
        /// Turns the Tag text into an id, gets the work item document through the current TFS
        /// connection, loads and reloads it, then shows it. Any exception is caught and dropped, so
        /// a bad Tag or a failed connection has no visible effect.
        /// </summary>
        static private void tvi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TreeViewItem tvi = sender as TreeViewItem;
                if (tvi == null)
                    return;
                int workItemId = int.Parse(tvi.Tag.ToString());
                TeamFoundationServer tfs = TFSTimesheetReportControl.GetCurrentTFSConnection();
                DocumentService documentService = TFSTimesheetReportControl.GetDocumentService();
                IWorkItemDocument workItemDocument = documentService.GetWorkItem(tfs, workItemId, sender);
                workItemDocument.Load();
                workItemDocument.Reload();
                documentService.ShowWorkItem(workItemDocument);
            }
            catch (Exception)
            {
            }
        }

        private static void BuildTreeNodesByResource(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            parent.Items.Clear();
            // Items are grouped by the entry's CreatedBy value, in the order each one first
            // occurs.
            var itemResourcesByResource = summaryItems
                    .GroupBy(item => new { item.Entry.CreatedBy })
                    .Select(g => new { g.Key.CreatedBy, Hours = g.Sum(b => b.Entry.Hours), Items = g });
            foreach (var resource in itemResourcesByResource)
            {
                TimesheetTreeViewItem node = new TimesheetTreeViewItem() 
                {
                    Header = string.Format("{0} ({1:f2} hours)", resource.CreatedBy, resource.Hours),
                    TimeSheetSummaryItems = resource.Items.ToList()
                };
                parent.Items.Add(node);
                CreateGroupingNodes(node, node.TimeSheetSummaryItems);
            }
        }

        /// <summary>
        /// Collects the GroupByType of every GroupingTreeViewItem from parent up to the root, then
        /// adds a choice for each grouping not yet used. Under By Project &gt; some project, the
        /// path holds only Project, so the choices are Week, Resource, WorkItem and Iteration.
        /// </summary>
        private static void CreateGroupingNodes(TreeViewItem parent, List<TimesheetSummaryItem> summaryItems)
        {
            TreeViewItem tempParent = parent;
            List<GroupBy> groups = new List<GroupBy>();
            while (tempParent != null)
            {
                var node = tempParent as GroupingTreeViewItem;
                if(node != null)
                    groups.Add(node.GroupByType);
                // The walk stops at the first logical parent that is not a TreeViewItem, such as
                // the TreeView itself.
                tempParent = tempParent.Parent as TreeViewItem;
            }
            if (!groups.Contains(GroupBy.Week))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.Week) { TimeSheetSummaryItems = summaryItems });
            // Day is offered only below a Week grouping, and Iteration only below a Project
            // grouping. For example, under By Week > Week 12 of 2026 the choices are Day, Project,
            // Resource and WorkItem.
            if (!groups.Contains(GroupBy.Day) && groups.Contains(GroupBy.Week))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.Day) { TimeSheetSummaryItems = summaryItems });
            if (!groups.Contains(GroupBy.Project))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.Project) { TimeSheetSummaryItems = summaryItems });
            if (!groups.Contains(GroupBy.Resource))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.Resource) { TimeSheetSummaryItems = summaryItems });
            if (!groups.Contains(GroupBy.WorkItem))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.WorkItem) { TimeSheetSummaryItems = summaryItems });
            if (!groups.Contains(GroupBy.Iteration) && groups.Contains(GroupBy.Project))
                parent.Items.Add(new GroupingTreeViewItem(GroupBy.Iteration) { TimeSheetSummaryItems = summaryItems });
        }

        /// <summary>
        /// Set by the Expanded handler after the first successful build.
        /// </summary>
        public bool IsAlreadyPopulated { get; set; }

    }
}
