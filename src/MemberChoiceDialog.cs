/*
 * Lets the player pick a party member by paging through the members and confirming. The caller
 * sets it up with Setup and then polls UpdateInput, which returns the current member's id on OK,
 * -1 on Cancel and null otherwise. Paging moves the party's selection through the guide, redraws
 * the panel and plays a slide on it.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

public class MemberChoiceDialog : MonoBehaviour
{
	[SerializeField]
	private Text title = null;
	[SerializeField]
	private CharaInfoPanel panel = null;
	[SerializeField]
	private MemberPagingGuide guide = null;

	public int? SelectedId { get; private set; }

	private MenuPartyData party;
	private Func<MemberData, MemberData> diffFunc;

	public void Setup(string title, MenuPartyData party, Func<MemberData, MemberData> diffFunc = null)
	{
		this.title.text = title;
		this.party = party;
		this.diffFunc = diffFunc;
		this.guide.Setup(party);
		UpdateInfo();
	}

	public void RegisterParts(GameObject parts)
        {
			// A full-weight constraint source makes the part follow the panel's position,
			// including the paging slide.
			if (parts.TryGetComponent<PositionConstraint>(out var con))
            {
				con.AddSource(new ConstraintSource()
				{
					sourceTransform = this.panel.transform,
					weight = 1,
				});
            }
        }

	/// <summary>
	/// return null: keep running, return non null: end of transition.
	/// </summary>
	public int? UpdateInput()
	{
		if(FluffyInput.IsDown(CButton.OK))
        {
			SoundPlayer.Ring(SE.ok);
			return party.Current.Data.id;
		}
		else if(FluffyInput.IsDown(CButton.Cancel))
        {
			SoundPlayer.Ring(SE.cancel);
			return -1;
        }

		var guideInput = guide.UpdateInput();
		if (guideInput.HasValue)
        {
			var step = guideInput.Value;
			UpdateInfo();
			guide.ActionPaging(this.panel, step);
        }
		return null;
	}

	public void UpdateInfo()
	{
		panel.Setup(party.Current, PartyColor.player, diffFunc);
	}
}
