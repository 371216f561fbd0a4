/*
 * Asks the battle navigator to skip the result and returns no coroutine.
 */
using System.Collections;

class SystemSkipResultCmd: EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		BattleEngine.navi.SkipResult();
		return null;
	}
}
