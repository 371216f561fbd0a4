/*
 * On an OK press, polled each fixed step, sends a submit event to the currently selected UI
 * object. When there is no press or no handler, it calls the UpdateMenu hook for subclasses.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SubmitMenu : MonoBehaviour
{
    private void FixedUpdate() {
        if (FluffyInput.IsDown(CButton.OK)) {
            //メニューを選択状態で決定入力
            var handler = GetCurrentHandler();
            if (handler != null) {
                SoundPlayer.Ring(SE.ok);
                handler.OnSubmit(new BaseEventData(EventSystem.current));
                // After a submit, UpdateMenu is skipped for that step.
                return;
            }
        }

        //更新入力チェック
        UpdateMenu();
    }

    protected virtual void UpdateMenu() {
    }

    ISubmitHandler GetCurrentHandler() {
        var current = EventSystem.current;
        // With no EventSystem or no selected object there is nothing to submit, so an OK press
        // falls through to UpdateMenu.
        if (current == null || current.currentSelectedGameObject == null) {
            return null;
        }
        return current.currentSelectedGameObject.GetComponent<ISubmitHandler>();
    }

}
