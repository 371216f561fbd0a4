/*
 * Maps a party color to Unity layer indices and materials. Layer names are built from the party
 * name plus "Chara" or "Effect", and materials are cloned with the color written as an integer
 * shader property.
 */
using UnityEngine;

public static class PartyColorExt
{
    /// <summary>カラーに対応したチャレイヤーを取得する</summary>
    public static int CharaLayer(this PartyColor partyColor)
    {
        // For example, player looks up the layer "PlayerChara".
        return LayerMask.NameToLayer(partyColor.PartyName() + "Chara");
    }

    /// <summary>カラーに応じたエフェクトレイヤーを取得する</summary>
    public static int EffectLayer(this PartyColor partyColor, bool both)
    {
        // When both is true, one shared effect layer is used regardless of color.
        if (both)
            return LayerMask.NameToLayer("BothEffect");
        else
            return LayerMask.NameToLayer(partyColor.PartyName() + "Effect");
    }

    private static string PartyName(this PartyColor partyColor)
    {
        switch (partyColor)
        {
            case PartyColor.player:
                return "Player";
            case PartyColor.enemy:
                return "Enemy";
            default:
                // Colors other than player and enemy are logged as errors.
                Debug.LogError($"unknown party type {partyColor}");
                return "";
        }
    }

    /// <summary>差分カラーに応じたシェーダーに差し替える</summary>
    public static Material Apply(this Material org, PartyColor partyColor)
    {
        // A copy is made so the shared source material stays unchanged; each call creates a new
        // Material.
        var mat = new Material(org);
        mat.SetInt("_PartyColor", (int)partyColor);
        return mat;
    }

    /// <summary>パーティカラーの反対側を返す</summary>
    public static PartyColor Another(this PartyColor partyColor)
    {
        // Any value other than player maps to player.
        return partyColor == PartyColor.player ? PartyColor.enemy : PartyColor.player;
    }
}
