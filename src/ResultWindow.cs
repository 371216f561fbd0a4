/*
 * Runs the battle result screen. ShowResult flattens the raw result into one entry list with null
 * section breaks and has ResultList reveal it. It then counts the party power up from its
 * pre-battle value and waits for the window to close. FixedUpdate reads input: the first press
 * skips the animations, a later press sets closed to end ShowResult, and direction keys select the
 * first row. ResultList registers this window as each row's listener, so selecting a row reaches
 * OnSelect, which loads and positions the matching info panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ResultWindow : MonoBehaviour, SelectableItem.IListener
{
	[SerializeField]
	private ResultList resultList;

	[SerializeField]
	private GameObject totalContainer;

	[SerializeField]
	private Text totalPowerText;

	[SerializeField]
	private Text diffPowerText;

	private ResultCharaItem selectedItem;

	private CharaInfoPanel charaInfoPanel;

	private ItemSpecInfo itemInfoPanel;

	private FormationInfoPanel formationInfoPanel;

	private CommandInfoPanel commandInfoPanel;

	private bool EndAnimation;

	private bool closed;

	public IEnumerator ShowResult(ResultRawData result)
	{
		totalContainer.SetActive(value: false);
		resultList.gameObject.SetActive(value: false);
		base.gameObject.SetActive(value: true);
		List<ResultDiffData> diffs = result.grows.ConvertAll((Converter<(CharaData, CharaData), ResultDiffData>)(((CharaData cur, CharaData after) data) => ResultDiffData.Grow(data.cur, data.after)));
		// Nulls separate the sections for ResultList's pauses: growth, deaths, recruits and joins,
		// items, commands, and an optional formation.
		diffs.Add(null);
		diffs.AddRange(result.deads.ConvertAll((Converter<(CharaData, MemberRole), ResultDiffData>)(((CharaData data, MemberRole role) data) => ResultDiffData.Dead(data.data, data.role))));
		diffs.Add(null);
		diffs.AddRange(result.newer.ConvertAll((Converter<CharaData, ResultDiffData>)((CharaData data) => ResultDiffData.Join(data, teamChanged: false))));
		diffs.AddRange(result.joins.ConvertAll((Converter<CharaData, ResultDiffData>)((CharaData data) => ResultDiffData.Join(data, teamChanged: true))));
		diffs.Add(null);
		diffs.AddRange(result.items.ConvertAll((Converter<ItemID, ResultDiffData>)((ItemID data) => ResultDiffData.Get(data))));
		diffs.Add(null);
		diffs.AddRange(result.flashed.ConvertAll((Converter<BattleCommand, ResultDiffData>)((BattleCommand data) => ResultDiffData.Flashed(data))));
		if (result.formation.HasValue)
		{
			diffs.Add(null);
			diffs.Add(ResultDiffData.Learn(result.formation.Value));
		}
		if (!EndAnimation)
		{
			yield return new WaitForSecondsRealtime(0.5f);
		}
		resultList.gameObject.SetActive(value: true);
		if (!EndAnimation)
		{
			yield return new WaitForSecondsRealtime(0.5f);
		}
		yield return resultList.StartShowResult(diffs, this);
		// Null breaks contribute 0 to the sum.
		int sum = diffs.Sum((ResultDiffData d) => d?.power ?? 0);
		// Subtracting the gains gives the pre-battle total: a new total of 1000 with gains of 40
		// starts the counter at 960.
		int young = result.newPartyPower - sum;
		totalPowerText.text = young.ToString("#,0;");
		diffPowerText.text = "";
		totalContainer.SetActive(value: true);
		if (!EndAnimation)
		{
			yield return new WaitForSecondsRealtime(0.5f);
		}
		Color color = totalPowerText.color;
		totalPowerText.color = Color.gray;
		diffPowerText.color = Color.gray;
		float t = 0f;
		// Small totals count up faster. A sum of 40 gives a speed of 2 × 1.5 = 3, so the count
		// takes about a third of a second. A sum of 600 gives a speed of 2, so it takes half a
		// second. A zero sum divides to infinity, so t reaches 1 on the first step.
		float speed = 2f * Mathf.Max(1f, 60f / Mathf.Abs(sum));
		while (t < 1f && !EndAnimation)
		{
			t = Mathf.MoveTowards(t, 1f, Time.deltaTime * speed);
			// Because of flooring, the shown gain reaches sum only after the loop, where the exact
			// values are written.
			int now = Mathf.FloorToInt((float)sum * t);
			totalPowerText.text = (young + now).ToString("#,0;");
			diffPowerText.text = now.ToString("+#,0;-#,0;");
			yield return null;
		}
		// These final writes also run when a skip stopped the loop early.
		totalPowerText.color = color;
		totalPowerText.text = result.newPartyPower.ToString("#,0;");
		diffPowerText.color = color;
		diffPowerText.text = sum.ToString("+#,0;-#,0;");
		EndAnimation = true;
		// Holds until FixedUpdate sets closed.
		yield return new WaitUntil(() => closed);
	}

	private void FixedUpdate()
	{
		if (closed)
		{
			return;
		}
		if (selectedItem == null)
		{
			// With no row selected, any direction key selects the first row.
			if (FluffyInput.IsDown(CButton.Up) || FluffyInput.IsDown(CButton.Down) || FluffyInput.IsDown(CButton.Left) || FluffyInput.IsDown(CButton.Right))
			{
				SoundPlayer.Ring(SE.cursor, 1f, 0f);
				resultList.DelaySelectHead();
			}
		}
		else if ((bool)charaInfoPanel && charaInfoPanel.gameObject.activeSelf && (FluffyInput.IsDown(CButton.PageL) || FluffyInput.IsDown(CButton.PageR)))
		{
			// A page button pressed while the character panel is visible flips its page, then
			// returns so the press does not also skip or close.
			SoundPlayer.Ring(SE.cursor, 1f, 0f);
			charaInfoPanel.DisplayPage++;
			return;
		}
		// The first press only skips the animation, both in this window and in the list; closing
		// needs a later press.
		if (!EndAnimation)
		{
			if (FluffyInput.IsAnyDown(all: true))
			{
				EndAnimation = true;
				resultList.EndAnimation = true;
			}
		}
		else if (FluffyInput.IsAnyDown() || FluffyInput.IsDown(CButton.Pause))
		{
			closed = true;
		}
	}

	public void OnSelect(SelectableItem item, bool isSelect)
	{
		if (isSelect)
		{
			// Selecting a row refreshes the panel to match that row.
			selectedItem = item.GetComponent<ResultCharaItem>();
			UpdateInfo();
		}
		else if (selectedItem == item)
		{
			selectedItem = null;
		}
	}

	private void UpdateInfo()
	{
		if (selectedItem == null)
		{
			return;
		}
		Component component = null;
		MemberData memberData = selectedItem.MemberData;
		ItemID? item;
		Formation? formation;
		BattleCommand? command;
		if (memberData != null)
		{
			if (charaInfoPanel == null)
			{
				// Each panel is loaded on first need, parented to this window, and reused
				// afterwards. Panels that do not match the row are hidden.
				charaInfoPanel = AddressablePrefabLoader.Load<CharaInfoPanel>(null, base.transform);
			}
			MemberData beforeData = selectedItem.BeforeData;
			if (beforeData != null)
			{
				// For grown characters, the panel gets the before data and a function that returns
				// the after data.
				charaInfoPanel.Setup(beforeData, selectedItem.Diff.type.GetPartyColor(), (MemberData _) => memberData);
			}
			else
			{
				charaInfoPanel.Setup(memberData, selectedItem.Diff.type.GetPartyColor());
			}
			component = charaInfoPanel;
		}
		else if (charaInfoPanel != null)
		{
			charaInfoPanel.gameObject.SetActive(value: false);
		}
		item = selectedItem.Diff.item;
		if (item.HasValue)
		{
			ItemID itemid = item.GetValueOrDefault();
			if (itemInfoPanel == null)
			{
				itemInfoPanel = AddressablePrefabLoader.Load<ItemSpecInfo>(null, base.transform);
			}
			itemInfoPanel.Set(itemid);
			component = itemInfoPanel;
		}
		else if (itemInfoPanel != null)
		{
			itemInfoPanel.gameObject.SetActive(value: false);
		}
		formation = selectedItem.Diff.formation;
		if (formation.HasValue)
		{
			Formation formation2 = formation.GetValueOrDefault();
			if (formationInfoPanel == null)
			{
				formationInfoPanel = AddressablePrefabLoader.Load<FormationInfoPanel>(null, base.transform);
			}
			formationInfoPanel.Setup(formation2);
			component = formationInfoPanel;
		}
		else if (formationInfoPanel != null)
		{
			formationInfoPanel.gameObject.SetActive(value: false);
		}
		command = selectedItem.Diff.command;
		if (command.HasValue)
		{
			BattleCommand battleCommand = command.GetValueOrDefault();
			if (commandInfoPanel == null)
			{
				commandInfoPanel = AddressablePrefabLoader.Load<CommandInfoPanel>(null, base.transform);
			}
			commandInfoPanel.Setup(battleCommand);
			component = commandInfoPanel;
		}
		else if (commandInfoPanel != null)
		{
			commandInfoPanel.gameObject.SetActive(value: false);
		}
		if (component != null)
		{
			PanelAvoidable.SetupPanel(component.transform);
			// The side passed depends on whether the row lies right of the window's centre (local
			// x above 0), with a 32-unit offset.
			PanelAvoidable.Offset(component.transform, selectedItem.transform.localPosition.x > 0f, new Vector2(32f, 0f));
			component.gameObject.SetActive(value: true);
		}
	}
}
