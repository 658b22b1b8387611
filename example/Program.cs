using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TimeSheetControl.Web;

namespace TimeSheetControl.Web.Example
{
    /// <summary>
    /// Does Web Access's part for WorkItemTimeSheetControl: shows one work item in the control,
    /// adds an entry for each hours-and-comment pair on the command line, then prints the control's
    /// HTML, the stored time sheet and the work totals.
    /// </summary>
    static class Program
    {
        const string TimesheetField = "Custom.Timesheets.TimesheetRawData";
        const string CompletedWorkField = "Microsoft.VSTS.Scheduling.CompletedWork";
        const string RemainingWorkField = "Microsoft.VSTS.Scheduling.RemainingWork";

        static int Main(string[] args)
        {
            if (args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: TimeSheetControl.Web.Example.exe [hours comment]...");
                return 1;
            }

            var store = new WorkItemStore();
            var workItem = new WorkItem(store, TimesheetField, CompletedWorkField, RemainingWorkField)
            {
                Title = "Example task",
                Project = new Project { Name = "Example" }
            };
            workItem.Fields[CompletedWorkField].Value = 0m;
            workItem.Fields[RemainingWorkField].Value = 8m;
            workItem.Save();

            var control = new WorkItemTimeSheetControl { WorkItemFieldName = TimesheetField, WorkItemDatasource = workItem };

            // The signed-in user is current only while the control reads it: under Mono a current
            // HttpContext outside a web application breaks the XmlSerializer later on.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null))
            {
                User = new GenericPrincipal(new GenericIdentity(Environment.UserName), new string[0])
            };
            control.InitializeControl();
            HttpContext.Current = null;

            for (int i = 0; i < args.Length; i += 2)
            {
                control.HoursTextBox.Text = args[i];
                control.CommentsTextBox.Text = args[i + 1];
                ((IPostBackEventHandler)control.AddButton).RaisePostBackEvent("");
            }

            control.InvalidateDatasource();
            control.RenderControl(new HtmlTextWriter(Console.Out));
            Console.WriteLine();
            Console.WriteLine(workItem.Fields[TimesheetField].Value);
            Console.WriteLine("Completed work: {0}", workItem.Fields[CompletedWorkField].Value);
            Console.WriteLine("Remaining work: {0}", workItem.Fields[RemainingWorkField].Value);
            return 0;
        }
    }
}
