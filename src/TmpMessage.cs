/*
 * Shows a short message box that fades in, stays for duration seconds and then fades out. Show
 * stops any running timer, hides the object and sizes the box to the text's preferred width plus
 * side padding, with extra padding when the error icon shows. It then re-enables the object and
 * starts HideAfterDelay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

//画面下部に出現する、一時メッセージ表示
[RequireComponent(typeof(HudPresenterFade))]
public class TmpMessage : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] Text msgText;

    HudPresenter presenter;

    //メッセージ表示
    public void Show(string msg, bool isError = false, float duration = 2) {
        // A new message cancels the pending hide of the previous one.
        StopAllCoroutines();

        presenter = GetComponent<HudPresenterFade>();
        presenter.Play(false);
        gameObject.SetActive(false);
        icon.gameObject.SetActive(isError);

        msgText.text = msg;
        // The text's horizontal inset is used as padding on both sides. Example: inset 10 and text
        // 200 wide give 200 + 20 = 220, or 230 with the error icon.
        var x = Mathf.Abs(msgText.rectTransform.anchoredPosition.x);
        (transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
            msgText.preferredWidth + (2 * x) + (isError ? x : 0));
        gameObject.SetActive(true);

        StartCoroutine(HideAfterDelay(duration));
    }

    IEnumerator HideAfterDelay(float delay) {
        presenter.Play(true, true);
        yield return new WaitForSeconds(delay);
        presenter.Play(false, true);
    }
}
