// Stand-in of engine assets (not the game's prefabs): the two prefabs on the title's start path, built as the assets hold them.
using UnityEngine;

/// <summary>Prefabs the game loads whose content is plain (its own components and serialized fields), built as the asset holds them.</summary>
public static class Prefabs
{
    /// <summary>
    /// `prefabs/Sound Player`: the SoundPlayer with a BGM channel and an SE channel. The channels' clip lists stay empty:
    /// clips are engine assets, so nothing sounds, but every BGM and SE call reaches the player.
    /// </summary>
    public static void AddSoundPlayer()
    {
        var go = new GameObject("Sound Player");
        go.SetActive(false);
        var player = go.AddComponent<SoundPlayer>();
        var bgm = new GameObject("BGM");
        bgm.transform.SetParent(go.transform, false);
        player.Set("BGM", bgm.AddComponent<SoundChannelBGM>());
        var se = new GameObject("SE");
        se.transform.SetParent(go.transform, false);
        se.AddComponent<SoundChannelSE>();
        Engine.AddAsset("prefabs/Sound Player", go);
    }

    /// <summary>
    /// `prefabs/Curtain Canvas`, that scene changes run on: a TransitionCurtain over an image with its fader. The rule
    /// textures and the fade shader are engine assets; the fader's values go to the image's default material.
    /// </summary>
    public static void AddCurtain()
    {
        var go = new GameObject("Curtain Canvas");
        go.SetActive(false);
        go.AddComponent<Canvas>();
        go.AddComponent<TransitionCurtain>();
        var image = new GameObject("Image");
        image.transform.SetParent(go.transform, false);
        image.AddComponent<UnityEngine.UI.Image>();
        image.AddComponent<ImageFader>();
        Engine.AddAsset("prefabs/Curtain Canvas", go);
    }
}
