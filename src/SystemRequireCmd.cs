/*
 * Hands args[1] to the environment's require override and returns no coroutine.
 */
using System.Collections;

class SystemRequireCmd:EventCmd,ISyncableEvent
{
	public override IEnumerator Execute(bool skip)
	{
		BattleEngine.env.OverwriteRequire(args[1]);
		return null;
	}
}
