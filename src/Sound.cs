/*
 * Plays music and effects from clips that are found by name in an inspector SoundInfo list and
 * loaded from Resources. SoundChannelBGM holds one track at a time and, in a coroutine, fades out,
 * stops, then loads the next clip, while SoundChannelSE caches clips and plays one-shots under
 * overlap and rate limits.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
public class SoundInfo
{
	public string name = null!;
	[Path] public string file = null!;
	public bool isLoop;

	/// <summary>
	/// Resources paths omit the extension, so bgm/title.ogg becomes bgm/title, and a file with no
	/// extension is returned unchanged.
	/// </summary>
	public string? AssetName
	{
		get
		{
			var ext = Path.GetExtension(file);
			if (string.IsNullOrEmpty(ext)) {
				return file;
			}
			return file.Replace(ext, string.Empty);
		}
	}

	public bool Valid { get => file != ""; }
}

public class ClipCache
{
	public AudioClip? clip;
	public bool isLoop;
}

[RequireComponent(typeof(AudioSource))]
public class SoundChannel : MonoBehaviour
{
	AudioSource? _audioSource;
	protected AudioSource AudioSource {
		get {
			if(_audioSource == null) {
				_audioSource = GetComponent<AudioSource>();
			}
			return _audioSource;
		}
	}
	[SerializeField]
	protected List<SoundInfo> infos = new();
	public bool Mute { get => AudioSource.mute; set => AudioSource.mute = value; }
	public bool HasClip(string name) => TryGetInfo(name) != null;
	protected SoundInfo? TryGetInfo(string name)
	{
		// Find returns the first entry with the name, so later duplicates are ignored, and an
		// entry with an empty file counts as absent.
		var info = infos.Find((m) => m.name == name);
		if (info == null) return null;
		if (!info.Valid) return null;
		return info;
	}
}
//-----------------------------------------------------------
public class SoundChannelBGM : SoundChannel
{
	Coroutine? switchRoutine = null;
	public string? PlayingName { get; private set; }

	(SoundInfo?, AudioClip?) loadedBGM = (null, null);

	float _volume = 1f;
	public float Volume { get => _volume; set {
		_volume = value;
		// During FadeOut only the stored value changes, so the fade is not undone; SwitchClip
		// applies it once the new clip is ready.
		if (!isFadingOut) AudioSource.volume = value;
	} }
	public bool IsPlaying { get => AudioSource.isPlaying; }

	public void Play(string? name, float fade_sec = 0)
	{
		// Repeating the current name does nothing, including calling Stop twice; PlayingName
		// changes at once, before the clip loads.
		if (PlayingName == name) return;
		if (switchRoutine != null) {
			StopCoroutine(switchRoutine);
			switchRoutine = null;
		}
		PlayingName = name;
		switchRoutine = StartCoroutine(SwitchClip(name, fade_sec));
	}

	public void Load(string name) => StartCoroutine(LoadClip(name));

	public void Stop(float fade_sec = 0) => Play(null, fade_sec);

	IEnumerator SwitchClip(string? name, float fadeout_sec = 0)
	{
		// 現在の曲を止めて
		yield return FadeOut(fadeout_sec);
		AudioSource.Stop();
		// 新しい曲を読み込んで（曲切り替えの場合）
		if (name == null) yield break;

		yield return LoadClip(name);
		// An unknown name or a failed load leaves the channel silent while PlayingName still holds
		// that name.
		if (loadedBGM.Item2 == null) yield break;

		AudioSource.volume = Volume;
		AudioSource.loop = loadedBGM.Item1!.isLoop;
		AudioSource.clip = loadedBGM.Item2;
		yield return null;
		// 演奏する
		AudioSource.Play();
		loadedBGM = (null, null);
	}

	IEnumerator LoadClip(string name)
	{
		// 既にロード済みならスキップする
		if (loadedBGM.Item1 != null && loadedBGM.Item1.name == name) yield break;

		var info = TryGetInfo(name);
		if (info == null)
		{
			loadedBGM = (null, null);
			yield break;
		}
		var req = Resources.LoadAsync(info.AssetName!);
		yield return new WaitUntil(() => req.isDone);

		loadedBGM = (info, req.asset as AudioClip);
	}

	bool isFadingOut = false;
	IEnumerator FadeOut(float fade_sec = 0)
	{
		isFadingOut = true;
		if (fade_sec > 0)
		{
			while (AudioSource.volume != 0)
			{
				// Each frame moves by deltaTime / fade_sec, so with fade_sec 2 and deltaTime 0.02
				// full volume drops 0.01 per frame and reaches 0 after 100 frames.
				AudioSource.volume = Mathf.MoveTowards(AudioSource.volume, 0, Time.deltaTime / fade_sec);
				yield return null;
			}
		}
		AudioSource.volume = 0;
		isFadingOut = false;
	}
}
//-----------------------------------------------------------
public class SoundChannelSE : SoundChannel
{
	Dictionary<string, ClipCache> caches = new();
	[SerializeField] bool overringable = true;
	[SerializeField] int minSpanFrame = 0;
	
	public float Volume { get; set; }

	public void LoadAll()
	{
		StartCoroutine(LoadAllSe());
	}
	IEnumerator LoadAllSe()
	{
		foreach (var info in infos)
		{
			if (caches.ContainsKey(info.name)) continue;
			Load(info);
			yield return null;
		}
	}

	float ringVolume = 0f;
	float t0 = 0;
	public void Play(string name, float volume, float pan)
	{
		// A new sound may cut in when its volume is at least ringVolume minus 0.1: after 0.8, a
		// call at 0.75 plays, but one at 0.6 waits for silence.
		if (overringable && ringVolume - volume <= 0.1f) {}
		else if (AudioSource.isPlaying) return;

		if (AudioSource.isPlaying && minSpanFrame > 0) {
			var t = Time.time;
			var s = t - t0;
			t0 = t;
			// With fixedDeltaTime 0.02 and minSpanFrame 3, a call within 0.06 s of the previous
			// call made while playing is dropped.
			if(s <= Time.fixedDeltaTime * minSpanFrame) {
				return;
			}
		}

		var clip = GetClip(name);
		if (!clip) return;

		AudioSource.Stop();
		ringVolume = volume;
		AudioSource.panStereo = pan;
		AudioSource.PlayOneShot(clip, ringVolume * Volume);
	}

	AudioClip? GetClip(string name)
	{
		if (caches.TryGetValue(name, out var value)) {
			return value.clip;
		}
		var info = TryGetInfo(name);
		if (info == null) return null;
		return Load(info);
	}

	AudioClip Load(SoundInfo? info)
	{
		var clip = (AudioClip?)(Resources.Load(info!.AssetName!, typeof(AudioClip)));
		// A missing asset caches a null clip, so later plays of that name return early without
		// retrying.
		caches.Add(info.name, new ClipCache { clip = clip, isLoop = info.isLoop });
		return clip!;
	}

	public void Stop()
	{
		AudioSource.Stop();
	}
}
