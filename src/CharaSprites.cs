/*
 * Holds sprite lookups by pose, one full-size set and one mini set.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharaSprites
{
    public Dictionary<Pose, Sprite> poses = new();
    public Dictionary<MiniPose, Sprite> miniPoses = new();
}
