// Stand-in for PELNOVAN.Tools.Collections.ChangeTrackingList (another PELNOVAN library, not available here):
// a list that records each item added to it and removed from it.
using System.Collections.ObjectModel;

namespace PELNOVAN.Tools.Collections.ChangeTrackingList
{
    public enum ChangeAction
    {
        Added,
        Removed
    }

    public class Change<T>
    {
        public Change(ChangeAction action, T item)
        {
            Action = action;
            Item = item;
        }

        public ChangeAction Action { get; }

        public T Item { get; }
    }

    public interface IChangeTrackingList<T> : IList<T>
    {
        IReadOnlyList<Change<T>> Changes { get; }
    }

    /// <summary>Between BeginInit and EndInit the list records no changes (loading).</summary>
    public interface IChangeTrackingListInitSupport
    {
        void BeginInit();

        void EndInit();
    }

    public class ChangeTrackingList<T> : Collection<T>, IChangeTrackingList<T>, IChangeTrackingListInitSupport, ICloneable
    {
        private readonly List<Change<T>> _changes = new();
        private bool _init;

        public IReadOnlyList<Change<T>> Changes => _changes;

        public void BeginInit() => _init = true;

        public void EndInit() => _init = false;

        /// <summary>A list of the same runtime type with the same items and changes.</summary>
        public object Clone()
        {
            var clone = (ChangeTrackingList<T>)Activator.CreateInstance(GetType())!;
            clone.BeginInit();
            foreach (var item in this)
            {
                clone.Add(item);
            }
            clone.EndInit();
            clone._changes.AddRange(_changes);
            return clone;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Record(ChangeAction.Added, item);
        }

        protected override void SetItem(int index, T item)
        {
            Record(ChangeAction.Removed, this[index]);
            base.SetItem(index, item);
            Record(ChangeAction.Added, item);
        }

        protected override void RemoveItem(int index)
        {
            Record(ChangeAction.Removed, this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Record(ChangeAction.Removed, item);
            }
            base.ClearItems();
        }

        private void Record(ChangeAction action, T item)
        {
            if (!_init)
            {
                _changes.Add(new Change<T>(action, item));
            }
        }
    }
}
