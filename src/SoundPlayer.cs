/*
 * Static facade over a single persistent sound object holding one BGM channel and several SE
 * channels. Play, load and ring calls first create the object from the Resources prefab if it is
 * missing, while stop and query calls return quietly without it. Volumes come from system save
 * data and are reapplied whenever the save dispatcher reports a change.
 */
using UnityEngine;

public class SoundPlayer : SingletonMonoBehaviour<SoundPlayer>, ISystemSaveDataListener
{
    [SerializeField] private float bgmRate = 0.8f;
    [SerializeField] private SoundChannelBGM BGM;
    private SoundChannelSE[] SEs;

    public static bool MuteSE { get; set; }
    public static bool IsPlayingBGM => Instance?.BGM.IsPlaying ?? false;

    private static void Init()
    {
        if (!instance)
        {
            // Unity runs Awake during Instantiate for an active prefab, which fills SEs before the
            // loop below loads every clip.
            Instantiate(Resources.Load("prefabs/Sound Player"));

            foreach (var se in Instance.SEs)
            {
                se.LoadAll();
            }
        }
    }

    public static void PlayBGM(string name)
    {
        Init();

        Instance.BGM.Play(name, 0f);
    }

    // 次に再生するBGMをあらかじめプリロードしておく
    public static void LoadBGM(string name)
    {
        Init();

        Instance.BGM.Load(name);
    }

    public static void StopBGM(float fade_sec = 1f)
    {
        if (!instance)
        {
            return;
        }

        Instance.BGM.Stop(fade_sec);
    }

    // 再生中のBGM（がなければ空文字）を返す
    public static string PlayingBGM()
    {
        string name = instance?.BGM?.PlayingName;

        return name ?? "";
    }

    public static void RingSE(string name)
    {
        RingSE(name, 1f, 0);
    }

    public static void RingSE(string name, float volumeRate, float pan)
    {
        Init();

        // Init still runs when muted, so clips get loaded anyway.
        if (MuteSE)
        {
            return;
        }

        // Plays on every channel that has the clip, so a name present in two channels sounds
        // twice.
        foreach (var se in Instance.SEs)
        {
            if (se.HasClip(name))
            {
                se.Play(name, volumeRate, pan);
            }
        }
    }

    public static void StopAllSe()
    {
        if (!instance)
        {
            return;
        }

        foreach (var se in instance.SEs)
        {
            se.Stop();
        }

    }

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        SingletonBehaviour<SystemSaveEventDispatcher>.Instance.RegisterListener(this);

        SEs = GetComponentsInChildren<SoundChannelSE>();

        OnChanged("BgmVolume");
        OnChanged("SeVolume");
    }

    public void OnChanged(string name)
    {
        if (name == "BgmVolume")
        {
            // The saved volume is divided by 100 and scaled by bgmRate, e.g. 50 with rate 0.8
            // gives 0.4.
            BGM.Volume = SystemSaveData.BgmVolume / 100f * bgmRate;
        }
        else if (name == "SeVolume")
        {
            foreach (var se in SEs)
            {
                se.Volume = SystemSaveData.SeVolume / 100f;
            }
        }
    }

    public static void Play(BGM bgm)
    {
        // Enum overloads use the enum value's name as the clip name.
        PlayBGM(bgm.ToString());
    }

    public static void Load(BGM bgm)
    {
        LoadBGM(bgm.ToString());
    }

    public static void Ring(SE se, float volumeRate = 1f, float pan = 0f)
    {
        RingSE(se.ToString(), volumeRate, pan);
    }
}

public static class SoundPlayerExt
{
    public static void Ring(this SE se, float volumeRate = 1f, float pan = 0f)
        => SoundPlayer.Ring(se, volumeRate, pan);
}
