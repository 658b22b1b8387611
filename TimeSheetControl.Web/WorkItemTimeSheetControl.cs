/*
 * A Team Foundation work-item web control that shows a time sheet kept as serialized text in one
 * work-item field and lets the user add entries to it. InitializeControl builds the entry table
 * once and then calls InvalidateDatasource, which deserializes the field into the TimeSheet
 * property and appends one read-only row per entry below the fixed header and input rows.
 * AddButton_Click validates the typed hours and date, appends an entry, and writes the whole
 * serialized sheet back to the same field. It then moves the entry's hours from remaining work to
 * completed work and saves the work item. TimeSheet is the state shared by these two paths:
 * InvalidateDatasource replaces it and AddButton_Click adds to it.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WebAccess.WorkItemTracking.Controls;
using System.Web.UI;
using System.Web.UI.WebControls;
using TimeSheetControl.ObjectModel;
using System.Web;


namespace TimeSheetControl.Web
{
    public class WorkItemTimeSheetControl : BaseWorkItemWebControl
    {
        object _workItemDataSource;
        /// <summary>
        /// Row 0 is the header, row 1 is the input row, and every later row shows one loaded entry;
        /// InvalidateDatasource relies on this layout.
        /// </summary>
        private Table _entryTable;
        private Table _displayTable;
        /// <summary>
        /// LogMessage appends its rows here; while it is null, messages are dropped.
        /// </summary>
        private Table _debugTable;
        private TextBox _userTextBox;
        private TextBox _commentsTextBox;
        private TextBox _entryDateTextBox;
        private TextBox _hoursTextBox;
        private Button _addButton;
        private Repeater _datarepeater;

        #region Constructor
                
        /// <summary>
        /// Passing HtmlTextWriterTag.Div makes the outer element of the control a div.
        /// </summary>
        public WorkItemTimeSheetControl() : base(HtmlTextWriterTag.Div)
        {
        }

        #endregion

        #region WorkItemTimeSheet Properties

        public Table DebugTable
        {
            get { return _debugTable; }
            set { _debugTable = value; }
        }

        public Table EntryTable
        {
            get { return _entryTable; }
            set { _entryTable = value; }
        }

        public Table DisplayTable
        {
            get { return _displayTable; }
            set { _displayTable = value; }
        }

        public TextBox UserTextBox
        {
            get { return _userTextBox; }
            set { _userTextBox = value; }
        }
        public TextBox CommentsTextBox
        {
            get { return _commentsTextBox; }
            set { _commentsTextBox = value; }
        }

        public TextBox EntryDateTextBox
        {
            get { return _entryDateTextBox; }
            set { _entryDateTextBox = value; }
        }

        public TextBox HoursTextBox
        {
            get { return _hoursTextBox; }
            set { _hoursTextBox = value; }
        }

        public Button AddButton
        {
            get { return _addButton; }
            set { _addButton = value; }
        }

        public Repeater DataRepeater
        {
            get { return _datarepeater; }
            set { _datarepeater = value; }
        }


#endregion

        /// <summary>
        /// Text view of the bound field: reading gives an empty string when the field is invalid or
        /// has no value, and writing goes through the update events only when the value really
        /// changes.
        /// </summary>
        public string FieldValue {
            get
            {
                if (HasValidField && Field.Value != null)
                    return Field.Value.ToString();
                else
                    return string.Empty;
            }
            set
            {
                if (HasValidField && Field.FieldDefinition.IsEditable)
                {
                    // Skips the write when both the old and the new value are null.
                    if (Field.Value != null || value != null)
                    {
                        // A null old value always counts as a change; otherwise the values are
                        // compared as strings, so a stored 1.5 and an incoming "1.5" are equal and
                        // cause no write.
                        if (Field.Value == null || (Field.Value.ToString() != value))
                        {
                            // The assignment sits between the before and after notifications so
                            // that listeners see it as one update.
                            OnBeforeUpdateDatasource(EventArgs.Empty);
                            Field.Value = value;
                            OnAfterUpdateDatasource(EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from building or loading, including a missing field name, replaces the
        /// whole control with a label showing the message instead of failing the page.
        /// </summary>
        public override void  InitializeControl()
        {
 	         base.InitializeControl();

             try
             {
                 // Must come before InvalidateDatasource, which writes to the text boxes and
                 // EntryTable that are created here.
                 EnsureInnerControls();

                 LogMessage("After Ensure Initialize Controls ");

                 InvalidateDatasource();
             }
             catch (Exception x)
             {
                 Controls.Clear();
                 Controls.Add(new Label() { Text = x.Message });
             }
        }

        /// <summary>
        /// Adds one row whose single cell spans four columns and holds the message as a label.
        /// </summary>
        private void LogMessage(string msg)
        {
            if (this.DebugTable != null)
            {
                var row = new TableRow();
                var cell = new TableCell();
                cell.ColumnSpan = 4;
                cell.Controls.Add(new Label { Text = msg });

                row.Cells.Add(cell);

                this.DebugTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Creates each table only when it is still null, so repeated calls keep existing rows and
        /// do not wire the Add handler a second time.
        /// </summary>
        private void EnsureInnerControls()
        {

            if (this.EntryTable == null)
            {
                this.EntryTable = new Table() { Width = new Unit(100, UnitType.Percentage) };
                this.EntryTable.HorizontalAlign = HorizontalAlign.Left;
                
                // create the data headers

                TableHeaderRow headerRow = new TableHeaderRow();
                TableHeaderCell userHeaderCell = new TableHeaderCell() { HorizontalAlign = HorizontalAlign.Left };
                userHeaderCell.Controls.Add(new Label { Text = "User" });
                headerRow.Cells.Add(userHeaderCell);

                TableHeaderCell dateHeaderCell = new TableHeaderCell() { HorizontalAlign = HorizontalAlign.Left };
                dateHeaderCell.Controls.Add(new Label { Text = "Date" });
                headerRow.Cells.Add(dateHeaderCell);

                TableHeaderCell hoursHeaderCell = new TableHeaderCell() { HorizontalAlign = HorizontalAlign.Left };
                hoursHeaderCell.Controls.Add(new Label { Text = "Hours" });
                headerRow.Cells.Add(hoursHeaderCell);

                TableHeaderCell commentsHeaderCell = new TableHeaderCell() { HorizontalAlign = HorizontalAlign.Left };
                commentsHeaderCell.Controls.Add(new Label { Text = "Comments" });
                headerRow.Cells.Add(commentsHeaderCell);

                // Empty header over the column that holds the Add button in the input row.
                TableHeaderCell deleteHeaderCell = new TableHeaderCell();
                headerRow.Cells.Add(deleteHeaderCell);

               
                // crate the new Data row (user input stuff)

                TableRow dataRow = new TableRow();

                TableCell userDataCell = new TableCell();
                this.UserTextBox = new TextBox();
                // Prefilled with the signed-in identity's name and disabled below; AddButton_Click
                // reads this text back as the entry's author.
                UserTextBox.Text = HttpContext.Current.User.Identity.Name;
                UserTextBox.Enabled = false;
                userDataCell.Controls.Add(UserTextBox);
                dataRow.Cells.Add(userDataCell);

                TableCell dateDataCell = new TableCell();
                EntryDateTextBox = new TextBox();
                // The short date uses the current culture, the same one DateTime.TryParse uses
                // when Add is clicked.
                EntryDateTextBox.Text = DateTime.Now.ToShortDateString();
                dateDataCell.Controls.Add(EntryDateTextBox);
                dataRow.Cells.Add(dateDataCell);

                TableCell hoursDataCell = new TableCell();
                HoursTextBox = new TextBox();
                hoursDataCell.Controls.Add(HoursTextBox);
                dataRow.Cells.Add(hoursDataCell);

                TableCell commentsDataCell = new TableCell();
                CommentsTextBox = new TextBox();
                commentsDataCell.Controls.Add(CommentsTextBox);
                dataRow.Cells.Add(commentsDataCell);

                TableCell addDataCell = new TableCell();
                AddButton = new Button { Text = "Add", Width = new Unit(100, UnitType.Pixel)};
                // Wired only when the table is first built, inside the null check above.
                AddButton.Click += new EventHandler(AddButton_Click);
                addDataCell.Controls.Add(AddButton);
                dataRow.Cells.Add(addDataCell);


                // add the data header row and user data row to the data table
                this.EntryTable.Rows.Add(headerRow);
                // These two rows must stay at indices 0 and 1, because InvalidateDatasource
                // removes every row from index 2 onward.
                this.EntryTable.Rows.Add(dataRow);

            }

            if (this.DisplayTable == null)
            {
                this.DisplayTable = new Table() { Width = new Unit(100, UnitType.Percentage), Height = new Unit(100, UnitType.Percentage) };
            }

            if (this.DebugTable == null)
            {
                this.DebugTable = new Table() { Width = new Unit(100, UnitType.Percentage), Height = new Unit(100, UnitType.Percentage) };
            }


            // Replaces any children added earlier with EntryTable.
            Controls.Clear();

            Controls.Add(this.EntryTable);

            LogMessage("End of Ensure Inner Controls");
        }

        /// <summary>
        /// Null when the datasource is missing or is not a WorkItem, because of the as cast.
        /// </summary>
        private WorkItem CurrentWorkItem
        {
            get
            {
                return WorkItemDatasource as WorkItem;
            }
        }

        /// <summary>
        /// Null until a work item is loaded; set only by InvalidateDatasource.
        /// </summary>
        private TimeSheet TimeSheet { get; set; }

        /// <summary>
        /// Resets the inputs and rebuilds the entry rows from the field each time the datasource
        /// changes. An empty WorkItemFieldName throws, and InitializeControl turns that into an
        /// error label.
        /// </summary>
        public override void InvalidateDatasource()
        {
            LogMessage("InvalidateDataSource");
            base.InvalidateDatasource();

            if (string.IsNullOrEmpty(WorkItemFieldName))
            {
                throw new ArgumentNullException("The fieldname property for the WorkItemTimeSheetControl is not set");
            }

            // Cleared first, so it stays null when there is no current work item.
            this.TimeSheet = null;

            this.EntryDateTextBox.Text = DateTime.Today.ToShortDateString();
            // Hours defaults to "1", which AddButton_Click reads as 60 minutes.
            this.HoursTextBox.Text = "1";
            this.CommentsTextBox.Text = string.Empty;

            // Walks backward so each removal does not shift the indices still to visit; with 5
            // rows it removes 4, 3, then 2 and keeps the header and input rows.
            for (int i = EntryTable.Rows.Count - 1; i >= 0; i--)
            {
                if (i >= 2)
                {
                    EntryTable.Rows.RemoveAt(i);
                }
            }

            LogMessage("InvalidateDataSource 1");

            if (CurrentWorkItem == null)
            {
                LogMessage("CurrentWorkItem is currently null.  ");
            }
            else
            {
                LogMessage("InvalidateDataSource 2");

                // Safe to call only here, where CurrentWorkItem has been checked for null.
                TimeSheet = GetCurrentTimesheet();

                LogMessage("InvalidateDataSource 3 (Count: " + TimeSheet.Count + ")");

                foreach (var entry in TimeSheet)
                {
                    TableRow entryRow = new TableRow();

                    TableCell userCell = new TableCell();
                    // Label text is rendered without encoding, so the user and comments text is
                    // HTML-encoded before display.
                    userCell.Controls.Add(new Label { Text = HttpUtility.HtmlEncode(entry.CreatedBy) });
                    TableCell dateCell = new TableCell();
                    dateCell.Controls.Add(new Label { Text = entry.CreatedDate.ToShortDateString() });
                    TableCell hoursCell = new TableCell();
                    // Shows hours with two decimals, so 1.5 appears as "1.50".
                    hoursCell.Controls.Add(new Label { Text = string.Format("{0:f2}", entry.Hours) });
                    TableCell commentsCell = new TableCell();
                    commentsCell.Controls.Add(new Label { Text = HttpUtility.HtmlEncode(entry.Comments) });
                   
                    TableCell deleteCell = new TableCell();

                    var deleteButton = new Button() { Text = "Delete" };
                    deleteButton.CommandArgument = TimeSheet.IndexOf(entry).ToString();
                    deleteButton.Click += new EventHandler(DeleteButton_Click);

                    entryRow.Cells.Add(userCell);
                    entryRow.Cells.Add(dateCell);
                    entryRow.Cells.Add(hoursCell);
                    entryRow.Cells.Add(commentsCell);
                    entryRow.Cells.Add(deleteCell);

                    EntryTable.Rows.Add(entryRow);
                }

                // Runs only after a work item has been loaded.
                ResetStyles();
            }
        }


        /// <summary>
        /// An empty or null field gives a new, empty sheet; any other text is deserialized. The
        /// caller must ensure that CurrentWorkItem is not null.
        /// </summary>
        private TimeSheet GetCurrentTimesheet()
        {

            TimeSheet timeSheet = null;
            if (CurrentWorkItem.Fields[WorkItemFieldName].Value == null ||
                string.IsNullOrEmpty(CurrentWorkItem.Fields[WorkItemFieldName].Value.ToString()))
            {
                timeSheet = new TimeSheet();
            }
            else
            {
                timeSheet = TimeSheet.Deserialize(CurrentWorkItem.Fields[WorkItemFieldName].Value.ToString());
            }
            return timeSheet;
        }

        private void ResetStyles()
        {
            LogMessage("Reset Styles");

            Width = Unit.Percentage(100);

            // The control and its inputs are disabled when either the control or the editor is
            // read-only.
            Enabled = !this.ControlReadOnly && !this.EditorReadOnly;

           
        }
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            LogMessage("Delete Clicked");
        }

        /// <summary>
        /// Saves a new entry: the whole sheet is serialized back into the field, the completed and
        /// remaining work are adjusted by the entry's hours, and the work item is saved, all in
        /// that order.
        /// </summary>
        void AddButton_Click(object sender, EventArgs e)
        {
            LogMessage("Add Clicked");

            TimeSheetEntry entry = new TimeSheetEntry();
            entry.CreatedBy = UserTextBox.Text;
            // CreatedDate records the moment of the click, while TimeSheetDate below keeps the
            // date the user typed.
            entry.CreatedDate = DateTime.Now;
            // Hours that are not a number, or a date that does not parse, are reported under the
            // table, and nothing is added or saved.
            decimal hours;
            DateTime timeSheetDate;
            if (!Decimal.TryParse(HoursTextBox.Text, out hours) || !DateTime.TryParse(EntryDateTextBox.Text, out timeSheetDate))
            {
                Controls.Add(new Label { Text = "Enter the hours as a number and a valid date." });
                return;
            }
            // The entry stores minutes, not hours. 1.5 hours typed becomes 90 minutes.
            entry.Minutes = hours * 60;
            // DateTime.TryParse uses the current culture, the same one ToShortDateString used to
            // fill the box, so the default text parses back.
            entry.TimeSheetDate = timeSheetDate;
            entry.Comments = CommentsTextBox.Text;
            // Adds to the sheet loaded by InvalidateDatasource and then rewrites the whole field,
            // not only the new entry.
            TimeSheet.Add(entry);
            this.CurrentWorkItem.Fields[WorkItemFieldName].Value = TimeSheetControl.ObjectModel.TimeSheet.Serialize(TimeSheet);

            decimal completedWork = GetCompletedWork();
            // Minutes are converted back to hours: 90 minutes adds 1.5, so a completed value of 4
            // becomes 5.5.
            completedWork += entry.Minutes / 60;
            SetCompletedWork(completedWork);

            decimal remainingWork = GetRemainingWork();
            remainingWork -= entry.Minutes / 60;
            // Remaining work never goes below zero: 2 remaining minus a 3-hour entry gives -1,
            // which is stored as 0.
            if (remainingWork < 0)
                remainingWork = 0;
            SetRemainingWork(remainingWork);

            
            
            // The field values are all set before this flush and the single Save, so the time
            // sheet and both work totals are saved together.
            FlushToDatasource();
            CurrentWorkItem.Save();
            
        }

        /// <summary>
        /// Writes to the standard Remaining Work scheduling field as a decimal.
        /// </summary>
        private void SetRemainingWork(decimal remainingWork)
        {
            this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value = remainingWork;
        }

        /// <summary>
        /// Writes to the standard Completed Work scheduling field as a decimal.
        /// </summary>
        private void SetCompletedWork(decimal completedWork)
        {
            this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value = completedWork;
            
        }

        /// <summary>
        /// Returns 0 when the Completed Work field is absent, null or empty, so the first entry on
        /// a new item starts from zero.
        /// </summary>
        private decimal GetCompletedWork()
        {
            decimal completedWork = 0;

            if (this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.CompletedWork"] != null
                && this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value != null
                &&
                !string.IsNullOrEmpty(
                    this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value.ToString()
                    )
            )
            {
                // The result is ignored because TryParse sets the out value to 0 on failure, so
                // text that is not a number also counts as 0.
                decimal.TryParse(
                    this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value.ToString(),
                    out completedWork);
            }

            return completedWork;
        }

        /// <summary>
        /// Works like GetCompletedWork for the Remaining Work field: a missing, empty or unparsable
        /// value gives 0.
        /// </summary>
        private decimal GetRemainingWork()
        {
            decimal remainingWork = 0;

            if (this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.RemainingWork"] != null
                && this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value != null
                &&
                !string.IsNullOrEmpty(
                    this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value.ToString()
                    )
            )
            {
                decimal.TryParse(this.CurrentWorkItem.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value.ToString(),
                                 out remainingWork);
            }

            return remainingWork;
        }
    }
}
