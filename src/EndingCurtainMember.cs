/*
 * Shows one party member in the credits, with a thumbnail in the player palette, a name and a
 * status line chosen by state. An unknown state marks the thumbnail as not known and masks the
 * name with '?'. Joined shows battle and defeat counts from history. Dead and every other state,
 * unknown included, show a fixed sentence.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndingCurtainMember : MonoBehaviour
{
    [SerializeField] CharaThumbnail thumbnail = default;
    [SerializeField] Text nameText  = default;
    [SerializeField] Text statsText = default;

    public void Setup(CharaRace race, string name, CharaHistory history, UniqueState state = UniqueState.joined)
    {
        thumbnail.sprite = CharaLoader.Sp.MainSprite(race);
        thumbnail.material = CharaLoader.Instance.GetPaletteMaterial(PartyColor.player);
        if (state == UniqueState.unknown)
        {
            thumbnail.Known = false;
            nameText.text = name.Masked('?');
        }
        else
        {
            thumbnail.Known = true;
            nameText.text = name;
        }

        switch(state)
        {
            case UniqueState.joined:
                statsText.text = $"バトル数: {history.battles}  たおした数: {history.defeats}";
                break;
            case UniqueState.dead:
                statsText.text = "ケモダマになりツリーにかえった";
                break;
            default:
                statsText.text = "どこかで元気にくらしている";
                break;
        }
    }
}
