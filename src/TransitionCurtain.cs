/*
 * Covers scene changes with a persistent curtain. StartTransition refuses to start while a run is
 * active, then runs a coroutine that does the work in order: it locks input, tints the curtain and
 * picks its rule texture, then fades the curtain in. Next it loads the scene asynchronously,
 * unloads unused assets and forces a GC. It then waits briefly, fades out and unlocks input.
 * NewSingleton creates the single instance from a Resources prefab and keeps it alive across scene
 * loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class TransitionCurtain : SingletonMonoBehaviour<TransitionCurtain>
{
	[SerializeField] Color color = Color.black;
	[SerializeField] Texture2D rule;
	[SerializeField] Texture2D warpRule;

	bool m_IsRunning;
	public bool IsRunning { get { return m_IsRunning; } }

	//--------------------------------------------------------------------------------
	// インスタンス
	//--------------------------------------------------------------------------------
	internal static void NewSingleton()
	{
		// Returns early when an instance already exists, so repeated calls never create a second
		// curtain.
		if (SingletonMonoBehaviour<TransitionCurtain>.instance != null) { return; }
		Instantiate(Resources.Load("prefabs/Curtain Canvas"));
		// The curtain must survive the scene load that its own coroutine triggers; otherwise the
		// fade-out and the input release after the load would never run.
		DontDestroyOnLoad(SingletonMonoBehaviour<TransitionCurtain>.Instance.gameObject);
	}

	//--------------------------------------------------------------------------------
	// SetColor
	//--------------------------------------------------------------------------------
	public void SetCurtainColor(Color? tintColor = null, Texture2D rule = null)
	{
		var image = GetComponentInChildren<Graphic>();
		var fader = GetComponentInChildren<ImageFader>();
		// If either child component is missing, the call changes nothing.
		if (image == null || fader == null) { return; }

		// Null arguments fall back to the serialized color and rule, so a call with no arguments
		// restores the defaults.
		image.color = tintColor ?? color;
		fader.SetRule(rule ?? this.rule);
	}

	//--------------------------------------------------------------------------------
	// TransitionStart
	//--------------------------------------------------------------------------------
	public void StartTransition(string scene, Transition transition = Transition.Default)
	{
		// A request made while a transition is running is dropped, not queued; the flag clears
		// only at the end of the coroutine.
		if (m_IsRunning) { return; }
		m_IsRunning = true;
		StartCoroutine(TransitionCoroutine(scene, transition));
	}

	//--------------------------------------------------------------------------------
	// コルーチン
	//--------------------------------------------------------------------------------
	IEnumerator TransitionCoroutine(string scene_name, Transition transition)
	{
		// ユーザ入力ロック
		// ポーズ画面中に、ボタンを押してシーン遷移すると、ポーズ解除したときに２回ポーズ押し判定になってしまい、ポーズが再表示されてしまう。それを防止。
		FluffyInput.Lock();

		// 背景色
		switch (transition)
		{
			// Any transition value not listed here leaves the curtain's current color and rule
			// unchanged.
			case Transition.Default: { SetCurtainColor(); } break;
			case Transition.Black:   { SetCurtainColor(tintColor: Color.black); } break;
			case Transition.Warp:    { SetCurtainColor(tintColor: Color.white, rule: warpRule); } break;
		}

		// ループ
		var fader = GetComponentInChildren<ImageFader>();
		var group = fader.GetComponent<Graphic>();
		// Making the curtain a raycast target blocks clicks on the UI underneath until it is
		// turned off after the fade-out.
		group.raycastTarget = true;
		yield return fader.FadeIn(0.5f);

		// 通常遷移の場合だけちょっと余韻入れる
		if (transition == Transition.Default) { yield return new WaitForSeconds(0.4f); }

		// 同期処理にすると、次シーンがロードされるまでループアニメが固まってカーテンの動作がぎこちなくなるので非同期ロードにしてる。
		yield return SceneManager.LoadSceneAsync(scene_name);

		// その後強制GC
		Resources.UnloadUnusedAssets();
		GC.Collect();

		// 次シーン側の準備時間に設ける。ロード終わった直後に解除するとカメラやUIの更新タイミングによってちらつくと思われる。
		yield return new WaitForSeconds(0.03f);

		// フェードアウト
		yield return fader.FadeOut(0.5f);

		// ユーザ入力アンロック
		FluffyInput.Release();
		group.raycastTarget = false;
		m_IsRunning = false;
	}
}
