/*
 * Drives `WorkItemTimeSheetControl` against the in-memory work item store the way Web Access
 * would. `Show` initializes the control under a temporary signed-in user, and `Add` fills the
 * inputs and raises the Add button's postback. The tests then read the entry table, the work
 * item's fields and the store. They cover display and input reset, adding entries with completed
 * and remaining work updated and the item saved, and errors for an empty field name or unparsable
 * hours. They also check when `FieldValue` reads, writes and raises its event.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TimeSheetControl.ObjectModel;
using TimeSheetControl.Web;
using Xunit;

namespace TimeSheetControl.Tests
{
    public class WorkItemTimeSheetControlTests
    {
        const string TimesheetField = "Custom.Timesheets.TimesheetRawData";
        const string CompletedWorkField = "Microsoft.VSTS.Scheduling.CompletedWork";
        const string RemainingWorkField = "Microsoft.VSTS.Scheduling.RemainingWork";

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own store: ids start at 1 and
        /// queries see only that test's items.
        /// </summary>
        readonly WorkItemStore _store = new WorkItemStore();

        WorkItem CreateWorkItem(object completedWork, object remainingWork, params TimeSheetEntry[] entries)
        {
            var workItem = new WorkItem(_store, TimesheetField, CompletedWorkField, RemainingWorkField);
            // With no entries the timesheet field stays null rather than holding an empty sheet.
            if (entries.Length > 0)
            {
                var sheet = new TimeSheet();
                sheet.AddRange(entries);
                workItem.Fields[TimesheetField].Value = TimeSheet.Serialize(sheet);
            }
            workItem.Fields[CompletedWorkField].Value = completedWork;
            workItem.Fields[RemainingWorkField].Value = remainingWork;
            // The work item is not saved here, so its `Id` stays 0 until something saves it.
            return workItem;
        }

        /// <summary>
        /// Initializes the control as Web Access does, with a signed-in user.
        /// </summary>
        static WorkItemTimeSheetControl Show(WorkItem workItem, string fieldName = TimesheetField)
        {
            var control = new WorkItemTimeSheetControl { WorkItemFieldName = fieldName, WorkItemDatasource = workItem };
            // The user is current only while `InitializeControl` runs, which is when the control
            // takes the signed-in name into `UserTextBox`. The finally block clears the context
            // even if initialization throws.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null))
            {
                User = new GenericPrincipal(new GenericIdentity("DOMAIN\\ann"), new string[0])
            };
            try
            {
                control.InitializeControl();
            }
            finally
            {
                HttpContext.Current = null;
            }
            return control;
        }

        /// <summary>
        /// Calling `RaisePostBackEvent` directly stands in for a browser posting back the Add
        /// button.
        /// </summary>
        static void Add(WorkItemTimeSheetControl control, string hours, string comments)
        {
            control.HoursTextBox.Text = hours;
            control.CommentsTextBox.Text = comments;
            ((IPostBackEventHandler)control.AddButton).RaisePostBackEvent("");
        }

        static string CellText(TableRow row, int cell)
        {
            // Assumes each cell's first control is a `Label`.
            return ((Label)row.Cells[cell].Controls[0]).Text;
        }

        [Fact]
        public void ShowsARowPerEntryAndResetsTheInputs()
        {
            var workItem = CreateWorkItem(null, null,
                new TimeSheetEntry { CreatedBy = "DOMAIN\\bob", Minutes = 90, Comments = "<b>review</b>" },
                new TimeSheetEntry { CreatedBy = "DOMAIN\\ann", Minutes = 30, Comments = "fix" });

            var control = Show(workItem);

            // Two entries give four rows, so two rows come before the entries and row 2 is the
            // first entry.
            Assert.Equal(4, control.EntryTable.Rows.Count);
            Assert.Equal("DOMAIN\\ann", control.UserTextBox.Text);
            // 90 minutes show as hours with two decimals, and comments are HTML-encoded.
            Assert.Equal("1.50", CellText(control.EntryTable.Rows[2], 2));
            Assert.Equal("&lt;b&gt;review&lt;/b&gt;", CellText(control.EntryTable.Rows[2], 3));
            Assert.Equal("0.50", CellText(control.EntryTable.Rows[3], 2));
            Assert.True(control.Enabled);

            control.HoursTextBox.Text = "5";
            control.CommentsTextBox.Text = "typed";
            control.EntryDateTextBox.Text = "1/1/2001";
            control.ControlReadOnly = true;
            // The rebuild keeps the four rows but resets the inputs: date to today, hours to 1,
            // comments to empty. Either read-only flag disables the control.
            control.InvalidateDatasource();

            Assert.Equal(4, control.EntryTable.Rows.Count);
            Assert.Equal(DateTime.Today.ToShortDateString(), control.EntryDateTextBox.Text);
            Assert.Equal("1", control.HoursTextBox.Text);
            Assert.Equal(string.Empty, control.CommentsTextBox.Text);
            Assert.False(control.Enabled);

            control.ControlReadOnly = false;
            control.EditorReadOnly = true;
            control.InvalidateDatasource();
            Assert.False(control.Enabled);
        }

        [Fact]
        public void AddStoresTheEntryUpdatesTheWorkAndSaves()
        {
            // Completed work starts as a decimal and remaining work as the string "1", so the
            // control must accept both kinds of value.
            var workItem = CreateWorkItem(2m, "1");
            var control = Show(workItem);

            Add(control, "0.5", "first");
            // 2 + 0.5 gives 2.5 completed, and 1 - 0.5 gives 0.5 remaining.
            Assert.Equal(2.5m, workItem.Fields[CompletedWorkField].Value);
            Assert.Equal(0.5m, workItem.Fields[RemainingWorkField].Value);

            Add(control, "1.5", "second");
            var sheet = TimeSheet.Deserialize((string)workItem.Fields[TimesheetField].Value);
            Assert.Equal(new[] { 30m, 90m }, sheet.Select(entry => entry.Minutes));
            Assert.Equal("DOMAIN\\ann", sheet[1].CreatedBy);
            Assert.Equal(DateTime.Today, sheet[1].TimeSheetDate);
            Assert.Equal("second", sheet[1].Comments);
            // 2.5 + 1.5 gives 4 completed; 0.5 - 1.5 would be -1, but remaining work is expected
            // to stop at 0.
            Assert.Equal(4m, workItem.Fields[CompletedWorkField].Value);
            Assert.Equal(0m, workItem.Fields[RemainingWorkField].Value);
            // Finding the item by text in its timesheet field shows the control saved it to the
            // store.
            Assert.Same(workItem, _store.Query("SELECT [System.Id] FROM WorkItems WHERE [" + TimesheetField + "] contains 'xml'").Single());
        }

        [Fact]
        public void ErrorPaths()
        {
            // An empty field name leaves the control holding only an error label.
            var control = Show(CreateWorkItem(null, null), fieldName: "");
            var label = Assert.IsType<Label>(Assert.Single(control.Controls.Cast<Control>()));
            Assert.Contains("fieldname property", label.Text);

            var workItem = CreateWorkItem(null, null);
            control = Show(workItem);
            // Unparsable hours show an error and change nothing: no sheet, no completed work, and
            // `Id` 0 means no save happened.
            Add(control, "two", "bad");
            Assert.Contains("hours as a number", control.Controls.OfType<Label>().Single().Text);
            Assert.Null(workItem.Fields[TimesheetField].Value);
            Assert.Null(workItem.Fields[CompletedWorkField].Value);
            Assert.Equal(0, workItem.Id);
        }

        [Fact]
        public void FieldValueReadsAndWritesTheField()
        {
            var workItem = CreateWorkItem(null, null);
            // A field name the work item lacks reads as an empty string.
            var control = new WorkItemTimeSheetControl { WorkItemFieldName = "Custom.Missing", WorkItemDatasource = workItem };
            Assert.Equal(string.Empty, control.FieldValue);

            int updates = 0;
            control.AfterUpdateDatasource += (sender, e) => updates++;
            control.WorkItemFieldName = TimesheetField;
            Assert.Equal(string.Empty, control.FieldValue);
            // Writing the same value twice raises `AfterUpdateDatasource` only once, so an
            // unchanged value is not written again.
            control.FieldValue = "<a/>";
            control.FieldValue = "<a/>";
            Assert.Equal("<a/>", control.FieldValue);
            Assert.Equal(1, updates);

            // Once the field is not editable, writes are ignored and raise no event.
            workItem.Fields[TimesheetField].FieldDefinition.IsEditable = false;
            control.FieldValue = "<b/>";
            Assert.Equal("<a/>", control.FieldValue);
            Assert.Equal(1, updates);
        }
    }
}
