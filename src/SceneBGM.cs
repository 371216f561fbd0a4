/*
 * Starts the BGM whose enum name matches the inspector string, ignoring case.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneBGM : MonoBehaviour
{
	[SerializeField]
	string bgm = null!;

	void Start()
	{
		SoundPlayer.Play(Enum.Parse<BGM>(bgm, true));
	}
}
