// Stand-in for Microsoft.TeamFoundation.WorkItemTracking.Client, the Team Foundation Server work
// item client, with the server's part played by an in-memory WorkItemStore. It holds only the
// members that this project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class Project
    {
        public string Name { get; set; }
    }

    public class FieldDefinition
    {
        public bool IsEditable { get; set; } = true;
    }

    public class Field
    {
        public object Value { get; set; }
        public FieldDefinition FieldDefinition { get; } = new FieldDefinition();
    }

    /// <summary>
    /// A work item's fields by reference name; a name the work item does not have gives null.
    /// </summary>
    public class FieldCollection
    {
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>(StringComparer.OrdinalIgnoreCase);

        internal FieldCollection(IEnumerable<string> referenceNames)
        {
            foreach (var name in referenceNames)
                _fields[name] = new Field();
        }

        public Field this[string referenceName]
        {
            get
            {
                Field field;
                return referenceName != null && _fields.TryGetValue(referenceName, out field) ? field : null;
            }
        }
    }

    public class WorkItem
    {
        private readonly WorkItemStore _store;

        /// <summary>
        /// A new work item of the store with the given fields; it gets its id when first saved.
        /// </summary>
        public WorkItem(WorkItemStore store, params string[] fieldReferenceNames)
        {
            _store = store;
            Fields = new FieldCollection(fieldReferenceNames);
        }

        public int Id { get; internal set; }
        public string Title { get; set; }
        public string AreaPath { get; set; }
        public string IterationPath { get; set; }
        public Project Project { get; set; }
        public FieldCollection Fields { get; }

        public void Save()
        {
            _store.Keep(this);
        }
    }

    public class WorkItemCollection : ReadOnlyCollection<WorkItem>
    {
        internal WorkItemCollection(IList<WorkItem> workItems) : base(workItems)
        {
        }
    }

    public class WorkItemStore
    {
        private static readonly Regex ContainsClause = new Regex(@"\[([^\]]+)\]\s+contains\s+'([^']*)'", RegexOptions.IgnoreCase);
        private readonly List<WorkItem> _workItems = new List<WorkItem>();

        internal void Keep(WorkItem workItem)
        {
            if (!_workItems.Contains(workItem))
            {
                _workItems.Add(workItem);
                workItem.Id = _workItems.Count;
            }
        }

        /// <summary>
        /// The saved work items whose field named in the statement's "[field] contains 'text'"
        /// clause holds that text.
        /// </summary>
        public WorkItemCollection Query(string wiql)
        {
            var clause = ContainsClause.Match(wiql);
            if (!clause.Success)
                throw new NotSupportedException("Only a [field] contains 'text' clause is understood: " + wiql);
            var fieldName = clause.Groups[1].Value;
            var text = clause.Groups[2].Value;
            return new WorkItemCollection(_workItems
                .Where(workItem => workItem.Fields[fieldName]?.Value?.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList());
        }
    }
}
