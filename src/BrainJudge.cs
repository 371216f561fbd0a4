/*
 * Collects one think's decisions: next state, move and action directions, and extra data, with
 * null meaning no decision.
 */
using UnityEngine;

public partial class BrainJudge
{
	public BattleCharaState? next;
	public Vector2? moveDir;
	public Vector2? actionDir;
	public IData data;

    public interface IData { }

    public void Clear()
    {
        next = null;
        moveDir = null;
        actionDir = null;
        data = null;
    }

    public bool SetMoveDir(Vector2 diff, float threshold = 0.9f)
    {
        // The threshold applies to the squared length: (0.6, 0.6) gives 0.72, under the 0.9
        // default, so it is ignored.
        if (diff.sqrMagnitude <= threshold)
        {
            return false;
        }
        moveDir = diff.normalized;
        return true;
    }

    public void SetActionDir(Vector2 direction)
    {
        actionDir = direction;
    }

    public bool SetNext(IMember self, BattleCharaState next)
    {
        if (self.State == next)
        {
            return false;
        }
        this.next = next;
        return true;
    }
}
