/*
 * Turns each Formation value into a list of per-member position offsets. Ordinary formations are
 * parsed once from JSON text and cached. The random formation builds a fresh list on every call by
 * picking spread-out tiles from square rings around the origin. FormationPos holds an offset plus
 * three integer effects, and Rotate multiplies the offset by a direction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class FormationExt
{
    private static Dictionary<Formation, List<FormationPos>> cache = new();

    public static Formation[] All => Array.FindAll((Formation[])Enum.GetValues(typeof(Formation)), f => !f.IsEventOnly());
    public static bool IsEventOnly(this Formation formation) => false;

    public static IReadOnlyList<FormationPos> Positions(this Formation formation)
    {
        List<FormationPos> positions;
        // Random layouts are never cached, so each call produces a new arrangement.
        if (formation == Formation.random)
        {
            positions = new List<FormationPos>(FluffyApp.MaxTeam * 2);
            RandomFormation(positions);
        }
        else if (!cache.TryGetValue(formation, out positions))
        {
            var formationData = JsonConvert.DeserializeObject<FormationData>(Util.LoadText("formations/" + formation));
            // Later calls for the same formation return this same list instance.
            cache[formation] = positions = formationData.pos;
        }
        return positions;
    }

    private static void RandomFormation(List<FormationPos> positions)
    {
        var scale = 8;

        // 150 / 8 gives 18 rings, so candidate tiles span -18..18 on each axis, with the origin
        // excluded.
        var tileLimit = 150 / scale;
        var rangeList = new List<(int, int)>();
        // Ring i adds its full left and right columns, plus only the top and bottom cells of the
        // inner columns, so each of its 8i tiles is listed once.
        for (int i = 1; i <= tileLimit; ++i)
        {
            for (int x = -i; x <= i; ++x)
            {
                if (x == -i || x == i)
                {
                    for (int y = -i; y <= i; ++y)
                        rangeList.Add((x, y));
                }
                else
                {
                    rangeList.Add((x, i));
                    rangeList.Add((x, -i));
                }
            }
        }

        // offsetMax is 32 / 8 - 1 = 3, so any tile within squared distance 9 of a chosen tile is
        // removed.
        var offsetMax = 32 / scale - 1;
        var margin2 = offsetMax * offsetMax;

        var res = new List<FormationPos>();
        for (int i = 0; i < FluffyApp.MaxTeam && rangeList.Count > 0; ++i)
        {
            // The first member takes index 0, which is tile (-1,-1). Later picks draw from a
            // prefix that widens with i, 6 * (6 + i), for example 42 at i = 1, capped at the last
            // remaining index.
            var index = i == 0 ? 0 : Util.Rand(0, Mathf.Min(2 * offsetMax * (2 * offsetMax + i), rangeList.Count - 1));
            var (x, y) = rangeList[index];
            // This also removes the chosen tile, so picked tiles stay more than 3 tiles apart. The
            // loop can end early with fewer than MaxTeam positions.
            rangeList.RemoveAll(p =>
            {
                var dx = p.Item1 - x;
                var dy = p.Item2 - y;
                return dx * dx + dy * dy <= margin2;
            });
            // Random slots carry no effects, and tile coordinates are scaled back up by 8.
            res.Add(new(new(x * scale, y * scale), 0, 0, 0));
        }

        positions.AddRange(res);
    }
}

[Serializable]
public class FormationPos
{
    public readonly FVector2Int offset;
    public readonly int eyeEffect;
    public readonly int defEffect;
    public readonly int hateEffect;
    public FormationPos(FVector2Int offset, int eyeEffect, int defEffect, int hateEffect)
    {
        this.offset = offset;
        this.eyeEffect = eyeEffect;
        this.defEffect = defEffect;
        this.hateEffect = hateEffect;
    }

    public FormationPos Rotate(int direction)
    {
        return new(new(offset.x * direction, offset.y * direction), eyeEffect, defEffect, hateEffect);
    }
}
