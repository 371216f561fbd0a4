/*
 * Draws falling petals as one dynamic mesh of up to maxCount quads, with each pool slot owning
 * four consecutive vertices. Start builds the fixed triangle, UV and color arrays once. StartImpl
 * is a coroutine that keeps picking a target x on the bottom edge of limit, and Spawn claims a
 * free slot placed along a tilted direction above that target. UpdateImpl moves each active petal
 * toward its target, shrinks it near arrival, and frees the slot while leaving a footprint there.
 * Spawn and UpdateImpl do nothing until Start has created the pool and mesh.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EnvSakura : EnvBase
{
    [SerializeField]
    private Texture2D texture;

    [SerializeField]
    private int maxCount = 200;
    [SerializeField]
    private float speed = 100.0f;
    [SerializeField]
    private float size = 20.0f;
    [SerializeField]
    private float leanDegree = 10.0f;
    [SerializeField]
    private Color color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

    private Mesh mesh;
    private Data[] pool;
    private Vector3[] vertices;

    private struct Data
    {
        public Vector2 pos;
        public Vector2 target;
        public Vector2 up;
        public float size;
        public bool active;
    }

    private void Start()
    {
        // メッシュの作成
        mesh = new Mesh();
        mesh.MarkDynamic(); // 動的メッシュとして扱うことで最適化の促進

        GetComponent<MeshFilter>().mesh = mesh;
        // A fixed 10000-unit cube around the origin keeps culling independent of where the moving
        // quads currently are.
        GetComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, Vector3.one * 10000);

        pool = new Data[maxCount];
        // Slot i owns vertices 4i to 4i+3, so slot 2 uses vertices 8 to 11 and triangle entries 12
        // to 17.
        vertices = new Vector3[maxCount * 4];

        int[] triangles = new int[maxCount * 6];
        Vector2[] uv = new Vector2[maxCount * 4];

        for (int i = 0; i < maxCount; i++)
        {
            // 四角形データ
            int vIndex = i * 4;
            int tIndex = i * 6;

            // Each quad is two triangles, (0,1,2) and (0,2,3), that share the 0–2 diagonal.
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
        // Every vertex gets the same color once here, and nothing in this class rewrites the
        // colors later.
        System.Array.Fill(colors, color);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;

        var renderer = GetComponent<MeshRenderer>();
        renderer.sortingLayerName = "Effect";
        renderer.material.mainTexture = texture;
    }

    protected override IEnumerator StartImpl(RectInt limit)
    {
        gameObject.SetActive(true);

        // During the first sweep curY climbs from the bottom of limit without waiting, so the
        // screen fills at once with petals already partway down.
        float? curY = limit.yMin;

        while (true)
        {
            // ランダムな出現間隔
            float interval = 0.05f * Util.RandRatio() + (1.0f - strength);

            if (curY < limit.yMax)
            {
                // With speed 100 and an interval of 0.52, curY rises 52 units per petal, and that
                // height becomes the petal's starting distance from its target.
                curY += interval * speed;
            }
            else
            {
                // A null float compares false against yMax, so every later pass takes this branch,
                // waits the interval, and spawns from windowH.
                curY = null;
                yield return new WaitForSecondsRealtime(interval);
            }

            if (!UpdateEnabled)
            {
                // Update無効ならば有効になるまで待機
                yield return new WaitUntil(() => UpdateEnabled);
            }

            // 目標位置取得
            int x = Util.Rand(limit.xMin, limit.xMax);

            // When curY is null, the subtraction also yields null.
            Spawn(new Vector2(x, limit.yMin), curY - limit.yMin);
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
        // When all slots are active, the petal is silently dropped.
        if (index < 0)
        {
            return;
        }

        // 起点位置を計算
        float rad = leanDegree * (1.0f + Util.RandRatio()) * Mathf.Deg2Rad;
        // This is a unit vector tilted from straight up toward +x by rad, so the petal falls
        // diagonally back along it.
        Vector2 up = new Vector2(Mathf.Sin(rad), Mathf.Cos(rad));

        Vector2 pos = target + up * (height ?? FluffyApp.windowH);

        pool[index].active = true;
        pool[index].target = target;
        pool[index].pos = pos;
        pool[index].up = up;
        // A ratio of 0.4 turns the default size of 20 into 24.
        pool[index].size = size * (1.0f + Util.RandRatio() * 0.5f);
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
            // Zeroed vertices collapse a free slot's quad so it draws nothing.
            if (!pool[i].active)
            {
                ClearMeshQuad(i);
                continue;
            }

            // MoveTowards never overshoots, so pos lands exactly on target and the equality test
            // below can detect arrival.
            pool[i].pos = Vector2.MoveTowards(pool[i].pos, pool[i].target, dist);

            // 接近しているときサイズを小さくする
            var size = Mathf.Min(pool[i].size, (pool[i].pos - pool[i].target).magnitude / 10.0f);

            UpdateMeshQuad(i, pool[i].pos, size, pool[i].up);

            if (pool[i].pos != pool[i].target)
            {
                // The method returns true while any petal is still moving and false once all have
                // landed.
                res = true;
            }
            else
            {
                pool[i].active = false;

                // The footprint is left at the landing point.
                BattleEngine.env.Footprint(pool[i].target, 24);
            }
        }

        // メッシュ座標の更新
        mesh.vertices = vertices;

        return res;
    }

    /// <summary>
    /// Builds a quad whose bottom edge is centred on pos, is size wide perpendicular to up, and
    /// extends size along up. Vertices 0 and 3 form the base and 1 and 2 the top, matching the UVs
    /// set in Start.
    /// </summary>
    private void UpdateMeshQuad(int index, Vector2 pos, float size, Vector2 up)
    {
        int vIndex = index * 4;

        // 直交ベクトル
        Vector3 hOffset = new Vector3(-up.y, up.x, 0) * size / 2;

        Vector3 vOffset = new Vector3(up.x, up.y, 0) * size;

        vertices[vIndex + 0] = (Vector3)pos + hOffset;
        vertices[vIndex + 3] = (Vector3)pos - hOffset;

        vertices[vIndex + 1] = vertices[vIndex + 0] + vOffset;
        vertices[vIndex + 2] = vertices[vIndex + 3] + vOffset;
    }

    private void ClearMeshQuad(int index)
    {
        // Clearing the quad needs only its four vertices, because the triangles for the slot stay
        // fixed.
        int vIndex = index * 4;

        for (int i = 0; i < 4; i++)
        {
            vertices[vIndex + i] = Vector3.zero;
        }
    }
}
