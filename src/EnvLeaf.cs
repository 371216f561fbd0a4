/*
 * Renders falling leaves as tilted quads of one dynamic mesh. Each leaf slides along its own lean
 * from a point above a random landing spot in the limit and shrinks as it lands. StartImpl first
 * spawns leaves at rising heights without waiting, then one per random wait. UpdateImpl moves,
 * resizes and retires them, and reports each landing to BattleEngine.env.Footprint. Nothing spawns
 * or moves until Start has built the pool and mesh.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvLeaf : EnvBase
{
    [SerializeField]
    Texture2D texture;

    [SerializeField]
    int maxCount = 200;

    [SerializeField]
    float speed = 100;

    [SerializeField]
    float size = 20;

    [SerializeField]
    float leanDegree = 10;

    [SerializeField]
    Color leafColor = new Color(1f, 1f, 1f, 0.5f);

    Mesh mesh;
    Data[] pool;
    Vector3[] vertices;

    struct Data
    {
        public Vector2 pos;
        public Vector2 target;
        public Vector2 up;
        public float size;
        public bool active;
    }

    void Start()
    {
        mesh = new Mesh();
        mesh.MarkDynamic();
        GetComponent<MeshFilter>().mesh = mesh;
        // The vertices move far from the origin, so huge bounds keep the mesh from being culled.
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
        Array.Fill(colors, leafColor);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;
        var meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sortingLayerName = "Effect";
        meshRenderer.material.mainTexture = texture;
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        var start = (float?)limit.yMin;

        while (true)
        {
            // Lower strength lengthens the wait; at strength 0.5 the wait is at least half a
            // second.
            var wait = 0.2f * Util.RandRatio() + (1 - strength);

            // On the first pass, heights grow by wait × speed from the bottom of the limit, so
            // leaves begin spread over many heights at once. Once the height passes the top it
            // becomes null, the lifted comparison is always false from then on, and each later
            // leaf waits first and starts FluffyApp.windowH above its target.
            if (start < limit.yMax)
            {
                start += wait * speed;
            }
            else
            {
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
        // Takes the first free slot; when the pool is full, the leaf is dropped.
        var index = Array.FindIndex(pool, r => !r.active);
        if (index < 0)
        {
            return;
        }

        // Each leaf gets its own lean, leanDegree scaled up by a random ratio, and its own size.
        var lean = leanDegree * (1f + Util.RandRatio()) * Mathf.Deg2Rad;
        var up = new Vector2(Mathf.Sin(lean), Mathf.Cos(lean));

        pool[index].active = true;
        pool[index].target = target;
        pool[index].up = up;
        // The start point is offset from the target along up, so the leaf travels straight back
        // along its lean to land on the target.
        pool[index].pos = target + up * (height ?? FluffyApp.windowH);
        pool[index].size = size * (1f + Util.RandRatio() * 0.5f);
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

            // A leaf shrinks once it is within ten times its size of the target: size 20 stays
            // full until 200 units away and reaches 0 on landing.
            var size = Mathf.Min(pool[i].size, (pool[i].pos - pool[i].target).magnitude / 10);
            UpdateMeshQuad(i, pool[i].pos, size, pool[i].up);
            // MoveTowards returns the target exactly once it is in reach, so equality reliably
            // marks the landing.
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

    void UpdateMeshQuad(int index, Vector2 pos, float size, Vector2 up)
    {
        var vIndex = index * 4;

        // left is up turned a quarter turn at half the size; the base is centered on pos and the
        // top lies size units along up, so the texture tilts with the leaf.
        var left = new Vector3(-up.y * size / 2, up.x * size / 2, 0);
        var top = new Vector3(up.x * size, up.y * size, 0);
        vertices[vIndex + 0] = (Vector3)pos + left;
        vertices[vIndex + 3] = (Vector3)pos - left;
        vertices[vIndex + 1] = vertices[vIndex + 0] + top;
        vertices[vIndex + 2] = vertices[vIndex + 3] + top;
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
