/*
 * Puts every IEventChara in the controller's character list and in the NPC team's list into the
 * Stop action, leaving other characters alone.
 */
using System.Collections;

class SystemStopAllCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip)
	{
		foreach (var y in BattleEngine.ctrl.AllCharas)
		{
			if (y is IEventChara memC) { memC.SetEventAction(CharaAction.Stop); }
		}
		foreach (var y in BattleEngine.ctrl.NpcTeam.AllCharas)
		{
			if (y is IEventChara memC) { memC.SetEventAction(CharaAction.Stop); }
		}
		return null;
	}
}
