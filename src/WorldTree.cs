/*
 * Shows the world tree in phases and drives the event camera that renders it. SetCurrentPhase
 * reads session flags to pick phase 1–4 and, below phase 4, reveals the masks of cleaned pillars.
 * SetPhase swaps leaf sprites; when timed with the camera active, it animates a spread or return
 * mask over the extension image. Scale and phase both feed LimitRect, which Start and the Scale
 * setter pass to the camera. ActivateTextureImage turns the camera on and returns its render
 * texture, and ApplyFullScale fits the tree to that texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldTree : MonoBehaviour
{
    public Vector2 BaseSize => backImage.sprite.rect.size;  // 等倍での画像サイズ縦横
    /// <summary>
    /// Scale is stored uniformly on the parent of backImage. Setting it passes a fresh limit to the
    /// camera, because LimitRect depends on the scaled bounds.
    /// </summary>
    public float Scale
    {
        get => backImage.transform.parent.localScale.x;
        set
        {
            backImage.transform.parent.localScale = new Vector3(value, value, 1f);
            eventCamera.SetLimit(LimitRect);
        }
    }
    /// <summary>
    /// The rect starts at zero, and its size is the back image's bounds rounded inward. Below phase
    /// 3 the top is trimmed by 128 × Scale, for example 256 at scale 2.
    /// </summary>
    public RectInt LimitRect   // カメラ移動制限兼画面サイズ制限
    {
        get
        {
            var min = Vector2Int.CeilToInt(backImage.bounds.min);
            var max = Vector2Int.FloorToInt(backImage.bounds.max);
            if (phase < 3)
            {
                max.y -= Mathf.CeilToInt(128f * Scale);     // Phase3以降葉が全面に見える（第一段は一番届く部分が160pxなので足すと足りなくなる）
            }
            return new RectInt(Vector2Int.zero, max - min);
        }
    }
    public int Phase => phase;
    public BattleCamera EventCamera => eventCamera;

    [SerializeField] SpriteRenderer backImage       = null; // 地霊樹外側のイベントカメラ被写体
    [SerializeField] SpriteRenderer woodImage       = null; // 地霊樹主＜核シルエット4枚
    [SerializeField] SpriteRenderer mainLeafImage   = null; // 地霊樹主＜葉1枚
    [SerializeField] SpriteRenderer extImage        = null; // 地霊樹主＜葉（拡大拡散）4枚
    [SerializeField] TreeChangeMask spreadMask      = null; // 拡大拡散マスク
    [SerializeField] TreeChangeMask returnMask      = null; // 収縮マスク
    [SerializeField] Sprite[] leafSprites           = null; // 地霊樹主＜固定葉3枚
    [SerializeField] Sprite extSprite               = null; // 地霊樹主＜葉（拡大拡散）1枚
    [SerializeField, Header("Event")]
    BattleCamera eventCamera = null; // 地霊樹外側のイベントカメラ
    /// <summary>
    /// SetCurrentPhase only sets 1 to 4; SetPhase stores any value, but only 1 to 4 change the
    /// sprites.
    /// </summary>
    [SerializeField] int phase = 1;
    Dictionary<PlaceID, TreeChangeMask> cleanMasks = null;

    void Awake()
    {
        // The pillar masks are built in Awake so SetClean works before Start; SetClean also builds
        // them if they are still null.
        SetupCleanMasks();
    }

    void Start()
    {
        eventCamera.SetLimit(LimitRect);
        eventCamera.UpdateCamera();
    }

    void FixedUpdate()
    {
        // The camera is updated only while it is active.
        if (eventCamera.gameObject.activeSelf)
        {
            eventCamera.UpdateCamera();
        }
    }

    public void SetCurrentPhase()
    {
        if (FluffySession.HasEventFlag(EventFlag.phase4))
        {
            SetPhase(4);
        }
        else if (FluffySession.HasEventFlag(EventFlag.phase3))
        {
            SetPhase(3);
        }
        else if (FluffySession.HasEventFlag(EventFlag.phase2))
        {
            SetPhase(2);
        }
        else
        {
            SetPhase(1);
        }

        // At phase 4 no pillar mask is revealed; a timed SetPhase(4) fades out any pillar masks
        // that are active.
        if (phase < 4)
        {
            if (FluffySession.HasEventFlag(EventFlag.pillar0))
            {
                SetClean(PlaceID.pillar0);
            }
            if (FluffySession.HasEventFlag(EventFlag.pillar1))
            {
                SetClean(PlaceID.pillar1);
            }
            if (FluffySession.HasEventFlag(EventFlag.pillar2))
            {
                SetClean(PlaceID.pillar2);
            }
            if (FluffySession.HasEventFlag(EventFlag.pillar3))
            {
                SetClean(PlaceID.pillar3);
            }
        }
    }

    public void SetPhase(int phase, float sec = 0f)
    {
        // Sprite table: phases 1 and 3 use leaf 0, phase 2 uses leaf 1 and phase 4 uses leaf 2.
        // Phases 3 and 4 add the extension sprite.
        this.phase = phase;

        switch (phase)
        {
            case 1:
                mainLeafImage.sprite = leafSprites[0];
                extImage.sprite = null;
                break;
            case 2:
                mainLeafImage.sprite = leafSprites[1];
                extImage.sprite = null;
                break;
            case 3:
                mainLeafImage.sprite = leafSprites[0];
                extImage.sprite = extSprite;
                break;
            case 4:
                mainLeafImage.sprite = leafSprites[2];
                extImage.sprite = extSprite;
                break;
            default:
                break;
        }
        // Both masks are deactivated before choosing a new one, so a previous transition does not
        // stay visible.
        spreadMask.gameObject.SetActive(false);
        returnMask.gameObject.SetActive(false);

        TreeChangeMask mask = null;
        // A transition is animated only for phases above 1, with a positive time and an active
        // event camera. Otherwise the change is instant and extImage is unmasked.
        if (phase > 1 && sec > 0f && EventCamera.gameObject.activeSelf)
        {
            switch (phase)
            {
                case 1:
                    break;
                case 2:
                    mask = spreadMask;
                    break;
                case 3:
                    // A timed phase 3 starts from leaf 1 under the return mask, replacing the leaf
                    // 0 set by the switch above.
                    mainLeafImage.sprite = leafSprites[1];
                    mask = returnMask;
                    break;
                case 4:
                    mask = spreadMask;
                    if (cleanMasks != null)
                    {
                        foreach (var clean in cleanMasks.Values)
                        {
                            if (clean.gameObject.activeSelf)
                            {
                                clean.Show(false, sec);     // mainImage[3]に拡大拡散がかかり、cleanが葉になるためドットができてしまう
                            }
                        }
                    }
                    break;
            }
        }
        if (mask != null)
        {
            // Only the extension image is masked, so it shows where the mask allows while the
            // cutoff moves from start to goal.
            extImage.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            ((Component)mask).transform.parent.localPosition = EventCamera.CurrentCamPos; // 手前側でマスクする
            mask.Show(true, sec);
        }
        else
        {
            extImage.maskInteraction = SpriteMaskInteraction.None;
        }
    }

    ///----------------------------------------------------------------
    /// 柱

    public void SetClean(PlaceID place, int sec = 0)
    {
        if (cleanMasks == null)
        {
            SetupCleanMasks();
        }
        // Places that have no pillar mask are ignored.
        if (!cleanMasks.TryGetValue(place, out var mask))
        {
            return;
        }
        // The reveal is timed only while the event camera is active; otherwise it is instant.
        if (sec > 0 && EventCamera.gameObject.activeSelf)
        {
            mask.Show(true, sec);
        }
        else
        {
            mask.Show(true);
        }
    }

    void SetupCleanMasks()
    {
        cleanMasks = new();
        var pillars = new PlaceID[]
        {
                PlaceID.pillar0,
                PlaceID.pillar1,
                PlaceID.pillar2,
                PlaceID.pillar3,
        };
        // The first four masks found under mainLeafImage are assigned to the pillars in order, so
        // at least four must exist. Each is moved to its pillar's map position and starts hidden.
        var masks = mainLeafImage.GetComponentsInChildren<TreeChangeMask>(true);
        for (int i = 0; i < pillars.Length; i++)
        {
            masks[i].transform.localPosition = SingletonBehaviour<WorldMapTable>.Instance.GetPos(pillars[i]);
            masks[i].gameObject.SetActive(false);
            cleanMasks.Add(pillars[i], masks[i]);
        }
    }

    ///----------------------------------------------------------------

    public RenderTexture ActivateTextureImage()
    {
        // Layers are reassigned only when the camera is first turned on; later calls just return
        // the texture.
        if (!eventCamera.gameObject.activeSelf)
        {
            // 右側遮蔽のために別カメラで見えてしまうのを防ぐ
            foreach (SpriteRenderer sp in backImage.transform.parent.GetComponentsInChildren<SpriteRenderer>(true))
            {
                sp.gameObject.layer = LayerMask.NameToLayer("EventTree");
            }
            eventCamera.gameObject.SetActive(true);
        }
        return eventCamera.cam.targetTexture;
    }

    ///----------------------------------------------------------------

    public void ApplyFullScale()
    {
        var tex = eventCamera.cam.targetTexture;
        Vector2 size = BaseSize;
        // The smaller ratio makes the whole tree fit. A 512x256 texture and a 1024x256 tree give
        // min(0.5, 1) = 0.5.
        Scale = Mathf.Min(tex.width / size.x, tex.height / size.y);
    }
}
