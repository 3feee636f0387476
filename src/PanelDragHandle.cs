using UnityEngine;
using UnityEngine.EventSystems;

namespace Quiver
{
    // The lid is the handle: drag it to move the panel together with the panels docked to it,
    // double-click to reset the layout. Shift+drag pulls a docked panel off first.
    internal class PanelDragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        /// <summary>The panel this lid belongs to.</summary>
        public ExtraPanel Panel;
        private ExtraPanel _moving;
        private Canvas _canvas;
        private Vector2 _start;
        private Vector2 _total;
        private ExtraPanel _snapTarget;
        private string _snapSide;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Cleared first, so a rejected drag makes OnDrag and OnEndDrag do nothing.
            _moving = null;
            // Left button only, and never while an item is being dragged.
            if (eventData.button != PointerEventData.InputButton.Left ||
                (InventoryGui.instance != null && InventoryGui.instance.m_dragGo != null)) return;

            // Shift-drag (either shift) lifts a connected panel off the wall instead.
            if ((ZInput.GetKey(KeyCode.LeftShift, false) || ZInput.GetKey(KeyCode.RightShift, false)) && Panel.DockTarget(out _) != null)
            {
                Panel.Detach();
                Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, "Panel disconnected");
            }

            // The group root is looked up after any Detach.
            _moving = Panel.GroupRoot();
            _canvas = GetComponentInParent<Canvas>();
            _start = _moving.TopLeft();
            _total = Vector2.zero;
            _snapTarget = null;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_moving == null) return;
            var scale = _canvas != null ? _canvas.scaleFactor : 1f;
            // Delta comes in screen pixels; 20px at a scale factor of 2 moves 10 canvas units.
            _total += eventData.delta / scale;
            // The position is recomputed from the start every frame, so a snap offered in one
            // frame doesn't carry into the next.
            _snapTarget = _moving.DragTo(_start + _total, out _snapSide);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_moving == null) return;
            _moving.Drop(_snapTarget, _snapSide);
            if (_snapTarget != null)
                Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, "Panels connected (Shift+drag to pull one off)");
            _moving = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Drags are excluded so that releasing one doesn't count as a double-click.
            if (eventData.button != PointerEventData.InputButton.Left || eventData.clickCount != 2 || eventData.dragging) return;
            Panel.ResetLayout();
        }
    }
}
