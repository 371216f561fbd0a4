/*
 * Draws fog puffs as quads of one dynamic mesh, each moving left from the right edge of a widened
 * area until it reaches the left edge. StartImpl first fills the width at once, then spawns one
 * puff at the right edge after each random wait. UpdateImpl moves the puffs, rebuilds the vertices
 * and fades the material alpha with strength, and Burst adds a fast multicolored wave.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvFog : EnvBase
{
    [SerializeField]
    Texture2D texture;

    [SerializeField]
    int maxCount = 20;

    [SerializeField]
    Color color = new Color(0.5f, 0.2f, 0.9f, 0.3f);

    [SerializeField]
    float speed = 60;

    Mesh mesh;
    MeshRenderer meshRenderer;
    /// <summary>
    /// Slot i owns vertices 4i to 4i+3 and the colors at the same indices.
    /// </summary>
    Data[] pool;
    Vector3[] vertices;
    Color[] colors;
    Vector2 size;

    RectInt limit;
    float prevStrength = 1f;

    struct Data
    {
        public Vector2 pos;
        public float speed;
        public bool active;
    }

    public Color Color => color;

    void Start()
    {
        mesh = new Mesh();
        mesh.MarkDynamic();
        GetComponent<MeshFilter>().mesh = mesh;

        pool = new Data[maxCount];
        vertices = new Vector3[maxCount * 4];

        var triangles = new int[maxCount * 6];
        var uv = new Vector2[maxCount * 4];
        colors = new Color[maxCount * 4];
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

            var odd = (i & 2) == 1 ? 0 : 1;
            var even = i % 2 == 1 ? 0 : 1;
            uv[index + 0] = new Vector2(odd, even);
            uv[index + 1] = new Vector2(odd, 1 - even);
            uv[index + 2] = new Vector2(1 - odd, 1 - even);
            uv[index + 3] = new Vector2(1 - odd, even);
        }

        Array.Fill(colors, color);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;
        meshRenderer = GetComponent<MeshRenderer>();
        // The vertices lie far from the object's origin, so oversized bounds keep the renderer
        // from being culled.
        meshRenderer.localBounds = new Bounds(Vector3.zero, Vector3.one * 10000);
        meshRenderer.sortingLayerName = "Effect";
        meshRenderer.material.mainTexture = texture;

        size = new Vector2(texture.width, texture.height) * 2;
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        const int OutlineWidth = 128;

        // Widens the area horizontally, so puffs start and end 128 units outside the given limit
        // on each side.
        this.limit = new RectInt(
            limit.xMin - OutlineWidth,
            limit.yMin,
            limit.width + OutlineWidth * 2,
            limit.height);

        var start = (float?)this.limit.xMin;

        while (true)
        {
            // Lower strength adds up to one second to each wait, so puffs come less often.
            var wait = 5f + (1 - strength) + 2 * Util.RandRatio();
            // While start is left of the right edge, puffs are placed at once across the width,
            // each wait × speed apart, which is the distance a puff drifts during one wait. For
            // example, a wait of 6 at speed 60 spaces them 360 units apart.
            if (start < this.limit.xMax)
            {
                start += wait * speed;
                if (start >= this.limit.xMax)
                {
                    // Clamps to the edge and skips spawning on this pass; every later pass takes
                    // the else branch and waits before each spawn at the right edge.
                    start = this.limit.xMax;
                    continue;
                }
            }
            else
            {
                yield return new WaitForSecondsRealtime(wait);
            }
            if(!UpdateEnabled)
            {
                yield return new WaitUntil(() => UpdateEnabled);
            }

            var target = new Vector2(
                start.Value,
                Util.Rand(this.limit.yMin, this.limit.yMax));
            Spawn(target);
        }
    }

    void Spawn(Vector2 start, float? spd = null, Color? color = null)
    {
        if (pool == null)
        {
            return;
        }
        // Takes the first free slot; when all maxCount slots are busy, the spawn is dropped.
        var index = Array.FindIndex(pool, r => !r.active);
        if (index < 0)
        {
            return;
        }

        pool[index].active = true;
        pool[index].pos = start;
        pool[index].speed = spd ?? speed;

        var colorIndex = index * 4;
        // Colors are stored per quad, so the whole array is reassigned to the mesh for the new
        // color to show.
        Array.Fill(colors, color ?? this.color, colorIndex, 4);
        mesh.colors = colors;
    }

    protected override bool UpdateImpl()
    {
        if (mesh == null)
        {
            return false;
        }

        var dt = Time.deltaTime;
        var living = false;
        for (int i = 0; i < maxCount; i++)
        {
            if (!pool[i].active)
            {
                // Free slots collapse to zero-size quads so nothing is drawn for them.
                ClearMeshQuad(i);
                continue;
            }

            pool[i].pos.x = Mathf.MoveTowards(pool[i].pos.x, limit.xMin, pool[i].speed * dt);

            UpdateMeshQuad(i, pool[i].pos);
            if (pool[i].pos.x <= limit.xMin)
            {
                pool[i].active = false;
            }
            else
            {
                living = true;
            }
        }

        mesh.vertices = vertices;

        // The material color is pushed only when strength has changed and at least one puff is
        // alive.
        if (living && prevStrength != strength)
        {
            var fadedColor = new Color(1f, 1f, 1f, strength);
            meshRenderer.material.SetColor("_Color", fadedColor);
            prevStrength = strength;
        }
        // False tells EnvBase that no puff is left, which lets it deactivate the object once
        // strength is zero.
        return living;
    }

    void UpdateMeshQuad(int index, Vector2 pos)
    {
        var vIndex = index * 4;

        var half = size * 0.5f;
        var up = new Vector3(0, size.y, 0);
        // The quad is centered on pos; its vertices run bottom-left, top-left, top-right,
        // bottom-right to match the two triangles built in Start.
        vertices[vIndex + 0] = new Vector3(pos.x - half.x, pos.y - half.y, 0);
        vertices[vIndex + 3] = new Vector3(pos.x + half.x, pos.y - half.y, 0);
        vertices[vIndex + 1] = vertices[vIndex + 0] + up;
        vertices[vIndex + 2] = vertices[vIndex + 3] + up;
    }

    void ClearMeshQuad(int index)
    {
        var vIndex = index * 4;

        for (var i = 0; i < 4; i++)
        {
            vertices[vIndex + i] = Vector3.zero;
        }
    }

    internal void Burst(int num)
    {
        // Keeps the base color's saturation and value, so only the hue is randomized per puff, and
        // alpha is copied from the base color.
        Color.RGBToHSV(color, out var _, out var s, out var v);

        for (int i = 0; i < num; i++)
        {
            var y = Util.Rand(limit.yMin, limit.yMax);
            var spd = speed * 20 * (1 + Util.RandRatio());
            var color = Color.HSVToRGB(Util.RandRatio(), s, v);

            color.a = this.color.a;
            Spawn(new Vector2(limit.xMax, y), spd, color);
        }
    }
}
