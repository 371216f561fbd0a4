/*
 * Builds the look of each world-map place. It gives the place's renderer its own copy of the
 * palette material and a sprite cut from one shared texture. It then sets the tint by whether the
 * place is safe, attaches a gas or soul pop effect, and adds a pin when the session marks the
 * place's active state as pinned. The texture is split into sprites on the first request, and
 * those sprites are reused after that.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaceLoader : SingletonMonoBehaviour<PlaceLoader>
{
    [SerializeField] Vector2Int spriteSize = new Vector2Int(32, 32);
    [SerializeField] Vector2 pivot = new Vector2(0.5f, 0.25f);
    [SerializeField] RectInt cellRect = new RectInt(0, 0, 64, 96);
    [SerializeField] Material paletteMaterial;
    [SerializeField] Texture2D placeTexture;
    [SerializeField] SpriteRenderer pinSprite;

    /// <summary>
    /// Sprite cache keyed by place type. It stays null until GetSprite first runs, then holds
    /// whatever sprites the texture split produced.
    /// </summary>
    Dictionary<PlaceType, Sprite> placeSprites;

    public void SetupPlace(WorldPlace place)
    {
        var spriteRenderer = place.GetComponent<SpriteRenderer>();
        // Each place gets its own material copy, so the _PartyColor that SetSafe later writes
        // through sharedMaterial changes only this place.
        spriteRenderer.material = new Material(paletteMaterial);
        spriteRenderer.sprite = GetSprite(place.ID, place.Type);
        SetSafe(place);
        SetPopEffect(place);
        // The pin lookup needs an active state, because pins are stored by place ID together with
        // the state's name.
        if (place.ActiveState != null && FluffySession.IsPinned(place.ID, place.ActiveState.name))
        {
            SetPin(place);
        }
    }

    public void SetSafe(WorldPlace place)
    {
        place.GetComponent<SpriteRenderer>().sharedMaterial.SetInt("_PartyColor", place.IsSafe ? 0 : 1);
    }

    public void SetPopEffect(WorldPlace place)
    {
        // Any earlier effect child is destroyed first, so calling this again (PopOpen does)
        // replaces the effect rather than stacking another one.
        var popTrigger = place.GetComponentInChildren<PlacePopEffect>();
        if (popTrigger != null)
        {
            Destroy(popTrigger.gameObject);
        }

        // A gas battle wins over the flower soul effect. The soul tempo is 2 minus the density, so
        // a density of 0.5 gives a tempo of 1.5; a density of zero or less adds no effect.
        if (place.ActiveBattle?.battle?.env == BattleEnv.gas)
        {
            PopEffect(PlacePopEffect.Type.Gas, 1f, place.transform);
        }
        else if (place.Type == PlaceType.flower)
        {
            var soul = FluffySession.GetSoulDensity(place.ID);
            if (soul > 0f)
            {
                PopEffect(PlacePopEffect.Type.Soul, 2f - soul, place.transform);
            }
        }
    }

    public Sprite GetSprite(PlaceID place, PlaceType type)
    {
        if (placeSprites == null)
        {
            placeSprites = placeTexture.Split<PlaceType>(spriteSize, pivot, cellRect);
        }
        // Pillar places always use the branch sprite, whatever type they were given.
        if (place.IsPillar())
        {
            type = PlaceType.branch;
        }
        if (placeSprites.TryGetValue(type, out var result))
        {
            return result;
        }
        // Returns null when the texture produced no sprite for this type.
        return null;
    }

    void PopEffect(PlacePopEffect.Type type, float tempo, Transform parent)
    {
        // The new effect object sits at the parent place's local origin.
        new GameObject { transform = { parent = parent, localPosition = Vector2.zero } }.AddComponent<PlacePopEffect>().Setup(type, tempo);
    }

    public void SetPin(WorldPlace place)
    {
        place.SetPin(Instantiate(pinSprite, place.transform));
    }
}
