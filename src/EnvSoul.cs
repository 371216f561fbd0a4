/*
 * Shows drifting soul particles as one dynamic mesh of up to maxCount quads, each with its own
 * vertex color. StartImpl spawns an initial burst without waiting, then one soul per interval that
 * shortens as strength rises. Spawn claims a free slot at a random point and color. UpdateImpl
 * advances each soul's age, moves it either upward by its velocity or along pathFunc, and sizes it
 * by sizeCurve until the curve drops to zero. Vertices are uploaded every update, but colors only
 * when StartImpl pauses between spawns.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvSoul : EnvBase
{
    [SerializeField]
    private Texture2D texture;

    [SerializeField]
    private int maxCount = 200;
    [SerializeField]
    private float size = 16.0f;
    [SerializeField]
    private AnimationCurve sizeCurve;

    private Mesh mesh;
    private Data[] pool;
    private Vector3[] vertices;
    /// <summary>
    /// Per-vertex colors filled slot by slot in Spawn and pushed to the mesh only from StartImpl.
    /// </summary>
    private Color[] colors;
    /// <summary>
    /// The time of the last key in sizeCurve, used to normalise age before calling pathFunc.
    /// </summary>
    private float animeEndTime;

    /// <summary>
    /// When set, this replaces velocity movement with a position taken from the normalised age.
    /// </summary>
    public Func<float, Vector2> pathFunc;

    private struct Data
    {
        /// <summary>
        /// The soul's age in seconds, which can start above zero for burst souls.
        /// </summary>
        public float progress;
        public Vector2 pos;
        public Vector2 velocity;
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
        vertices = new Vector3[maxCount * 4];
        colors = new Color[maxCount * 4];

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
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;

        var renderer = GetComponent<MeshRenderer>();
        renderer.sortingLayerName = "Effect";
        renderer.material.mainTexture = texture;

        // アニメーション時間
        animeEndTime = sizeCurve.keys[sizeCurve.length - 1].time;
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        // Strength 0.5 gives 20 burst spawns, and strength 0 gives 10 passes that spawn nothing.
        int first = Mathf.RoundToInt(10 + 20 * strength);

        while (true)
        {
            if (!UpdateEnabled)
            {
                // Update無効ならば有効になるまで待機
                yield return new WaitUntil(() => UpdateEnabled);
            }

            if (strength > 0.0f)
            {
                int x = Util.Rand(limit.xMin, limit.xMax);
                int y = Util.Rand(limit.yMin, limit.yMax);

                float r = Util.RandRatio() * 0.5f + 0.85f;
                float g = Util.RandRatio() * 0.5f + 0.85f;
                float b = Util.RandRatio() * 0.5f + 0.85f;
                // A ratio of 0.4 gives an alpha of 0.4 + 0.1 = 0.5.
                float a = 0.4f + 0.25f * Util.RandRatio();

                var color = new Color(r, g, b, a);

                // Burst souls start at a random age, so they appear already partway through their
                // life instead of all at once.
                Spawn(new Vector2(x, y), color, progress: first > 0 ? Util.RandRatio() : 0.0f);
            }

            // 一定数の場合は一瞬で出してしまう
            if (first > 0)
            {
                // There is no yield during the burst, so it spawns in one coroutine step unless
                // UpdateEnabled is off.
                first--;
            }
            else
            {
                if (mesh != null)
                {
                    // Colors set since the last upload appear only from this point on.
                    mesh.colors = colors;
                }
                float v = strength * 6.0f + 1.0f;
                // Strength 0.5 gives v = 4 and an interval of 0.2 / 16 = 0.0125 seconds, while
                // strength 0 gives 0.2 seconds.
                float interval = 1.0f / 5.0f / (v * v);
                yield return new WaitForSecondsRealtime(interval);
            }
        }
    }

    private void Spawn(Vector2 start, Color color, float progress = 0)
    {
        if (pool == null)
        {
            return;
        }

        // 利用可能なデータを取得
        int index = Array.FindIndex(pool, r => !r.active);
        if (index < 0)
        {
            return;
        }

        pool[index].active = true;
        // Souls rise at size units per second, which is 16 by default.
        pool[index].velocity = new Vector2(0, this.size);
        pool[index].progress = progress;
        // The start position is advanced by the initial age, so a burst soul aged 0.5 starts 8
        // units higher.
        pool[index].pos = start + progress * pool[index].velocity;
        // Only this slot's four vertices are recolored.
        Array.Fill(colors, color, index * 4, 4);
    }

    protected override bool UpdateImpl()
    {
        if (mesh == null)
        {
            return false;
        }

        float deltaTime = Time.deltaTime;
        bool res = false;

        for (int i = 0; i < maxCount; i++)
        {
            if (!pool[i].active)
            {
                ClearMeshQuad(i);
                continue;
            }

            // 経過時間
            pool[i].progress += deltaTime;

            if (pathFunc != null)
            {
                // 軌跡の場合は軌跡関数から座標を取得する
                pool[i].pos = pathFunc(pool[i].progress / animeEndTime);
            }
            else
            {
                // 移動量(指定速度×前フレームからの経過時間)
                pool[i].pos += pool[i].velocity * deltaTime;
            }

            // サイズ補正のチェック
            float rate = sizeCurve.Evaluate(pool[i].progress);

            UpdateMeshQuad(i, pool[i].pos, size * rate);

            // A soul stays active while its age is zero or less, or while the curve is still
            // positive, and is freed once the curve reaches zero or below.
            if (pool[i].progress <= 0.0f || rate > 0.0f)
            {
                res = true;
            }
            else
            {
                pool[i].active = false;
            }
        }

        // メッシュ座標の更新
        mesh.vertices = vertices;

        return res;
    }

    /// <summary>
    /// The quad is centred on pos, so size 16 at (0,0) spans −8 to +8 on both axes.
    /// </summary>
    private void UpdateMeshQuad(int index, Vector2 pos, float size)
    {
        int vIndex = index * 4;

        float half = size * 0.5f;
        Vector3 offset = new Vector3(0, size, 0);

        vertices[vIndex + 0] = new Vector3(pos.x - half, pos.y - half, 0);
        vertices[vIndex + 3] = new Vector3(pos.x + half, pos.y - half, 0);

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
