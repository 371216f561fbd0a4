/*
 * A Selectable that reports selection changes to registered listeners and gives subclasses a hook
 * for restyling. OnSelect and OnDeselect forward the change to the listeners through a
 * ListenerDispatcher; the cursor sound plays only when selection comes from axis navigation.
 * DoStateTransition calls the virtual UpdateProperties after each visual state change. Relay holds
 * its target through a weak reference, so it forwards nothing once the target has been collected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableItem : Selectable
{
    public interface IListener
    {
        void OnSelect(SelectableItem item, bool isSelect);
    }

    public class Relay : IListener
    {
        /// <summary>
        /// Weak so the relay does not keep its target alive.
        /// </summary>
        readonly System.WeakReference<IListener> next;
        public Relay(IListener next) {
            this.next = new System.WeakReference<IListener>(next);
        }
        public void OnSelect(SelectableItem item, bool isSelect) {
            if (next.TryGetTarget(out var listener)) {
                listener.OnSelect(item, isSelect);
            }
        }
    }
    ListenerDispatcher<IListener> listeners = new ListenerDispatcher<IListener>();

    /// <summary>
    /// True only in the Selected state; a highlighted or pressed item does not count.
    /// </summary>
    public bool IsSelected => currentSelectionState == SelectionState.Selected;

    public override void OnSelect(BaseEventData eventData) {
        base.OnSelect(eventData);

        //マウス操作の際は音を外す
        if (eventData is AxisEventData) {
            SoundPlayer.Ring(SE.cursor);
        }

        DispatchSelected(true);
    }

    public override void OnDeselect(BaseEventData eventData) {
        base.OnDeselect(eventData);

        DispatchSelected(false);
    }

    protected override void DoStateTransition(SelectionState state, bool instant) {
        base.DoStateTransition(state, instant);

        // Runs after the base transition so that subclasses see the new currentSelectionState.
        UpdateProperties();
    }

    //状態に応じて表示を更新する(一部のタイミングで、1F呼び出しが遅れる場合がある)
    protected virtual void UpdateProperties() {
    }

    //通常はcolors.〇〇で行うが、selectedColorがハイライトと同じで使えない場合に使う
    protected Color StateColor {
        get {
            // A non-interactable item always gets the disabled color, whatever its state.
            if (!interactable) {
                return colors.disabledColor;
            }

            switch (currentSelectionState) {
                case SelectionState.Normal:
                    return colors.normalColor;
                case SelectionState.Highlighted:
                    return colors.highlightedColor;
                case SelectionState.Pressed:
                    return colors.pressedColor;
                case SelectionState.Disabled:
                    return colors.disabledColor;
                case SelectionState.Selected:
                    //なぜかcolors.selctedColorがハイライトと同じになるので、直接使わない
                    return colors.normalColor;
                default:
                    return colors.normalColor;
            }
        }
    }

    public void RegisterListener(IListener listener) {
        listeners.RegisterListener(listener);
    }
    void DispatchSelected(bool isSelect) {
        listeners.Dispatch((IListener t) => {
            t.OnSelect(this, isSelect);
        });
    }
}
