/*
 * Draws water ripples as one dynamic mesh of up to maxCount quads. Callers invoke Spawn with a
 * position and size, and the call is ignored when a young ripple already sits close by. Each frame
 * while UpdateEnabled is set, Update ages every active ripple, fading its alpha and growing its
 * quad from the texture's base size, then uploads both vertices and colors. Spawn does nothing
 * before Start has created the pool.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class WaterWaves : MonoBehaviour, IUpdateSync
{
    [SerializeField]
    private Texture2D texture;

    [SerializeField]
    private int maxCount = 200;
    [SerializeField]
    private Color color = new Color(0.7f, 1, 1, 1);

    private Mesh mesh;
    private Data[] pool;
    private Vector3[] vertices;
    private Color[] colors;
    /// <summary>
    /// The texture's width and half its height, giving the quad size at scale 1.
    /// </summary>
    private Vector2 baseSize;

    public bool UpdateEnabled { get; set; }

    private struct Data
    {
        public float progress;
        public Vector2 pos;
        public float scale;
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
        Array.Fill(colors, color);

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;

        var renderer = GetComponent<MeshRenderer>();
        renderer.sortingLayerName = "Tile"; ;
        renderer.material.mainTexture = texture;

        // テクスチャの下半分がベース位置
        baseSize = new Vector2(texture.width, texture.height / 2);
    }

    public void Spawn(Vector2 pos, int size)
    {
        if (pool == null)
        {
            return;
        }

        // 近いエフェクトが存在する場合は生成しない
        float threshold = size / 4;
        // The spawn is rejected when any entry with progress of 0.53 or less lies within threshold
        // on both axes.
        if (!Array.TrueForAll(pool, w => w.progress > 0.53f || ((w.pos - pos) is var v
                                        && (Mathf.Abs(v.x) > threshold || Mathf.Abs(v.y) > threshold))))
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
        // A ripple starts at progress 0.25, so it lives 0.75 seconds and begins at alpha 0.75.
        pool[index].progress = 0.25f;
        pool[index].pos = pos;
        // The scale is relative to size 24, so size 48 draws at twice baseSize.
        pool[index].scale = size / 24.0f;
    }

    private void Update()
    {
        if (!UpdateEnabled || mesh == null)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        for (int i = 0; i < maxCount; i++)
        {
            if (!pool[i].active)
            {
                ClearMeshQuad(i);
                continue;
            }

            pool[i].progress += deltaTime;

            // 透明度、表示サイズの計算
            float a = 1.0f - pool[i].progress;
            Color c = color;
            c.a *= a;
            Array.Fill(colors, c, i * 4, 4);

            // The quad grows as 1 − a², so at spawn it is 0.4375 × scale and it reaches the full
            // scale at progress 1.
            float rate = pool[i].scale * (1 - a * a);

            UpdateMeshQuad(i, pool[i].pos, baseSize * rate);

            // The last frame is still drawn here, and the slot's quad is cleared on the following
            // update.
            if (pool[i].progress >= 1.0f)
            {
                pool[i].active = false;
            }
        }

        // メッシュ座標の更新
        mesh.vertices = vertices;
        // Colors are uploaded every frame because alpha changes every frame.
        mesh.colors = colors;
    }

    private void UpdateMeshQuad(int index, Vector2 pos, Vector2 size)
    {
        // The quad is centred on pos, and its vertex order matches the UVs set in Start.
        Vector3 pos2 = new Vector3(pos.x - size.x * 0.5f, pos.y - size.y * 0.5f, 0);
        int vIndex = index * 4;
        vertices[vIndex + 0] = pos2;
        vertices[vIndex + 1] = pos2 + new Vector3(0, size.y, 0);
        vertices[vIndex + 2] = pos2 + (Vector3)size;
        vertices[vIndex + 3] = pos2 + new Vector3(size.x, 0, 0);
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
