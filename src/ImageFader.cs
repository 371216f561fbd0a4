/*
 * Drives a rule-texture fade on the attached Graphic's material. The rule texture goes into
 * "_RuleTex", and a progress value from 0 to 1 goes into "_FadeProgress". FadeIn and FadeOut
 * return coroutines that move progress linearly over the given seconds. LateUpdate pushes progress
 * to the material only when it changed since the last push.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class ImageFader : MonoBehaviour
{
	[SerializeField]
	private Texture2D fadeRule = null;

	[SerializeField]
	private float fadeProgress = 0f;

	/// <summary>
	/// Starts at a value progress never takes, so the first LateUpdate always writes.
	/// </summary>
	private float prev = -999f;

	private Graphic image = null;

	public float Progress{
		set{ fadeProgress = value; }
		get{ return fadeProgress; }
	}

	public Color Color
	{
		set{ image.color = value; }
		get{ return image.color; }
	}

	private void Start()
	{
		SetRule(fadeRule);
		FadeImage(0f);
	}

	public void SetRule(Texture2D rule)
	{
		fadeRule = rule;
		// The Graphic is cached here, so Color and LateUpdate rely on Start or SetRule having run.
		image = GetComponent<Graphic>();
		image.material.SetTexture("_RuleTex", rule);
	}

	public IEnumerator FadeIn(float speed_sec = 2f)
	{
		FadeImage(0f);
		return PlayFade(0f, 1f, speed_sec);
	}

	public IEnumerator FadeOut(float speed_sec = 2f)
	{
		FadeImage(1f);
		return PlayFade(1f, 0f, speed_sec);
	}

	private IEnumerator PlayFade(float start, float end, float speed_sec)
	{
		float v = start;
		// Rate per second; fading 0 to 1 over 2 s gives 0.5 per second. MoveTowards lands exactly
		// on end, so the loop terminates.
		float step = Mathf.Abs(start - end) / speed_sec;
		while( v != end ) {
			v = Mathf.MoveTowards(v, end, Time.deltaTime * step);
			FadeImage(v);
			yield return null;
		}
	}

	private void FadeImage(float value)
	{
		fadeProgress = value;
	}

	private void LateUpdate()
	{
		if (prev != fadeProgress)
		{
			image.material.SetFloat("_FadeProgress", fadeProgress);
			prev = fadeProgress;
		}
	}
}
