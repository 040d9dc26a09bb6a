using System.Collections.Generic;
using System.Windows;

namespace QuaviZo
{
    /// <summary>
    /// Starts a drag from an element with the given data, one entry per data format (the
    /// serialized dragged object under DataFormats.Serializable); the start point is where the
    /// drag began on the element.
    /// </summary>
    public static class DragSourceHelper
    {
        public static DragDropEffects DoDragDrop(UIElement dragSource, Point dragStart, DragDropEffects allowedEffects, params KeyValuePair<string, object>[] data)
        {
            DataObject dataObject = new DataObject();
            foreach (KeyValuePair<string, object> d in data)
                dataObject.SetData(d.Key, d.Value);
            return DragDrop.DoDragDrop(dragSource, dataObject, allowedEffects);
        }
    }
}
