/*
 * Plays the inherited frames once at doubled scale, spreading duration evenly over the frames in
 * unscaled time.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer))]
public class TreeExplosionEffect : TreeEffect
{
    [SerializeField] float  duration = 1f;
    
    public override IEnumerator Play(Action<int> action = null)
    {
        transform.localScale = new Vector3(2f, 2f, 1f);
        SpriteRenderer sp = GetComponent<SpriteRenderer>();
        int index = 0;
        // A duration of 1 with 8 frames gives 0.125 s per frame.
        float tempo = duration / Sprites.Count;
        foreach (Sprite sprite in Sprites)
        {
            // The callback gets each frame's index before that frame is shown.
            action?.Invoke(index);
            sp.sprite = sprite;
            yield return new WaitForSecondsRealtime(tempo);
            index++;
        }
    }
}
