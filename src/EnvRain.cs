/*
 * Draws rain as thin streaks of one dynamic mesh, all leaning at the same leanDegree. Each drop
 * falls along that lean toward a random point in the limit and reports its landing to
 * BattleEngine.env.Footprint. Spawning is an immediate pass at rising heights, then one drop per
 * random wait from FluffyApp.windowH above its target. Start must run first to build the pool, the
 * mesh and the lean direction.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvRain : EnvBase
{
    [SerializeField]
    int maxCount = 200;

    [SerializeField]
    float speed = 500;

    [SerializeField]
    float length = 125;

    [SerializeField]
    float width = 1;

    [SerializeField]
    float leanDegree = 10;

    [SerializeField]
    Color rainColor = new Color(1f, 1f, 1f, 0.5f);

    Mesh mesh;
    Data[] pool;
    Vector3[] vertices;

    /// <summary>
    /// The unit lean direction shared by every drop; Spawn returns early until Start has set it
    /// together with the pool.
    /// </summary>
    Vector2 up;

    struct Data
    {
        public Vector2 pos;
        public Vector2 target;
        public bool active;
    }

    void Start()
    {
        mesh = new Mesh();
        mesh.MarkDynamic();
        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one * 10000);

        pool = new Data[maxCount];
        vertices = new Vector3[maxCount * 4];

        var triangles = new int[maxCount * 6];
        var uv = new Vector2[maxCount * 4];
        for (int i = 0; i < maxCount; i++)
        {
            var index = i * 4;
            var tIndex = i * 6;

            triangles[tIndex + 0] = index;
            triangles[tIndex + 1] = index + 1;
            triangles[tIndex + 2] = index + 2;
            triangles[tIndex + 3] = index;
            triangles[tIndex + 4] = index + 2;
            triangles[tIndex + 5] = index + 3;

            uv[index + 0] = new Vector2(0, 0);
            uv[index + 1] = new Vector2(0, 1);
            uv[index + 2] = new Vector2(1, 1);
            uv[index + 3] = new Vector2(1, 0);
        }

        var colors = new Color[maxCount * 4];
        Array.Fill(colors, rainColor);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;

        var lean = leanDegree * Mathf.Deg2Rad;
        // A lean of 0 degrees gives (0, 1), straight up; positive leans tilt the top toward +x.
        up = new Vector2(Mathf.Sin(lean), Mathf.Cos(lean));

        GetComponent<MeshRenderer>().sortingLayerName = "Effect";
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        var start = (float?)limit.yMin;

        while (true)
        {
            // Lower strength makes the waits longer, so fewer drops fall.
            var wait = 0.2f * Util.RandRatio() + (1 - strength);

            if (start < limit.yMax)
            {
                start += wait * speed;
            }
            else
            {
                // After the height passes the top of the limit it becomes null; null never
                // compares as less, so every later pass waits first.
                start = null;
                yield return new WaitForSecondsRealtime(wait);
            }

            if (!UpdateEnabled)
            {
                yield return new WaitUntil(() => UpdateEnabled);
            }

            var target = new Vector2(Util.Rand(limit.xMin, limit.xMax), Util.Rand(limit.yMin, limit.yMax));
            Spawn(target, start);
        }
    }

    void Spawn(Vector2 target, float? height)
    {
        if (pool == null)
        {
            return;
        }
        var index = Array.FindIndex(pool, r => !r.active);
        if (index < 0)
        {
            return;
        }

        pool[index].active = true;
        pool[index].target = target;
        // The drop starts height units along up from its target, and MoveTowards carries it
        // straight back along the lean.
        pool[index].pos = target + up * (height ?? FluffyApp.windowH);
    }

    protected override bool UpdateImpl()
    {
        if (mesh == null)
        {
            return false;
        }

        var step = speed * Time.deltaTime;
        var living = false;
        for (int i = 0; i < maxCount; i++)
        {
            if (!pool[i].active)
            {
                ClearMeshQuad(i);
                continue;
            }

            pool[i].pos = Vector2.MoveTowards(pool[i].pos, pool[i].target, step);

            // The streak length is capped at length and shrinks to the remaining distance: with
            // length 125, a drop 50 units from its target is drawn 50 long, and 0 on landing.
            var current = Mathf.Min(length, (pool[i].pos - pool[i].target).magnitude);
            UpdateMeshQuad(i, pool[i].pos, current);
            // Exact equality works because MoveTowards snaps to the target.
            if (pool[i].pos == pool[i].target)
            {
                pool[i].active = false;
                BattleEngine.env.Footprint(pool[i].target, 24);
            }
            else
            {
                living = true;
            }
        }

        mesh.vertices = vertices;
        return living;
    }

    void UpdateMeshQuad(int index, Vector2 pos, float len)
    {
        var vIndex = index * 4;

        var half = width * 0.5f;
        var height = len * up;
        // The base stays horizontal, width wide and centered on pos, and only the top shifts along
        // up, so the streak is a slanted parallelogram.
        vertices[vIndex + 0] = new Vector3(pos.x - half, pos.y, 0);
        vertices[vIndex + 3] = new Vector3(pos.x + half, pos.y, 0);
        vertices[vIndex + 1] = vertices[vIndex + 0] + (Vector3)height;
        vertices[vIndex + 2] = vertices[vIndex + 3] + (Vector3)height;
    }

    void ClearMeshQuad(int index)
    {
        var vIndex = index * 4;

        for (var i = 0; i < 4; i++)
        {
            vertices[vIndex + i] = Vector3.zero;
        }
    }
}
