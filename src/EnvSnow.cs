/*
 * Draws falling snowflakes as one dynamic mesh of up to maxCount quads, with each pool slot owning
 * four vertices. Start builds the fixed triangles, UVs and colors, and also computes one lean
 * direction that all flakes share. StartImpl is a coroutine that picks random targets anywhere
 * inside limit and calls Spawn, which places a free slot along that direction above its target.
 * UpdateImpl moves active flakes toward their targets at a constant size, frees each slot on
 * arrival, and uploads the vertices. Spawn and UpdateImpl are no-ops until Start has run.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvSnow : EnvBase
{
    [SerializeField]
    private Texture2D texture;

    [SerializeField]
    private int maxCount = 200;
    [SerializeField]
    private float speed = 200.0f;
    [SerializeField]
    private float size = 8.0f;
    [SerializeField]
    private float leanDegree = 10.0f;
    [SerializeField]
    private Color snowColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);

    private Mesh mesh;
    private Data[] pool;
    private Vector3[] vertices;
    /// <summary>
    /// A single unit lean vector shared by every flake, set once in Start.
    /// </summary>
    private Vector2 up;

    private struct Data
    {
        public Vector2 pos;
        public Vector2 target;
        public bool active;
    }

    private void Start()
    {
        // メッシュの作成
        mesh = new Mesh();
        mesh.MarkDynamic(); // 動的メッシュとして扱うことで最適化の促進

        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one * 10000);

        pool = new Data[maxCount];
        // Slot i owns vertices 4i to 4i+3.
        vertices = new Vector3[maxCount * 4];

        int[] triangles = new int[maxCount * 6];
        Vector2[] uv = new Vector2[maxCount * 4];

        for (int i = 0; i < maxCount; i++)
        {
            // 四角形データ
            int vIndex = i * 4;
            int tIndex = i * 6;

            triangles[tIndex + 0] = vIndex + 0;
            triangles[tIndex + 1] = vIndex + 1;
            triangles[tIndex + 2] = vIndex + 2;

            triangles[tIndex + 3] = vIndex + 0;
            triangles[tIndex + 4] = vIndex + 2;
            triangles[tIndex + 5] = vIndex + 3;

            // テクスチャ座標
            uv[vIndex + 0] = new Vector2(0, 0);
            uv[vIndex + 1] = new Vector2(0, 1);
            uv[vIndex + 2] = new Vector2(1, 1);
            uv[vIndex + 3] = new Vector2(1, 0);
        }

        // メッシュに頂点情報をセット
        Color[] colors = new Color[maxCount * 4];
        // Colors are written once here and never change afterward.
        System.Array.Fill(colors, snowColor);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;

        float rad = leanDegree * Mathf.Deg2Rad;
        // With the default 10 degrees, this is roughly (0.17, 0.98).
        up = new Vector2(Mathf.Sin(rad), Mathf.Cos(rad));

        var renderer = GetComponent<MeshRenderer>();
        renderer.sortingLayerName = "Effect";
        renderer.material.mainTexture = texture;
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        // The first sweep raises curY without waiting so flakes appear at once at staggered
        // distances.
        float? curY = limit.yMin;

        while (true)
        {
            // ランダムな出現間隔
            float interval = 0.2f * Util.RandRatio() + (1.0f - strength);

            if (curY < limit.yMax)
            {
                curY += interval * speed;
            }
            else
            {
                // Once curY is null, the comparison above stays false, so every later pass waits
                // the interval.
                curY = null;
                yield return new WaitForSecondsRealtime(interval);
            }

            if (!UpdateEnabled)
            {
                // Update無効ならば有効になるまで待機
                yield return new WaitUntil(() => UpdateEnabled);
            }

            // 目標位置取得
            Vector2 target = new Vector2(Util.Rand(limit.xMin, limit.xMax), Util.Rand(limit.yMin, limit.yMax));

            // curY is passed as given, not offset by yMin, and null makes Spawn start from
            // windowH.
            Spawn(target, curY);
        }
    }

    private void Spawn(Vector2 target, float? height)
    {
        if (pool == null)
        {
            return;
        }

        // 利用可能なデータを取得
        int index = System.Array.FindIndex(pool, r => !r.active);
        // When the pool is full, the flake is dropped.
        if (index < 0)
        {
            return;
        }

        pool[index].active = true;
        pool[index].target = target;
        pool[index].pos = target + up * (height ?? FluffyApp.windowH);
    }

    protected override bool UpdateImpl()
    {
        if (mesh == null)
        {
            return false;
        }

        // 移動量(指定速度×前フレームからの経過時間)
        float dist = speed * Time.deltaTime;
        bool res = false;

        for (int i = 0; i < maxCount; i++)
        {
            if (!pool[i].active)
            {
                // A free slot's quad is collapsed to zero so it draws nothing.
                ClearMeshQuad(i);
                continue;
            }

            // MoveTowards stops exactly at target, which lets the equality test below detect
            // arrival.
            pool[i].pos = Vector2.MoveTowards(pool[i].pos, pool[i].target, dist);

            UpdateMeshQuad(i, pool[i].pos, size);

            if (pool[i].pos != pool[i].target)
            {
                res = true;
            }
            else
            {
                // Arrival frees the slot, and its quad is cleared on the next update.
                pool[i].active = false;
            }
        }

        // メッシュ座標の更新
        mesh.vertices = vertices;

        return res;
    }

    /// <summary>
    /// Draws an upright square that ignores the lean, so size 8 at (100,50) gives corners (96,50),
    /// (96,58), (104,58) and (104,50).
    /// </summary>
    private void UpdateMeshQuad(int index, Vector2 pos, float size)
    {
        int vIndex = index * 4;

        float half = size * 0.5f;
        Vector3 offset = Vector3.up * size;

        vertices[vIndex + 0] = new Vector3(pos.x - half, pos.y, 0);
        vertices[vIndex + 3] = new Vector3(pos.x + half, pos.y, 0);

        vertices[vIndex + 1] = vertices[vIndex + 0] + offset;
        vertices[vIndex + 2] = vertices[vIndex + 3] + offset;
    }

    private void ClearMeshQuad(int index)
    {
        int vIndex = index * 4;

        for (int i = 0; i < 4; i++)
        {
            vertices[vIndex + i] = Vector3.zero;
        }
    }
}
