/*
 * Shows a character's main race sprite with the given material and fills a CharaShortInfo from a
 * MemberData built from the CharaData.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlowerMemberSummary : MonoBehaviour
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private CharaShortInfo info;

    public void Setup(CharaData data, Material mat)
    {
        image.sprite = CharaLoader.Sp.MainSprite(data.Race);
        image.material = mat;
        info.Setup(new(data));
    }
}
