using System;
using System.Collections.Generic;
using UnityEngine;

namespace FancyScrollView
{
    /// <summary>
    /// Scroll view that lays its cells across a 0 to 1 viewport. The item at the scroll position
    /// sits at 0.5, and its neighbours cellInterval apart on either side.
    /// </summary>
    public abstract class FancyScrollView<TData> : MonoBehaviour
    {
        [SerializeField] float cellInterval = 0.5f;
        [SerializeField] GameObject cellBase = default;
        [SerializeField] Transform cellContainer = default;

        readonly List<FancyScrollViewCell<TData>> cells = new List<FancyScrollViewCell<TData>>();
        float currentPosition;

        protected List<TData> cellData = new List<TData>();

        /// <summary>
        /// Refreshes the content of every visible cell.
        /// </summary>
        protected void UpdateContents()
        {
            Refresh(true);
        }

        /// <summary>
        /// Scrolls to the given position, in cells.
        /// </summary>
        protected void UpdatePosition(float position)
        {
            currentPosition = position;
            Refresh(false);
        }

        void Refresh(bool forceContent)
        {
            int firstIndex = (int)Math.Ceiling(currentPosition - 0.5f / cellInterval);
            float firstPlace = 0.5f + (firstIndex - currentPosition) * cellInterval;
            int placeCount = (int)((1f - firstPlace) / cellInterval) + 1;
            while (cells.Count < placeCount)
            {
                cells.Add(Instantiate(cellBase, cellContainer).GetComponent<FancyScrollViewCell<TData>>());
            }
            for (int slot = 0; slot < cells.Count; slot++)
            {
                // Each data index keeps the cell at its index modulo the cell count.
                int offset = ((slot - firstIndex) % cells.Count + cells.Count) % cells.Count;
                int index = firstIndex + offset;
                var cell = cells[slot];
                if (offset >= placeCount || index < 0 || index >= cellData.Count)
                {
                    cell.DataIndex = -1;
                    cell.gameObject.SetActive(false);
                    continue;
                }
                if (forceContent || cell.DataIndex != index)
                {
                    cell.DataIndex = index;
                    cell.gameObject.SetActive(true);
                    cell.UpdateContent(cellData[index]);
                }
                cell.UpdatePosition(firstPlace + offset * cellInterval);
            }
        }
    }
}
