/*
 * Builds a read-only party summary each time it is shown. One pass over all members picks the
 * ranking winners, while first-team members alone feed the stat maximums, the averages and the
 * team bonus from their active skills. The Eval and Setup helpers then write those results into
 * labels and cards, the symbol logs set themselves up, and each selectable child gets this menu as
 * its listener. Focusing a child swaps ShortHelp to that child's text and refreshes the parent's
 * guide; OK returns to the main menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PartyTeamMenu : PartySubMenuBase, SelectableItem.IListener, MenuGuide.IGuideDataSource
{
	[Header("max")]
    [SerializeField] CharaParamLabel maxHp;
    [SerializeField] CharaParamLabel maxAtk;
    [SerializeField] CharaParamLabel maxDef;
    [SerializeField] CharaParamLabel maxMen;
	[Header("average")]
    [SerializeField] CharaParamLabel avgHp;
    [SerializeField] CharaParamLabel avgAtk;
    [SerializeField] CharaParamLabel avgDef;
    [SerializeField] CharaParamLabel avgMen;
	[Header("bonus")]
    [SerializeField] CharaParamLabel bnsHp;
    [SerializeField] CharaParamLabel bnsAtk;
    [SerializeField] CharaParamLabel bnsDef;
    [SerializeField] CharaParamLabel bnsMen;

	[Header("ranking")]
	[SerializeField] CharaSummaryItem maxPowerChara;
	[SerializeField] CharaSummaryItem maxDamageChara;
	[SerializeField] CharaSummaryItem maxDownChara;
	[SerializeField] Material spriteMaterial;

	[Header("symbol")]
	[SerializeField] TreePhaseLog treePhase;
	[SerializeField] PrisonLog prison;
	[SerializeField] WallLog wall;
	[SerializeField] DeadSoulLog deadSoul;
	/// <summary>
	/// Every AuthSymbolImage under this menu, inactive ones included, refilled by SetupSymbol.
	/// </summary>
	AuthSymbolImage[] authes;


	protected override void SetupMenu(bool isFirst)
	{
		var teamCount = 0;
		CharaParameter maxParam = new CharaParameter(), sumParam = new CharaParameter();
		var skills = new List<SkillID>();
		MemberData maxPower = null, maxDamage = null, maxDown = null;

		foreach(var m in SharedData.Members) {
			var power = m.Power;
			// Strict comparisons keep the earliest member on ties; maxPower is set by the first
			// member, while maxDamage and maxDown stay null unless some member has a value above
			// zero.
			var best = maxPower == null || power > maxPower.Power;
			if(best) {
				maxPower = m;
			}

			var goodBest = m.Data.history.maxDamage > 0 && (maxDamage == null || m.Data.history.maxDamage > maxDamage.Data.history.maxDamage);
			if(goodBest) {
				maxDamage = m;
			}

			var downBest = m.Data.history.downs > 0 && (maxDown == null || m.Data.history.downs > maxDown.Data.history.downs);
			if(downBest) {
				maxDown = m;
			}

			// Only first-team members count toward the maximums, sums, skills and teamCount.
			if(m.InFirstTeam) {
				maxParam.hp  = Mathf.Max(maxParam.hp, m.Computed.Health.MaxHP);
				maxParam.atk = Mathf.Max(maxParam.atk, m.Computed.Battle.ATK);
				maxParam.def = Mathf.Max(maxParam.def, m.Computed.Battle.DEF);
				maxParam.men = Mathf.Max(maxParam.men, m.Computed.Battle.MEN);

				sumParam.hp += m.Computed.Health.MaxHP;
				sumParam.atk += m.Computed.Battle.ATK;
				sumParam.def += m.Computed.Battle.DEF;
				sumParam.men += m.Computed.Battle.MEN;

				var skill = m.Computed.ActiveSkill;
				// A member with no active skill or with SkillID.none adds nothing to the bonus.
				if(skill.HasValue && skill.Value != SkillID.none) {
					skills.Add(skill.Value);
				}

				++teamCount;
			}
		}

		EvalMax(maxParam);
		EvalAverage(sumParam, teamCount);
		EvalBonus(skills);
		SetupRanking(maxPower, maxDamage, maxDown);
		SetupSymbol();

		foreach(var item in GetComponentsInChildren<SelectableItem>()) {
			item.RegisterListener(this);
		}
	}

	protected override void SelectFirst() {
		// Focus starts on the strongest-member card.
		maxPowerChara.GetComponent<SelectableItem>().DelaySelect();
	}

	void EvalMax(CharaParameter parameters)
	{
		maxHp.SetValue(parameters.hp);
		maxAtk.SetValue(parameters.atk);
		maxDef.SetValue(parameters.def);
		maxMen.SetValue(parameters.men);
	}

	void EvalAverage(CharaParameter parameters, int count)
	{
		// Each sum is divided by the first-team count; for example, max HP of 100, 80 and 60 gives
		// 240 / 3 = 80.
		avgHp.SetValue(parameters.hp / count);
		avgAtk.SetValue(parameters.atk / count);
		avgDef.SetValue(parameters.def / count);
		avgMen.SetValue(parameters.men / count);
	}

	void EvalBonus(List<SkillID> skills) {
		// とりあえず普通に検索ベース
		var buffs = new Dictionary<BuffKey, int>();
		// Every BuffKey starts at 0, so the lookups below never miss.
		foreach (BuffKey k in Enum.GetValues(typeof(BuffKey))) {
			buffs[k] = 0;
		}
		foreach(var skill in skills) {
			// 個人用のヤツはダメやぞ
			var passiveEffect = skill.GetPassiveTeamEffect();
			if(passiveEffect.HasValue && passiveEffect.Value.Item2) {
				// Only effects whose second item is true count; StackableBuff yields a set of keys
				// and one amount, which is added to each of those keys.
				var itemBuff = passiveEffect.Value.Item1.StackableBuff();
				if(itemBuff.HasValue) {
					var table = itemBuff.GetValueOrDefault();
					foreach(var b in table.Item1) {
						buffs[b] += table.Item2;
					}
				}
			}
		}

		// Positive, negative and zero rates all show a sign and a percent, so a rate of 0.15 shows
		// as +15% and zero shows as +0%.
		var format = "+#,0%;-#,0%;+0%";
		// The HP bonus label shows the motiv buff.
		bnsHp.SetValue(BattleMath.CalcBuffRate(buffs[BuffKey.motiv]).ToString(format));
		bnsAtk.SetValue(BattleMath.CalcBuffRate(buffs[BuffKey.atk]).ToString(format));
		bnsDef.SetValue(BattleMath.CalcBuffRate(buffs[BuffKey.def]).ToString(format));
		bnsMen.SetValue(BattleMath.CalcBuffRate(buffs[BuffKey.men]).ToString(format));
	}

	void SetupRanking(MemberData maxPower, MemberData maxDamage, MemberData maxDown) {
		var sprite = spriteMaterial.Apply(PartyColor.player);
		// maxDamage and maxDown may be null here when no member has a record.
		maxPowerChara.Setup(maxPower, sprite);
		maxDamageChara.Setup(maxDamage, sprite);
		maxDownChara.Setup(maxDown, sprite);
	}

	void SetupSymbol() {
		authes = GetComponentsInChildren<AuthSymbolImage>(true);
		foreach(var org in authes) {
			org.Setup();
		}
		treePhase.Setup();
		prison.Setup();
		wall.Setup();
		deadSoul.Setup();
	}

	public override bool UpdateInput()
	{
		// これ揃えてほしい・・・
		if(FluffyInput.IsDown(CButton.OK)) {
			ParentMenu.BackToMainMenu();
			return true;
		}
		return false;
	}

#region guide
	// SelectItemのマウスオーバーによる説明書き換えするメニュー
	public void OnSelect(SelectableItem item, bool isSelect)
	{
		// Deselect is ignored, so the last help text stays until another item gains focus.
		if(!isSelect) {
			return;
		}

		var go = item.gameObject;
		if(treePhase.gameObject == go) {
			ShortHelp = treePhase.ShortHelp;
		} else if(prison.gameObject == go) {
			ShortHelp = prison.ShortHelp;
		} else if(wall.gameObject == go) {
			ShortHelp = wall.ShortHelp;
		} else if(deadSoul.gameObject == go) {
			ShortHelp = deadSoul.ShortHelp;
		} else if(maxPowerChara.gameObject == go) {
			ShortHelp = "パーティー内で一番強いキャラ";
		} else if(maxDamageChara.gameObject == go) {
			ShortHelp = "パーティー内で一番大きいダメージを出したキャラ";
		} else if(maxDownChara.gameObject == go) {
			ShortHelp = "パーティー内で一番たおれちゃったキャラ";
		} else if(item.TryGetComponent<AuthSymbolImage>(out var symbol)) {
			ShortHelp = symbol.ShortHelp;
		}

		ParentMenu.UpdateGuide();
	}

	// MenuGuide.IGuideDataSource
	public string ShortHelp { get; private set; }
	// 上書きする操作ガイドある？
	public string Guide(CButton button) {
		return null;
	}
#endregion

}
