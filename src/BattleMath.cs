/*
 * Static battle formulas: HP change, fall damage, status infliction, level growth, joining and
 * scouting chances, team power, knockback, near-death rating, buffs, command flash and a sight
 * check. Randomness comes from Util.RandRatio and Util.RandBool. CorrectDamage spreads a value
 * randomly and never returns less than 1, and VsParam bends a base probability by comparing two
 * parameters. Members are read through IMember, and the class keeps no mutable state.
 */
using UnityEngine;

public static class BattleMath
{
	public const float deadSec = 45;
	/// <summary>
	/// With deadSec 45, margin is 33.75 s and deadMargin is 11.25 s of remaining time. These are
	/// NearDead's thresholds.
	/// </summary>
	const float margin = deadSec / 4 * 3;
	const float deadMargin = deadSec / 4 * 1;

	public const float comeBackSec = 2;

	/// <summary>
	/// Hp増減を計算する
	/// </summary>
	public static int CalcDamage(Damage damage, IMember receiver)
	{
		// A positive Hp is damage, a negative one is healing, and no value means no HP change.
		if (!damage.Hp.HasValue)
		{
			return 0;
		}

		int value = damage.Hp.Value;

		// 無敵
		if (value > 0 && receiver.HasStatusEffects(StatusEffects.Invincible))
		{
			return 0;
		}

		// 固定ダメージ
		if (damage.Attr == AttackAttribute.constant)
		{
			return value;
		}

		// HP回復
		if (value < 0)
		{
			// 魔法ダメージは自身には効かない
			if (damage.Owner == receiver && damage.Attr == AttackAttribute.magic)
			{
				return 0;
			}
			// Healing is cut to 75% and spread by ±30%: Hp -40 becomes 30 and returns between -21
			// and -39. Because of CorrectDamage, any heal is at least 1.
			return -CorrectDamage(-value * 0.75f, 0.3f);
		}

		// ダメージ計算
		int receiverParam = (damage.Attr == AttackAttribute.phycis) ? receiver.Battle.DEF : receiver.Battle.MEN;
		// Physical attacks use DEF and others use MEN. Half the defence is subtracted, then the
		// result is halved: value 50 against DEF 20 gives 20. A critical hit gives max(25, 40) =
		// 40.
		float dmg = (value - receiverParam / 2f) / 2;
		if (damage.IsCritical)
		{
			dmg = Mathf.Max(value / 2f, dmg * 2);
		}

		// スタミナ補正
		var rate1 = Mathf.Lerp(1, 0.75f, receiver.Team.Stamina);
		// フォーメーション補正
		if (receiver.FormPos != null)
		{
			rate1 *= (1 - (float)receiver.FormPos.defEffect / 4);
		}
		dmg *= rate1;

		int resultDmg = 0;

		// A null owner counts as having no wildAtk, so the spread stays ±10% instead of ±50%.
		if (damage.Owner?.HasSkill(SkillID.wildAtk) ?? false)
		{
			resultDmg = CorrectDamage(dmg, 0.5f);
		}
		else
		{
			// Because CorrectDamage never returns below 1, any hit reaching this point deals at
			// least 1, even when defence exceeds the attack value.
			resultDmg = CorrectDamage(dmg, 0.1f);
		}

		// guard10 only cancels damage of 1 to 10. Larger hits pass through unchanged.
		if (resultDmg > 0 && resultDmg <= 10)
		{
			if (receiver.HasSkill(SkillID.guard10))
			{
				return 0;
			}
		}

		return resultDmg;
	}
	/// <summary>
	/// 落下によるダメージ
	/// </summary>
	public static int CalcFallDamage(IMember receiver)
	{
		// 浮遊キャラは落下ダメージを無効
		if (receiver.Physical.MoveType == MoveType.floating)
		{
			return 0;
		}
		// 重さと最大体力の積を25で割った値(上限100)をダメージとする
		return CorrectDamage(Mathf.Min(100, Mathf.CeilToInt(receiver.Physical.Weight * receiver.Health.MaxHP / 25)), 0.1f);
	}
	/// <summary>
	/// With r = Util.RandRatio(), the multiplier is 1 + range*(2r - 1), so r at 0 or 1 gives the
	/// -range or +range extreme. The result is floored and raised to at least 1.
	/// </summary>
	private static int CorrectDamage(float value, float range) => Mathf.Max(1, Mathf.FloorToInt(value * (1 + range * (2 * Util.RandRatio() - 1))));

	/// <summary>
	/// 状態異常付与の可否を決める
	/// </summary>
	public static bool JudgeBadStatusEffect(Damage damage, IMember receiver)
	{
		// 状態異常なし
		if (damage.Status == null)
		{
			return false;
		}

		var status = damage.Status.Value;

		// スキル無効化
		var skills = status.GuardSkills();
		// 無効スキルを持っているとき
		if (skills != null && skills.Exists(skill => receiver.HasSkill(skill)))
		{
			return false;
		}
		// master: 固有キャラはダウン系・ウイルスを無効
		if (status.IsDown() || status == StatusEffects.virus)
		{
			if (receiver.Role == MemberRole.master && receiver.OrgData.unique != 0)
			{
				return false;
			}
		}
		// 以降: キャラ以外は状態異常を受けない
		if (!receiver.OrgData.Race.IsChara())
		{
			return false;
		}

		// 状態異常付与逆判定
		float? rate = status.Rate();
		if (rate != null)
		{
			// 受け手状態補正
			if (receiver.HasSkill(SkillID.unimmunity))
			{
				rate *= 1.5f;
			}
			if (receiver.HasSkill(SkillID.immunity))
			{
				rate /= 4f;
			}
			if (damage.IsCritical)
			{
				rate *= 2;
			}
			// A receiver MEN higher than the attacker's lowers the chance, and a lower one raises
			// it.
			if (!VsParam(rate.Value, receiver.Battle.MEN, damage.Owner.Battle.MEN))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// レベルアップの可否を判定する
	/// </summary>
	public static bool TryGrow(in CharaData originData, float growLevel, out CharaData newData)
	{
		newData = originData;
		if (growLevel <= 0)
		{
			return false;
		}

		// 主人公の序盤は成長率保障
		if (originData.id != 0 || originData.level >= 3)
		{
			// 成長確率の計算
			float DiceRate(float growLevel, int level)
			{
				float growDiff = growLevel - level;
				// With growLevel 12 at level 10, diff is 2, fallRate is min(0.95, 0.5) = 0.5, and
				// the level factor 1 - 0.025*2 = 0.95 gives 0.475. A diff of -1 gives 0.1/3. Below
				// level 8 the factor exceeds 1, and from level 48 it reaches 0.
				float fallRate = (growDiff < 0) ? 0.1f / (1 - 2 * growDiff) : Mathf.Min(0.95f, 0.1f + 0.2f * growDiff);
				return fallRate * (1 - 0.025f * Mathf.Min(40, level - 8));
			}
			float rate = DiceRate(growLevel, originData.level);

			// 主人公成長率補正
			if (originData.id == 0)
			{
				rate *= 1.1f;
			}

			// 1レベル目のキャラは必ず成長する
			if (originData.level <= 10)
			{
				// Up to level 10 the chance is at least 1/level, so a level 1 character always
				// grows.
				rate = Mathf.Max(rate, 1f / originData.level);
			}

			Debug.Log($"{originData.name}.{originData.level}: {growLevel} -> {100 * rate:F2}%");
			// A rate of 1 or more skips the roll entirely.
			if (rate < 1f)
			{
				if (rate < Util.RandRatio())
				{
					return false;
				}
			}
		}
		Grow(ref newData, 0.2f);
		return true;
	}
	public static void Grow(this ref CharaData originData, float randRange = 0.2f)
	{
		var gene = originData.gene;
		// マニシーク成長補正
		if (originData.item.PlusBonus() is CharaParameter bonus)
		{
			gene += bonus.ToCenti();
		}

		// The rate rises with level: level 16 gives 1.0. rand is drawn once, so the lambda returns
		// the same factor for every value it is asked for in this call.
		float rate = 0.5f + originData.level / 32f;
		float rand = 1 - 2 * Util.RandRatio();
		CharaParameter param = gene.Multiply(() => rate * (1 + randRange * rand)).ToParameter();
		// 成長しないとき、最低限のHP成長を保証する
		if (param.hp == 0 && param.atk == 0 && param.def == 0 && param.men == 0)
		{
			// When every stat rounds to zero, at least one HP is added. The level still rises by
			// one.
			param.hp = 1;
		}

		originData.param += param;
		originData.level++;
	}

	/// <summary>
	/// メインキャラクターのパーティー加入を判定する
	/// </summary>
	public static bool TryJoin(in CharaData originData, int teamCount)
	{
		if (!originData.Race.IsChara())
		{
			return false;
		}
		// The first argument falls by one per team member from 64, with a floor of 32.
		return Util.RandBool(Mathf.Max(32, 64 - teamCount), 256);
	}
	/// <summary>
	/// スカウトを判定する
	/// </summary>
	public static bool TryScout(IMember target, IMember talker)
	{
		// Only scoutable members whose state is not alive can be scouted.
		if (!target.IsScoutable() || target.State.IsAlive())
		{
			return false;
		}
		// 敵チームのキャラが加入できない状況のとき
		if (target.Team.PartyColor == PartyColor.enemy
			&& !FluffySession.IsBattlePartyJoinable())
		{
			return false;
		}
		return VsParam(0.3f, target.Battle.MEN, talker.Battle.MEN, 0.5f);
	}
	/// <summary>
	/// チーム評価値の計算
	/// </summary>
	/// <remarks>
	/// SIM集計と同じ評価値計算
	/// </remarks>
	public static int CalcPower(in CharaData data)
	{
		CharaRace race = data.Race;

		if (!race.IsChara())
		{
			return 0;
		}

		WeaponType weapon = race.Weapon();
		float weaponRate = 0;
		if (weapon != WeaponType.none)
		{
			var range = weapon.Range();
			float coolTime = weapon.CoolTime() * race.WeaponTempo();

			// 武器資質
			weaponRate = weapon.Radius().v / coolTime * (2 + Mathf.Min(1, (range.e - range.s) / 25));
		}
		// HP、攻撃力、防御力と精神の大きい方+平均値/2
		return data.param.hp / 3 + Mathf.RoundToInt(data.param.atk * weaponRate) + (Mathf.Max(data.param.def, data.param.men) + ((data.param.def + data.param.men) / 2)) / 4;
	}
	/// <summary>
	/// のけぞり値の計算
	/// </summary>
	public static float? EvalKnockBack(int damageValue, Damage damage, IMember receiver)
	{
		if (damageValue <= 0)
		{
			return null;
		}

		// 固定体は無効
		if (receiver.HasSkill(SkillID.fixWeight) || receiver.Physical.MoveType == MoveType.fix)
		{
			return null;
		}
		if (!damage.IsCritical)
		{
			// A non-critical hit knocks back only if RandBool favours damage plus weight over the
			// receiver's weight. A critical hit always does.
			int damageWeight = Mathf.RoundToInt(damageValue + damage.Weight);
			int receiverValue = Mathf.RoundToInt(receiver.Physical.Weight);
			// 重さ比べに負けたときはのけぞらない
			if (!Util.RandBool(damageWeight, receiverValue))
			{
				return null;
			}
		}

		// ダメージと重さの差(上限15)
		float speed = 10f + Mathf.Clamp(damageValue - receiver.Physical.Weight, 0, 15);
		// 剛撃補正
		if (damage.Owner?.HasSkill(SkillID.hardback) ?? false)
		{
			speed *= 1.5f;
		}
		return speed;
	}
	/// <summary>
	/// ダウンから死亡までの危険度
	/// </summary>
	public static float NearDead(IMember target)
	{
		float value = NearDead(target.Health.DownSec);
		// サブキャラ保護
		if (target.IsUndeadable)
		{
			return Mathf.Clamp(value, 0, 0.5f);
		}
		else
		{
			return value;
		}
	}
	static float NearDead(float downSec)
	{
		if (downSec <= 0)
		{
			return 0;
		}

		// The rating is 0 until remaining time drops below 33.75 s. It rises linearly to 1 at
		// 11.25 s left and reaches 2 at 45 s down. Down for 22.5 s gives 1 - 11.25/22.5 = 0.5.
		var rest = deadSec - downSec;
		if (rest >= margin)
		{
			return 0;
		}

		if (rest >= deadMargin)
		{
			return 1 - (rest - deadMargin) / (margin - deadMargin);
		}

		return 1 + (deadMargin - rest) / deadMargin;
	}

	public static void ApplyBuff(ref int value, int level)
	{
		// The value is scaled by level/MaxTeam, so a level equal to FluffyApp.MaxTeam doubles it.
		// Negative levels cannot push it below zero.
		value = Mathf.RoundToInt(value * (1 + CalcBuffRate(level)));
		if (level < 0 && value < 0)
		{
			value = 0;
		}
	}
	public static float CalcBuffRate(int level) => 1f * level / FluffyApp.MaxTeam;

	/// <summary>
	/// コマンドのフラッシュ判定
	/// </summary>
	public static bool TryFlashCommand(IMember owner, BattleCommand command, int flashedCount)
	{
		if (!owner.Team.IsFlashable)
		{
			return false;
		}

		int? level = command.FlashLevel();
		if (level == null)
		{
			return false;
		}

		var team = owner.Team;
		int enemyLevel = BattleEngine.ctrl.OtherTeam(team.PartyColor).Level;
		float ratio = 0.25f;
		// The base chance is 25%. Each level above the enemy's removes 10 points, and each level
		// below removes only 2: diff 2 gives 0.05, diff -3 gives 0.19.
		int diff = level.Value - enemyLevel;
		if (diff == 0)
		{
			ratio = 0.25f;
		}
		else if (diff > 0)
		{
			ratio -= diff * 0.1f;
		}
		else
		{
			ratio -= Mathf.Abs(diff) * 0.02f;
		}

		// やる気補正
		ratio *= 1 - 0.25f * team.MotivRate;

		// フラッシュ済みの人数による補正
		if (flashedCount > 0)
		{
			// Each member already flashed removes another quarter, so four or more flashed members
			// make the ratio 0 or less and return false.
			ratio *= 1 - 0.25f * flashedCount;
		}

		if (ratio <= 0)
		{
			return false;
		}

		SingletonMonoBehaviour<DebugHud>.Instance.OutputTryFlash(owner, command, ratio);

		return ratio > Util.RandRatio();
	}
	/// <summary>
	/// チェック可能は視野判定
	/// </summary>
	/// <remarks>
	/// <list type="bullet">
	/// <item> 対象の中心が判定者より一定距離以上離れるチェックできない </item>
	/// <item> 対象の中心が判定者の視点方向と垂直に一定範囲外になるとチェックできない </item>
	/// </list>
	/// </remarks>
	public static bool IsCheckable(IMovable checker, IMovable target)
	{
		// チェックできる範囲
		int range = target.BodySize * 2 + checker.BodySize / 2;
		Vector2 toTarget = target.Position - checker.Position;
		float sqSight = toTarget.sqrMagnitude;
		if (sqSight > range * range)
		{
			return false;
		}
		float inner = toTarget.x * checker.Dir2.x + toTarget.y * checker.Dir2.y;
		// 内積に依る射影ベクトルが範囲内に収まっているか
		if (sqSight - inner * inner / checker.Dir2.sqrMagnitude > range * range)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// パラメータの対決判定
	/// </summary>
	public static bool VsParam(float rate, int receiver, int attacker, float range = 0.3f)
	{
		// The gap is normalised by the sum and clamped to -1..1. Receiver 30 against attacker 10
		// gives 20/41 ≈ 0.49, so a rate of 0.3 with range 0.3 becomes 0.3*(1 - 0.146) ≈ 0.256.
		float calcRate = rate * (1 - range * Mathf.Clamp((float)(receiver - attacker) / (1 + receiver + attacker), -1, 1));
		return Util.RandRatio() < calcRate;
	}
}
