/*
 * Center point: position lifted by Z plus half BodyHeight.
 */
using UnityEngine;

public static class IMovableExt
{
    public static Vector2 CenterPos(this IMovable movable)
    {
        var p = movable.Position;
        p.y += movable.Z + movable.BodyHeight / 2;
        return p;
    }
}
