// Stand-in for uGUI's Selectable: interactable flag, transition kind and the selection state that
// the pointer handlers keep (normal, highlighted while the pointer is inside, pressed while down).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        bool isPointerInside, isPointerDown;

        static Selectable() => UguiSurface.Register();

        public Transition transition { get; set; } = Transition.ColorTint;

        public bool interactable { get; set; } = true;

        /// <summary>
        /// Never yields Selected, which Unity gives an interactable, selected control that is not
        /// pressed.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !interactable ? SelectionState.Disabled
            : isPointerDown ? SelectionState.Pressed
            : isPointerInside ? SelectionState.Highlighted
            : SelectionState.Normal;

        protected virtual void Start() { }

        protected virtual void InstantClearState()
        {
            isPointerInside = isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;

        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;

        /// <summary>
        /// Any pointer button counts here; Unity ignores all but the left.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (interactable) isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData) => isPointerDown = false;
    }
}
