/*
 * Setup starts a countdown, and the next popAnimationFrame + 1 images pass 1 + a³ as ApplyScale's
 * second argument, with a falling from 1 to 0. With 4 frames that gives 2, 1.42, 1.13, 1.02 and 1.
 */
using UnityEngine;

public class StatusEffectAura : StatusEffectSprite
{
    [SerializeField]
    int popAnimationFrame = 4;

    int popFrame;

    public override void Setup()
    {
        base.Setup();
        popFrame = popAnimationFrame;
    }

    protected override void UpdateImage(int index)
    {
        base.UpdateImage(index);
        if (popFrame >= 0)
        {
            var a = 1f * popFrame / popAnimationFrame;
            ApplyScale(1, 1 + 1 * a * a * a);
            popFrame--;
        }
    }
}
