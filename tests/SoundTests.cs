using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 19: the BGM and SE calls reach the SoundPlayer and its channels.
public class SoundTests : TestGame
{
    static SoundInfo Info(string name, string file, bool loop) => new() { name = name, file = file, isLoop = loop };

    [Fact]
    public void SceneBgmAndSeCallsPlayOnTheSoundPlayersChannels()
    {
        // prefabs/Sound Player (example/Prefabs.cs) with the clip lists its channels hold, and the clips (engine assets).
        Prefabs.AddSoundPlayer();
        var prefab = (GameObject)Resources.Load("prefabs/Sound Player");
        prefab.GetComponentInChildren<SoundChannelBGM>(true).Set("infos", new List<SoundInfo> { Info("title", "bgm/title.ogg", true) });
        prefab.GetComponentInChildren<SoundChannelSE>(true).Set("infos", new List<SoundInfo> { Info("ok", "se/ok.wav", false) });
        Engine.AddAsset("bgm/title", new AudioClip { length = 60 });
        Engine.AddAsset("se/ok", new AudioClip { length = 0.2f });

        // A scene's SceneBGM asks for its music at Start.
        new GameObject("BGM").AddComponent<SceneBGM>().Set("bgm", "Title");
        for (int i = 0; i < 5; i++) Engine.Step();
        Assert.True(SoundPlayer.IsPlayingBGM);
        Assert.Equal("title", SoundPlayer.PlayingBGM());
        var player = Object.FindAnyObjectByType<SoundPlayer>();
        var bgm = player.GetComponentInChildren<SoundChannelBGM>().GetComponent<AudioSource>();
        var se = player.GetComponentInChildren<SoundChannelSE>();
        // Saved volumes 0..100; the BGM's scaled by the player's bgmRate 0.8.
        Assert.Equal(SystemSaveData.BgmVolume / 100f * 0.8f, bgm.volume, 3);
        SystemSaveData.SeVolume = 50;
        Assert.Equal(0.5f, se.Volume);

        SoundPlayer.MuteSE = true; // as an overlay's first frame
        SoundPlayer.Ring(SE.ok);
        Assert.False(se.GetComponent<AudioSource>().isPlaying);
        SoundPlayer.MuteSE = false;
        SoundPlayer.Ring(SE.ok);
        SoundPlayer.Ring(SE.cancel); // a name on no channel plays nothing
        Assert.True(se.GetComponent<AudioSource>().isPlaying);

        SoundPlayer.StopBGM(0.1f);
        for (int i = 0; i < 10; i++) Engine.Step();
        Assert.False(SoundPlayer.IsPlayingBGM);
        Assert.Equal("", SoundPlayer.PlayingBGM());
    }
}
