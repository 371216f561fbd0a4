/*
 * Spawns tinted fluff souls at a fixed spot, faster and faster, and deactivates every soul it
 * spawned when destroyed. Setup must run first: frame starts at -1, and that keeps FixedUpdate
 * idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectVirus : MonoBehaviour, IUpdateSync
{
    [SerializeField]
    int tempo = 30;

    [SerializeField]
    int minTempo = 3;

    [SerializeField]
    Color color;

    int frame = -1;
    Vector2 center;
    float radius;
    float scale;

    HashSet<GameObject> souls = new HashSet<GameObject>();

    public bool UpdateEnabled
    {
        get => enabled;
        set => enabled = value;
    }

    public void Setup(Vector2 center, float radius, float scale)
    {
        this.center = center;
        this.radius = radius;
        this.scale = scale;
        frame = 0;
        gameObject.SetActive(true);
    }

    void FixedUpdate()
    {
        if (frame < 0)
        {
            return;
        }
        // Each cycle lasts tempo + 1 fixed steps, and tempo drops by one per cycle down to
        // minTempo. With 30 and 3, spawns come 31, 30, 29 … steps apart, and then every 4 steps.
        if (frame > tempo)
        {
            if (tempo > minTempo)
            {
                tempo--;
            }
            frame = 0;
        }
        if (frame == 0)
        {
            var color = this.color;
            color.a = 0.7f + 0.2f * Util.RandRatio();
            var soul = SingletonMonoBehaviour<EffectFactory>.Instance.MakeFluffSoul(center, radius, scale, color);
            souls.Add(soul.gameObject);
        }
        frame++;
    }

    void OnDestroy()
    {
        foreach (var soul in souls)
        {
            if (soul != null)
            {
                soul.gameObject.SetActive(false);
            }
        }
    }
}
