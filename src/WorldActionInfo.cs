/*
 * Shows the action prompt for the place under the cursor. It picks an icon and label from the
 * place's state and reveals them through the HudPresenter on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldActionInfo : MonoBehaviour
{
    [SerializeField] Image icon;
    [SerializeField] Text text;
    [SerializeField] Sprite battleIcon;
    [SerializeField] Sprite normalIcon;

    HudPresenter presenter;

    public void SetInfo(WorldPlace place)
    {
        if (presenter == null)
        {
            presenter = GetComponent<HudPresenter>();
        }
        // Priority order: an enemy battle comes before an active story state, which comes before a
        // practice battle. A place with none of these hides the prompt.
        if (!place.IsSafe)
        {
            SetInfo(battleIcon, "バトル開始");
        }
        else if (place.ActiveState != null)
        {
            SetInfo(normalIcon, "調べる");
        }
        else if (place.RandomBattle != null)
        {
            SetInfo(battleIcon, "ランダムバトル");
        }
        else
        {
            SetInfo(null, null);
        }
    }

    public void SetInfo(Sprite sprite, string label)
    {
        // The prompt is always hidden first and shown again only when a sprite is given. presenter
        // is fetched only in the place overload, so that overload must run before this one.
        presenter.Play(false, false);
        if (sprite != null)
        {
            icon.sprite = sprite;
            text.text = label;
            presenter.Play(true, true);
        }
    }
}
