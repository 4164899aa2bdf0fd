using UnityEngine;

namespace FancyScrollView
{
    /// <summary>
    /// A cell of a FancyScrollView: shows one item of data at a place from 0 to 1 in the viewport.
    /// </summary>
    public abstract class FancyScrollViewCell<TData> : MonoBehaviour
    {
        /// <summary>
        /// Index in the scroll view's data of the item shown, -1 while the cell shows none.
        /// </summary>
        public int DataIndex { get; set; } = -1;

        public abstract void UpdateContent(TData itemData);

        public abstract void UpdatePosition(float position);
    }
}
