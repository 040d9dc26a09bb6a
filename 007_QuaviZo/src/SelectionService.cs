using System.Collections.Generic;
using System.Linq;

namespace QuaviZo
{
    /// <summary>
    /// The items selected on a SchedulerCanvas. Selecting sets an item's IsSelected; the drag and
    /// resize thumbs move the whole selection.
    /// </summary>
    public class SelectionService
    {
        private readonly List<SchedulerContentElement> currentSelection = new List<SchedulerContentElement>();

        public List<SchedulerContentElement> CurrentSelection
        {
            get { return currentSelection; }
        }

        /// <summary>Makes the item the only one selected.</summary>
        public void SelectItem(SchedulerContentElement item)
        {
            ClearSelection();
            AddToSelection(item);
        }

        public void AddToSelection(SchedulerContentElement item)
        {
            if (currentSelection.Contains(item)) return;
            item.IsSelected = true;
            currentSelection.Add(item);
        }

        public void RemoveFromSelection(SchedulerContentElement item)
        {
            item.IsSelected = false;
            currentSelection.Remove(item);
        }

        public void ClearSelection()
        {
            foreach (SchedulerContentElement item in currentSelection) item.IsSelected = false;
            currentSelection.Clear();
        }

        /// <summary>
        /// The item and the selected items grouped under it (ParentID set to the item's ID).
        /// </summary>
        public IEnumerable<SchedulerContentElement> GetGroupMembers(SchedulerContentElement item)
        {
            return new[] { item }.Concat(currentSelection.Where(i => i != item && i.ParentID != System.Guid.Empty && i.ParentID == item.ID));
        }
    }
}
