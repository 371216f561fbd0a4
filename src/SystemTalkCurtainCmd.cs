/*
 * Fades to black over 0.5 s unless skipping, then builds the talk scene.
 */
using System.Collections;
using UnityEngine;

class SystemTalkCurtainCmd:EventCmd
{
	public override IEnumerator Execute(bool skip = false)
	{
		if (!skip)
		{
			yield return BattleEngine.ui.SetCurtainFade(Color.black, 0.5f);
		}
		SystemTalkEventCmd.Setup(args);
	}
}
