/*
 * Selects a Selectable one frame later through a coroutine that yields a frame and then calls
 * Select.
 */
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Selectableに追加で使いたい機能を実装する。
/// 拡張メソッドはstaticでまとめる
/// </summary>
public static class SelectableExt
{
	/// <summary>
	/// 1フレーム後に選択対象に設定
	/// </summary>
	public static void DelaySelect(this Selectable s){
		// The coroutine runs on the Selectable, so its object must be active.
		s.StartCoroutine(DelaySelectImpl(s));
	}
	public static IEnumerator DelaySelectImpl(this Selectable s) {
		yield return null;
		s.Select();
	}

}
