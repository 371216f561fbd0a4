/*
 * Clears the curtain over 0.5 s, then waits one more second.
 */
using System.Collections;
using UnityEngine;

class SystemTalkCurtainEndCmd:EventCmd
{
	public override IEnumerator Execute(bool skip = false)
	{
		yield return BattleEngine.ui.SetCurtainFade(null, 0.5f);
		yield return new WaitForSeconds(1f);
	}
}
