/*
 * Shows the previous and next member names and turns paging input into a party selection change
 * plus a short slide animation on a page. With fewer than two members it hides itself, and
 * UpdateInput then always returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MemberPagingGuide : MonoBehaviour
{
	[SerializeField]
	private Text prevName = null;
	[SerializeField]
	private Text nextName = null;
	[SerializeField]
	private bool includeAxisX = true;

	private MenuPartyData party;
	private Coroutine pagingCoroutine;

	public void Setup(MenuPartyData party)
	{
		this.party = party;
		if (party.Members.Count < 2)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		Refresh();
	}

	public void Refresh()
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		prevName.text = party.Prev.Data.name;
		nextName.text = party.Next.Data.name;
	}

	public int? UpdateInput()
	{
		if (!gameObject.activeSelf)
		{
			return null;
		}

		var step = FluffyInput.GetPaging(includeAxisX);
		if (step != 0)
        {
			SoundPlayer.Ring(SE.cursor);
			this.party.MoveSelection(step);
			Refresh();
			return step;
        }

		return null;
	}

	public void ActionPaging(MonoBehaviour page, int step)
	{
		if (pagingCoroutine != null)
		{
			StopCoroutine(pagingCoroutine);
			pagingCoroutine = null;
		}
		// Stopping the running slide first keeps two coroutines from writing the same position.
		this.pagingCoroutine = StartCoroutine(ReactPaging(page.transform as RectTransform, step));
	}

	IEnumerator ReactPaging(RectTransform rect, int step)
	{
		var y = rect.anchoredPosition.y;
		var t = 0f;
		while (t < 1f)
		{
			t = Mathf.MoveTowards(t, 1f, Time.fixedDeltaTime * 3f);
			// x eases from 4 * step to 0 over about a third of a second while y is kept; at t 0.5
			// with step 1, x is 1.
			rect.anchoredPosition = new Vector2(4 * step * (1f - t) * (1f - t), y);
			yield return new WaitForFixedUpdate();
		}
		this.pagingCoroutine = null;
	}
}
