/*
 * Fills one flowing comment with the speaker's small sprite, name and text. It then sizes itself
 * to the text's preferred width, which the container uses to work out when the comment has fully
 * left the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class DanmakuComment : MonoBehaviour
{
    [SerializeField] Image iconImage = default;
    [SerializeField] Text nameText = default;
    [SerializeField] Text commentText = default;

    public void Setup(IMember owner, string comment)
    {
        iconImage.sprite = CharaLoader.Sp.GetSprites(owner.OrgData.Race).miniPoses[MiniPose.mid];
        nameText.text = owner.OrgData.name;
        commentText.text = comment;
        float width = commentText.preferredWidth;
        (transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }
}
