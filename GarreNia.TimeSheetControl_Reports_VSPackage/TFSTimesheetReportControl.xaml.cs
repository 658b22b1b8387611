/*
 * Loads timesheet data from Team Foundation Server work items and shows it in a tree with three
 * grouping nodes. The first Loaded event and every button click trigger the same rebuild. The
 * connection comes from Team Explorer's active project context, reached through the DTE automation
 * object. Each matching work item's raw timesheet field is deserialized into a summary, then
 * flattened into entries that the week, project and resource nodes all share. Failures at any
 * stage are reported in a message box instead of being thrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EnvDTE;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TeamFoundation;
using Microsoft.VisualStudio.TeamFoundation.WorkItemTracking;
using TimeSheetControl.ObjectModel;

namespace GarreNia.TimeSheetControl_Reports_VSPackage
{
    /// <summary>
    /// Interaction logic for TFSTimesheetReportControl.xaml
    /// </summary>
    public partial class TFSTimesheetReportControl : UserControl
    {
        /// <summary>
        /// Static, so one cached DocumentService is shared by every instance of this control;
        /// GetDocumentService fills it lazily.
        /// </summary>
        private static DocumentService _documentService;
        
        /// <summary>
        /// The Loaded event can fire again when the tool window is re-shown, so this flag limits
        /// the automatic refresh to the first time.
        /// </summary>
        private bool firstLoad = true;

        public TFSTimesheetReportControl()
        {
            this.InitializeComponent();
        }

        private void MyToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (firstLoad)
            {
                RefreshTreeView();
                firstLoad = false;
            }
        }

        /// <summary>
        /// Returns null when there is no Team Explorer extension, no active project context, or an
        /// empty DomainUri. It also returns null, after showing a message, if any step throws. The
        /// UICredentialsProvider lets the server prompt for credentials when needed.
        /// </summary>
        internal static TeamFoundationServer GetCurrentTFSConnection()
        {
            try
            {
                var dte = Package.GetGlobalService(typeof(DTE)) as DTE;
                var tfsService =
                    dte.GetObject("Microsoft.VisualStudio.TeamFoundation.TeamFoundationServerExt") as
                    TeamFoundationServerExt;

                if (tfsService == null || tfsService.ActiveProjectContext == null ||
                    string.IsNullOrEmpty(
                        tfsService.ActiveProjectContext.DomainUri))
                {
                    return null;
                }

                return TeamFoundationServerFactory.GetServer(
                    tfsService.ActiveProjectContext.DomainUri,
                    new UICredentialsProvider());
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("An exception occurred while obtaining current TFS connection details. {0}",
                                              ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Not wrapped in a try block, so errors reach the caller. If the lookup yields something
        /// that is not a DocumentService, the field stays null and the lookup is retried on the
        /// next call.
        /// </summary>
        internal static DocumentService GetDocumentService()
        {
            if (_documentService == null)
            {
                var dte = Package.GetGlobalService(typeof(DTE)) as DTE;
                _documentService =
                    dte.GetObject("Microsoft.VisualStudio.TeamFoundation.WorkItemTracking.DocumentService") as
                    DocumentService;
            }
            return _documentService;
        }

        private void RefreshTreeView()
        {
            // Cleared first, so a refresh that fails partway leaves an empty tree rather than
            // stale data.
            treeView1.Items.Clear();

            // Only work items whose raw timesheet field contains the text 'xml' are returned,
            // which limits deserialization to items that hold timesheet data.
            var sqlStatement =
                "SELECT [System.Id], [System.Title], [System.State] FROM WorkItems WHERE [Custom.Timesheets.TimesheetRawData] contains 'xml'";
            var timeSheetSummaryList = new TimeSheetSummaryList();
            TfsTeamProjectCollection currentConnectionCollection = null;

            try
            {
                var teamFoundationServer = GetCurrentTFSConnection();
                // When disconnected, the collection label and tree are hidden, but the method
                // still goes on to add grouping nodes built from an empty list.
                sbConnection.Content = teamFoundationServer == null ? "Disconnected (Connect via Team Explorer)": "Connected";
                sbCollection.Visibility = teamFoundationServer == null? Visibility.Hidden : Visibility.Visible;
                treeView1.Visibility = teamFoundationServer == null ? Visibility.Hidden : Visibility.Visible;

                if(teamFoundationServer != null)
                {
                    try
                    {
                        currentConnectionCollection = teamFoundationServer.TfsTeamProjectCollection;
                        // Authentication is skipped when the collection has already authenticated,
                        // so repeated refreshes do not re-prompt.
                        if (!currentConnectionCollection.HasAuthenticated)
                        {
                            currentConnectionCollection.Authenticate();
                        }

                        sbCollection.Content = currentConnectionCollection.Name;

                        var workItemStore =
                            (WorkItemStore) currentConnectionCollection.GetService(typeof (WorkItemStore));
                        var collection = workItemStore.Query(sqlStatement);

                        foreach (WorkItem workItem in collection)
                        {
                            // The field value is converted to a string and passed to
                            // TimeSheet.Deserialize. If deserialization throws, the inner catch
                            // aborts the whole query.
                            var rawTimeSheetData = workItem.Fields["Custom.Timesheets.TimesheetRawData"].Value.ToString();
                            timeSheetSummaryList.Add(new TimesheetSummary()
                                                         {
                                                             WorkItemID = workItem.Id,
                                                             ProjectName = workItem.Project.Name,
                                                             Title = workItem.Title,
                                                             Area = workItem.AreaPath,
                                                             Iteration = workItem.IterationPath,
                                                             WorkItemTimeSheet =
                                                                 TimeSheet.Deserialize(rawTimeSheetData)
                                                         });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The user's domain is added to the message for context; it is empty when
                        // the failure happened before the collection was obtained.
                        var userDomain = currentConnectionCollection != null
                                             ? currentConnectionCollection.AuthorizedIdentity.GetAttribute("DOMAIN", "")
                                             : string.Empty;
                        MessageBox.Show(string.Format(
                            "An exception occurred while querying work items. (UserDomain: {1}). {0}", ex.Message, userDomain));
                        // Returning here skips the tree-building step, so the tree stays cleared
                        // after a query error.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                var userDomain = currentConnectionCollection != null
                                     ? currentConnectionCollection.AuthorizedIdentity.GetAttribute("DOMAIN", "")
                                     : string.Empty;
                MessageBox.Show(string.Format(
                    "An exception occurred while attempting to load tfs work items. (UserDomain: {1}). {0}", ex.Message, userDomain));
                return;
            }

            try
            {
                // The entries are flattened once, and the same list is assigned to all three
                // grouping nodes, which differ only in their GroupBy mode.
                var timeSheetList = timeSheetSummaryList.GetFlatTimesheetEntries();

                treeView1.Items.Add(new GroupingTreeViewItem(GroupingTreeViewItem.GroupBy.Week)
                                        {
                                            TimeSheetSummaryItems = timeSheetList
                                        });

                treeView1.Items.Add(new GroupingTreeViewItem(GroupingTreeViewItem.GroupBy.Project)
                                        {
                                            TimeSheetSummaryItems = timeSheetList
                                        });

                treeView1.Items.Add(new GroupingTreeViewItem(GroupingTreeViewItem.GroupBy.Resource)
                                        {
                                            TimeSheetSummaryItems = timeSheetList
                                        });
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("An exception occurred while building display of timesheet data. {0}",
                                              ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from a fresh query, unlike the Loaded handler, which refreshes
        /// only once.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RefreshTreeView();
        }
    }
}
