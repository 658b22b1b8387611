// Stand-in for Web Access's Microsoft.TeamFoundation.WebAccess.WorkItemTracking.Controls: the base
// class of a work item control. Web Access, the host, sets the data source and field name and
// calls InitializeControl, InvalidateDatasource and FlushToDatasource.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.WebAccess.WorkItemTracking.Controls
{
    public class BaseWorkItemWebControl : WebControl
    {
        public BaseWorkItemWebControl(HtmlTextWriterTag tag) : base(tag)
        {
        }

        public object WorkItemDatasource { get; set; }
        public string WorkItemFieldName { get; set; }
        public bool ControlReadOnly { get; set; }
        public bool EditorReadOnly { get; set; }

        /// <summary>
        /// The data source work item's field named WorkItemFieldName, or null.
        /// </summary>
        public Field Field
        {
            get
            {
                var workItem = WorkItemDatasource as WorkItem;
                return workItem == null ? null : workItem.Fields[WorkItemFieldName];
            }
        }

        public bool HasValidField
        {
            get { return Field != null; }
        }

        public event EventHandler BeforeUpdateDatasource;
        public event EventHandler AfterUpdateDatasource;

        public virtual void InitializeControl()
        {
        }

        public virtual void InvalidateDatasource()
        {
        }

        public virtual void FlushToDatasource()
        {
        }

        protected virtual void OnBeforeUpdateDatasource(EventArgs e)
        {
            BeforeUpdateDatasource?.Invoke(this, e);
        }

        protected virtual void OnAfterUpdateDatasource(EventArgs e)
        {
            AfterUpdateDatasource?.Invoke(this, e);
        }
    }
}
