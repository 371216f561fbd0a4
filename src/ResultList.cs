/*
 * Builds the result rows one by one from a list in which null entries mark section breaks. Awake
 * takes the first child row as a hidden template. StartShowResult clones that template for each
 * entry, pausing between rows and sections. DelaySelectHead later asks the first row to select
 * itself. When EndAnimation is set from outside, the pauses are dropped but rows keep being
 * created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ResultList : MonoBehaviour
{
	[SerializeField]
	private int maxCount = 40;

	private ResultCharaItem sample;

	private SelectableItem head;

	public bool IsSelected { get; private set; }

	public bool EndAnimation { get; set; }

	private void Awake()
	{
		sample = GetComponentInChildren<ResultCharaItem>();
		// The template stays inactive so it never shows up as a row.
		sample.gameObject.SetActive(value: false);
	}

	public IEnumerator StartShowResult(List<ResultDiffData> diffs, SelectableItem.IListener selectListener)
	{
		head = null;
		base.gameObject.SetActive(value: true);
		WaitForSecondsRealtime waitSection = new WaitForSecondsRealtime(0.5f);
		WaitForSecondsRealtime waitItem = new WaitForSecondsRealtime(0.25f);
		bool section = false;
		int count = 0;
		// maxCount caps the number of rows created; nulls do not count toward it.
		for (int i = 0; i < diffs.Count && count < maxCount; i++)
		{
			ResultDiffData resultDiffData = diffs[i];
			if (resultDiffData != null)
			{
				ResultCharaItem resultCharaItem = Object.Instantiate(sample, base.transform);
				resultCharaItem.gameObject.SetActive(value: true);
				resultCharaItem.SetDiff(resultDiffData);
				SelectableItem component = resultCharaItem.GetComponent<SelectableItem>();
				component.RegisterListener(selectListener);
				if (head == null)
				{
					head = component;
				}
				section = true;
				count++;
				if (!EndAnimation)
				{
					yield return waitItem;
				}
			}
			else if (section && !EndAnimation)
			{
				// A pause happens only after a section that produced a row, so leading or repeated
				// nulls cost no time.
				section = false;
				yield return waitSection;
			}
		}
		EndAnimation = true;
	}

	public void DelaySelectHead()
	{
		if (head != null)
		{
			head.DelaySelect();
			IsSelected = true;
		}
	}
}
