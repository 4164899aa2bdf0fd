using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace FancyScrollView
{
    /// <summary>
    /// Turns horizontal drags on the viewport into a scroll position in cells.
    /// </summary>
    public class ScrollPositionController : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform viewport = default;

        Action<float> onUpdatePosition;
        int dataCount;
        float position;

        public void OnUpdatePosition(Action<float> callback)
        {
            onUpdatePosition = callback;
        }

        public void SetDataCount(int count)
        {
            dataCount = count;
            SetPosition(position);
        }

        /// <summary>
        /// Dragging left by the viewport's width moves on by one cell.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            SetPosition(position - eventData.delta.x / viewport.sizeDelta.x);
        }

        /// <summary>
        /// On release the list settles on the nearest cell.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            SetPosition((float)Math.Round(position, MidpointRounding.AwayFromZero));
        }

        void SetPosition(float value)
        {
            position = Math.Clamp(value, 0, Math.Max(dataCount - 1, 0));
            onUpdatePosition?.Invoke(position);
        }
    }
}
