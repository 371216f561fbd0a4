/*
 * Places the sprite at position × body height, for example 40 × 0.75 = 30, with z = -30 - offsetZ.
 */
using UnityEngine;

public abstract class StatusEffectSprite : AnimationSprite
{
    [SerializeField]
    float position = 0.75f;

    [SerializeField]
    float offsetZ;

    public void SetBodyHeight(int height)
    {
        var y = height * position;
        transform.localPosition = new Vector3(0, y, -y - offsetZ);
    }
}
