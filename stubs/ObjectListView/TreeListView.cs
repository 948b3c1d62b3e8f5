// Stand-in for ObjectListView (BrightIdeasSoftware): TreeListView, whose expanded branches show their children as indented rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BrightIdeasSoftware
{
    public class TreeListView : VirtualObjectListView
    {
        public delegate bool CanExpandGetterDelegate(object model);
        public delegate IEnumerable ChildrenGetterDelegate(object model);

        private IEnumerable roots;
        private readonly HashSet<object> expanded = new HashSet<object>();

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }
        /// <summary>
        /// ObjectListView also raises cancellable Expanding and Collapsing events before a branch
        /// changes. This stub has neither, so no handler can veto an expansion or a collapse, and
        /// only Expanded or Collapsed fire, after BuildList.
        /// </summary>
        public event EventHandler<TreeBranchExpandedEventArgs> Expanded;
        public event EventHandler<TreeBranchExpandedEventArgs> Collapsed;

        public IEnumerable Roots { get => roots; set { roots = value; BuildList(); } }
        public override IEnumerable Objects { get => roots; set => Roots = value; }
        public override void SetObjects(IEnumerable collection) => Roots = collection;

        public IEnumerable ExpandedObjects
        {
            get => expanded.ToList();
            set { expanded.Clear(); if (value != null) foreach (object m in value) expanded.Add(m); BuildList(); }
        }

        protected override bool CanExpand(object model) => model != null && CanExpandGetter != null && CanExpandGetter(model);
        protected override bool IsExpanded(object model) => model != null && expanded.Contains(model);

        protected override IEnumerable<KeyValuePair<object, int>> GetRows() => Walk(roots, 0, new HashSet<object>());

        private IEnumerable<KeyValuePair<object, int>> Walk(IEnumerable models, int depth, HashSet<object> seen)
        {
            if (models == null) yield break;
            foreach (object m in models)
            {
                yield return new KeyValuePair<object, int>(m, depth);
                if (m == null || !IsExpanded(m) || !CanExpand(m) || !seen.Add(m)) continue;
                foreach (var row in Walk(ChildrenGetter?.Invoke(m), depth + 1, seen)) yield return row;
            }
        }

        public void Expand(object model)
        {
            if (!CanExpand(model) || !expanded.Add(model)) return;
            BuildList();
            Expanded?.Invoke(this, new TreeBranchExpandedEventArgs(model, ModelToItem(model)));
        }

        public void Collapse(object model)
        {
            if (model == null || !expanded.Remove(model)) return;
            BuildList();
            Collapsed?.Invoke(this, new TreeBranchExpandedEventArgs(model, ModelToItem(model)));
        }

        public void ToggleExpansion(object model) { if (IsExpanded(model)) Collapse(model); else Expand(model); }

        public void ExpandAll()
        {
            var stack = new Stack<object>(roots?.Cast<object>() ?? Enumerable.Empty<object>());
            var seen = new HashSet<object>();
            while (stack.Count > 0)
            {
                object m = stack.Pop();
                if (!CanExpand(m) || !seen.Add(m)) continue;
                expanded.Add(m);
                foreach (object c in ChildrenGetter?.Invoke(m) ?? new object[0]) stack.Push(c);
            }
            BuildList();
        }

        public void CollapseAll() { expanded.Clear(); BuildList(); }

        /// <summary>Rebuilds the rows from the roots, asking again for children; preserveState keeps expansion (and selection).</summary>
        public void RebuildAll(bool preserveState)
        {
            if (!preserveState) expanded.Clear();
            BuildList();
        }

        protected override bool OnExpanderClick(OLVListItem item, int x)
        {
            int left = item.Bounds.Left + 16 * item.Depth;
            if (!item.CanExpand || x < left || x >= left + 16) return false;
            ToggleExpansion(item.RowObject);
            return true;
        }
    }
}
