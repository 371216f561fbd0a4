/*
 * Lets a seed panel choose which party member receives its effect, paging through a new
 * MenuPartyData and showing the current member's summary.
 */
using UnityEngine;

public class SeedTargetSelector : MonoBehaviour
{
    [SerializeField]
    private Material spriteMat;
    [SerializeField]
    private CharaSummaryItem summary;
    [SerializeField]
    private MemberPagingGuide pagingGuide;

    private MenuPartyData party;

    /// <summary>
    /// Reads the party built in Setup, so Setup must run before this or UpdateInput.
    /// </summary>
    public MemberData Selected => party.Current;

    public void Setup()
    {
        party = new MenuPartyData();
        summary.Setup(party.Current, spriteMat.Apply(PartyColor.player));
        pagingGuide.Setup(party);
    }

    internal bool UpdateInput()
    {
        int delta = FluffyInput.GetPaging(false);
        if (delta != 0)
        {
            SoundPlayer.Ring(SE.cursor);
            // The paging animation runs first, then the selection moves and the summary and guide
            // are refreshed for the new member.
            pagingGuide.ActionPaging(summary, delta);
            party.MoveSelection(delta);
            summary.UpdateData(party.Current);
            pagingGuide.Setup(party);
            // Returning true tells the panel's caller that this frame's input was consumed.
            return true;
        }
        
        return false;
    }
}
