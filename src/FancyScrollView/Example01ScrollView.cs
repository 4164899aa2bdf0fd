using System.Collections.Generic;
using UnityEngine;

namespace FancyScrollView
{
    /// <summary>
    /// Example 01 ScrollView 
    /// </summary>
    public class Example01ScrollView : FancyScrollView<Example01CellDto>
    {
        [SerializeField] ScrollPositionController scrollPositionController = default;

        void Awake()
        {
            // You can usually set the value of the position (0 ~ 1) of the Scroll View directly from the scroll bar etc. in the editor.
            // In this example, create a ScrollPositionController and associate it with Scroller so that you can move Scroller from the script.
            scrollPositionController.OnUpdatePosition(p => UpdatePosition(p));
        }

        public void UpdateData(List<Example01CellDto> data)
        {
            // The count must be passed on after replacing cellData so that the scroll range
            // matches the new list.
            cellData = data;

            // Passes the number of cells to ScrollPositionController
            scrollPositionController.SetDataCount(cellData.Count);

            // Updates displayed cells
            UpdateContents();
        }

        /// <summary>
        /// Redraws cells from the unchanged cellData so that they reread saved progress.
        /// </summary>
        public void _UseUpdate()
        {
            // Updates displayed cells
            UpdateContents();
        }
    }
}
