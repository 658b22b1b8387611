// Stand-in for Team Explorer's objects in Visual Studio (Microsoft.VisualStudio.TeamFoundation and
// its WorkItemTracking part), which Visual Studio hands out through DTE.GetObject. Visual Studio
// itself is not rebuilt: ActiveProjectContext is whatever it is set to, and the document service
// opens no work item window. It holds only the members that this project calls.
using Microsoft.TeamFoundation.Client;

namespace Microsoft.VisualStudio.TeamFoundation
{
    public class ProjectContextExt
    {
        public string DomainUri { get; set; }
    }

    public class TeamFoundationServerExt
    {
        public ProjectContextExt ActiveProjectContext { get; set; }
    }
}

namespace Microsoft.VisualStudio.TeamFoundation.WorkItemTracking
{
    public interface IWorkItemDocument
    {
        void Load();
        void Reload();
    }

    public class DocumentService
    {
        public IWorkItemDocument GetWorkItem(TeamFoundationServer server, int workItemId, object lockToken)
        {
            return new WorkItemDocument();
        }

        public void ShowWorkItem(IWorkItemDocument document)
        {
        }

        private class WorkItemDocument : IWorkItemDocument
        {
            public void Load()
            {
            }

            public void Reload()
            {
            }
        }
    }
}
