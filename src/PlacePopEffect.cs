/*
 * Once Setup loads the prefab named after the chosen type, spawns pooled effects of that type in
 * an endless loop, spaced at roughly the given tempo.
 */
using System.Collections;
using UnityEngine;

public class PlacePopEffect : MonoBehaviour
{
    public enum Type
    {
        Gas,
        Soul,
    }

    EffectSoul prefab;
    float tempo = 1f;
    ComponentPool<EffectSoul> pool = new();

    public void Setup(Type type, float tempo)
    {
        prefab = AddressablePrefabLoader.Load<EffectSoul>($"Effect{type}", null);
        this.tempo = tempo;
        name = type.ToString();
        // A coroutine cannot start on an inactive object, so in that case Setup only stores its
        // values and nothing spawns.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Pop());
        }
    }

    IEnumerator Pop()
    {
        while (true)
        {
            EffectSoul e = pool.Get(prefab, transform);
            // Integer division gives a whole-number x in about −8 to 8.
            int x = Util.Rand(-80, 80) / 10;
            var color = Color.HSVToRGB(Util.RandRatio(), 0.1f, 1f);
            e.Setup(new Vector2(x, 16f), 2f, 4f, 3f, color);

            // If RandRatio returns 0 to 1, each wait falls between 0.95 and 1.05 times tempo.
            float wait = tempo * (0.95f + Util.RandRatio() / 10f);
            yield return new WaitForSeconds(wait);
        }
    }
}
