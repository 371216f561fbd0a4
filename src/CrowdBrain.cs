/*
 * Steers a crowd member on each call by blending up to six weighted direction vectors into a
 * weighted average that is passed to judge.SetMoveDir. The six are team alignment, pull toward the
 * team centre, push from the nearest member, target approach or retreat, formation slot and
 * current heading. Any evaluator can return null to opt out. The battle evaluator also sets the
 * action direction and may switch judge.next to Attack or Search, and it alone uses coolFrame to
 * pace the fall back to searching. ThinkImpl always returns true.
 */
using UnityEngine;

/// <summary>
/// 群集思考の Brain クラスです。
/// </summary>
public class CrowdBrain : Brain
{
    /// <summary>
    /// 方向ベクトルと重み付けのペアです。
    /// </summary>
    public struct WeightVec
    {
        public Vector2 vec;
        public float w;

        public WeightVec(Vector2 vec, float w)
        {
            this.vec = vec;
            this.w = w;
        }
    }

    /// <summary>
    /// 待ちフレームです。
    /// </summary>
    int coolFrame = 60;

    /// <summary>
    /// 受付状態です。
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
        BattleCharaState.Attack,
    };

    // Brain の実装です。
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // 各ベクトルを取る。
        WeightVec?[] list = new WeightVec?[] {
            // 進行方向
            EvalAlignmentVector(self),
            // 引力
            EvalCohesionVector(self),
            // 排除
            EvalSeparationVector(self),
            // 攻撃
            EvalBattleVector(self, judge),
            // 陣形
            EvalFormationVector(self),
            // 慣性
            EvalInertiaVector(self),
        };

        // 集計
        Vector2 vec = Vector2.zero;
        float sumW = 0f;
        foreach (WeightVec? item in list)
        {
            if (item.HasValue)
            {
                // Each weight scales its vector and is added to the divisor, giving a weighted
                // mean: alignment (1,0) at weight 1 plus cohesion (0,3) at weight 3 sums to (1,9),
                // and dividing by 4 gives (0.25, 2.25).
                vec += item.Value.vec * item.Value.w;
                sumW += item.Value.w;
            }
        }

        // 重みの合計で正規化する。
        vec /= sumW;

        // ベクトルを正規化し、ターゲット座標を決めてから、移動開始指令（移動先・速度）を出す
        judge.SetMoveDir(vec);
        return true;
    }

    /// <summary>
    /// 進行方向の整列を求めます。
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalAlignmentVector(IMember self)
    {
        if (self.Role == MemberRole.master)
            return null;
        return new WeightVec(self.Team.AlignmentVector, 1f);
    }

    /// <summary>
    /// 仲間の密集を求めます。
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalCohesionVector(IMember self)
    {
        if (self.Role == MemberRole.master)
            return null;
        Vector2 vec = self.Team.CenterPosition - self.Position;
        // The pull is capped at length 5 before weight 3 is applied: an offset of (6,8), length
        // 10, becomes (3,4).
        if (vec.sqrMagnitude > 5 * 5)
            vec = vec.normalized * 5;   // 遠すぎるときは 5 にする。
        return new WeightVec(vec, 3);
    }

    /// <summary>
    /// 近い仲間からの分離を求めます。
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalSeparationVector(IMember self)
    {
        if (self.Role == MemberRole.master)
            return null;
        IMember near = self.Eye.NearestMember();
        if (near == null)
            return null;

        // 仲間が近づきすぎるとUターンするようにしたい。
        Vector2 delta = self.Position - near.Position;
        // Distance is floored at 0.1 so overlapping members do not divide by zero, and the weight
        // grows inversely with it: BodySize 2 at distance 4 gives 20*2/4 = 10, and at 0.1 it gives
        // 400, which outweighs everything else.
        float dist = Mathf.Max(0.1f, delta.magnitude);
        float w = 20f * self.BodySize / dist;

        return new WeightVec(delta / dist, w); // 方向を正規化する。
    }

    /// <summary>
    /// 戦闘関係を判定する
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <param name="judge">切り替わる判定者</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalBattleVector(IMember self, BrainJudge judge)
    {
        // BattleState でなければ判定を遠慮する。
        if (self.State != BattleCharaState.Ready && self.State != BattleCharaState.Attack)
            return null;
        if (self.Weapon.Type == WeaponType.rodC)
            return null;

        coolFrame--;

        // ターゲットを選択する。
        IMember target = null;
        // The Eye queries set sgn, and the branches below read it this way: 0 means the target is
        // within range, positive means beyond it and negative means too close.
        int sgn = 0;
        // The base weight of 25 is divided by 10 under the formation order and again with the
        // escaping skill, so both together give 0.25.
        float w = 25f;

        if (self.Team.OrderCmd == BattleCommand.formation)
            w /= 10f;    // フォーメーション中は落ち着く
        if (self.HasSkill(SkillID.escaping))
            w /= 10f;    // 逃げ足のみで逃げなくなった人は落ち着く

        // 射程に近すぎるヤツ：強いヤツ優先
        if (target == null && self.Team.OrderCmd == BattleCommand.target)
            (target, sgn) = self.Eye.Strongest(self.Weapon.Range);

        // 射程に入っているか、近づくヤツ
        if (target == null)
            (target, sgn) = self.Eye.NearestInRange(self.Weapon.Range);

        // 見えてない…
        if (target == null)
        {
            // 突撃中は最寄りの敵へ向かう
            if (self.Team.OrderCmd == BattleCommand.charge)
            {
                target = self.Eye.NearestEnemy();
                if (target != null)
                    return new WeightVec(target.Position - self.Position, w);
            }

            // 移動してなかったら探す
            if (coolFrame <= 0 && self.State != BattleCharaState.Attack)
            {
                // If no target has been seen for 60 counted calls and the member is not attacking,
                // it drops back to Search; the reset makes this happen at most once per 60 calls.
                judge.next = BattleCharaState.Search;
                coolFrame = 60;
            }
            return null;
        }

        // ターゲットに対するベクトルを作る。
        Vector2 vec = target.Position - self.Position;

        // イベントに出てくる敵は行動が違う
        if (!self.OrgData.Race.IsChara())
        {
            // Members that are not characters replace the target vector with a random direction of
            // length Range.E and count as in range, so they attack toward a random point.
            float rad = Util.Rand(0, 360) * Mathf.Deg2Rad;
            vec = new Vector2(self.Weapon.Range.E * Mathf.Cos(rad), self.Weapon.Range.E * Mathf.Sin(rad));
            sgn = 0;
        }

        judge.SetActionDir(vec);
        coolFrame = 60;

        // 射程に入ってたら攻撃を優先する。
        if (sgn == 0)
        {
            if (self.Weapon.IsAttackable && self.State == BattleCharaState.Ready)
                judge.next = BattleCharaState.Attack;
            return null;
        }

        // 射程外なら射程に入るように進む。射程に近すぎる場合はそれから少し遠ざかる。
        float d = Mathf.Max(0.1f, vec.magnitude);
        // Scaling by (d - E)/d keeps only the gap beyond range: at distance 10 with Range.E 6 the
        // factor is 0.4, a move of length 4. The Range.S branch works the same way and turns the
        // vector away from the target when d is below S.
        if (sgn > 0)
        {
            // 射程に近いとき、射程に入るように接近する。
            vec *= (d - self.Weapon.Range.E) / d;
            if (self.Team.OrderCmd == BattleCommand.escape)
                vec *= -1f; // 敵から逃げて離れる
        }
        else
            // 射程に近すぎるとき、少し遠ざかる。
            vec *= (d - self.Weapon.Range.S) / d;

        return new WeightVec(vec, w);
    }

    /// <summary>
    /// 陣形に入ることを求めます。
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalFormationVector(IMember self)
    {
        // Formation pull needs a master, a formation other than random and an assigned slot; the
        // goal is the master's position plus the slot's integer offset.
        if (self.Team.Master == null || self.Team.Formation == Formation.random || self.FormPos == null)
            return null;

        // 各自が陣形に合わせた位置へ移動する。
        Vector2 vec = self.Team.Master.Position + (Vector2)(Vector2Int)self.FormPos.offset - self.Position;

        // 視界以内にいればよし。また、視界に近い人は無視する。
        float d = 16 * 16 / self.Physical.EyeRange;
        switch (self.Team.OrderCmd)
        {
            case BattleCommand.formation:
                // 陣形タイムでは各自が陣形に合わせた位置へ直ちに移動する。
                d *= 2;
                break;
            case BattleCommand.target:
            case BattleCommand.escape:
                return null;
        }

        return new WeightVec(vec, d);
    }

    /// <summary>
    /// 現在の移動方向を求めます。
    /// </summary>
    /// <param name="self">ブレイン主</param>
    /// <returns>方向ベクトルと重み付け</returns>
    WeightVec? EvalInertiaVector(IMember self)
    {
        // This is the only evaluator that never returns null, so its weight of 0.1 keeps sumW
        // above zero and the division in ThinkImpl defined.
        return new WeightVec(self.Dir2, 0.1f);
    }
}
