/*
 * Base for on-screen charas built from a CharaAnimator body and a shadow sprite. SetupSprites
 * loads the race's sprites through CharaLoader.Sp and wires the animator callbacks. Height Z and
 * rotation move the body inside the object, while the shadow shrinks with height or when the chara
 * is down. Subclasses drive actions, highlights and squash effects, and call CoolDown each tick to
 * record position, reset Move and count down highlights.
 */
using System.Collections;
using UnityEngine;

public abstract class SpriteChara : MonoBehaviour, IMovable
{
    [SerializeField] private CharaAnimator body = default;
    [SerializeField] private SpriteRenderer shadow = default;

    [Header("Location")]
    [SerializeField, Disabled] private float z = default; // 歩いている場合は固定。

    [SerializeField, Disabled] private Vector2 dir = default; // 見た目の向き。

    private float baseShadowScale = 1f;
    private float orgBodyOffsetZ = default;

    private int orgBodySize = default;
    private int orgBodyHeight = default;
    /// <summary>
    /// Holds the last five positions recorded by CoolDown; IsMoved is true when their average lies
    /// more than 1 unit from the current position.
    /// </summary>
    private MovingAverage moveAvg = new MovingAverage(5);
    public Vector2 Position
    {
        get
        {
            // The cache is filled on first read and cleared by the setter and by CoolDown, so
            // repeated reads reuse one transform value.
            if (cachedPosition == null)
                cachedPosition = transform.localPosition;
            return (Vector2)cachedPosition;
        }
        set
        {
            transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
            cachedPosition = null;
        }
    }
    protected bool IsMoved => moveAvg.Avg != null && ((Vector2)moveAvg.Avg - Position).sqrMagnitude > 1;
    public Vector2? cachedPosition = null;
    public float Z
    {
        get { return z; }
        protected set
        {
            z = value;
            // z is divided by Scale because the body sits inside the scaled transform, and the
            // body's local z drops by the same amount.
            var zz = z / Scale;
            if (RotateRad == 0)
            {
                body.SetPosition(new Vector3(0f, zz, -zz + orgBodyOffsetZ));
            }
            else
            {
                var addX = orgBodyHeight / 2 * Mathf.Sin(RotateRad);
                var addY = orgBodyHeight / 2 * (1f - Mathf.Cos(RotateRad));
                body.SetPosition(new Vector3(addX, addY + zz, -zz + orgBodyOffsetZ));
            }
            UpdateShadowScale();
        }
    }
    public float RotateRad { get; protected set; } = 0f;
    public Vector2 Dir2
    {
        get { return dir; }
        // Stored normalized; the sprite flips when x is negative.
        set { dir = value.normalized; body.UpdateFlip(dir.x < 0); }
    }
    public Vector2 Move { get; protected set; } = Vector2.zero;
    public int BodySize => orgBodySize * Scale; // no included shadow 
    public int BodyHeight => orgBodyHeight * Scale;

    private int scale = 1;
    public int Scale
    {
        set { scale = value; transform.localScale = new Vector3(value, value, value); }
        get { return scale; }
    }

    public float Alpha
    {
        // The shadow gets half of the body's alpha.
        set { body.Alpha = value; shadow.color = new Color(1f, 1f, 1f, value / 2f); }
        get { return body.Alpha; }
    }

    /// <summary>向きと高さを表現する。</summary>
    public void SetRotateAndZ(float radian, float z)
    {
        RotateRad = radian;
        // Rotation is set before Z because the Z setter reads RotateRad to place the body.
        body.transform.localRotation = Quaternion.Euler(0f, 0f, radian * Mathf.Rad2Deg);
        Z = z;
    }

    /// <summary>スプライトを設定する。</summary>
    protected void SetupSprites(CharaRace race)
    {
        orgBodySize = race.BodySize();
        orgBodyHeight = race.BodyHeight();

        // 画像関連を設定
        var sprites = CharaLoader.Sp.GetSprites(race);
        if (race.IsChara())
            body.SetSprites(sprites);
        else
            body.SetObjectSprites(sprites);
        body.SetAction(CharaAction.Stop, 0, true);
        body.onPoseChanged = OnPoseChanged;
        body.onPlaySound = OnPlaySound;
        body.onFooting = OnFooting;

        // オフセット
        orgBodyOffsetZ = -race.SpriteSize().y * (0.5f - CharaLoader.Sp.pivotY);
        // orgBodyOffsetZ is minus the distance from the sprite pivot to its middle, 96 × (0.5 −
        // 6/96) = 42 for a 96-high sprite, and the Z setter keeps adding it.
        body.SetPosition(new Vector3(0f, 0f, orgBodyOffsetZ));
    
        // シャドウを街キャラに合わせて調整する。平面サイズは本体と比例
        baseShadowScale = orgBodySize / 24f;
        // A body size of 48 gets twice the base shadow scale.
        UpdateShadowScale();
    }

    /// <summary>陣営色を設定する。</summary>
    protected void SetPartyColor(PartyColor partyColor)
    {
        var mat = CharaLoader.Instance.GetPaletteMaterial(partyColor);
        // No material for the party leaves the current one.
        if (mat == null) return;
        body.BodyMaterial = mat;
    }

    /// <summary>シャドウの大きさを調整する。</summary>
    private void UpdateShadowScale()
    {
        // バウンドの高さとダウンしたら見えないように狭めることで見せ方の差をつける
        var scale = baseShadowScale * (
            body.CurrentAction == CharaAction.Down ? 0.5f : 1f) * (
            1f - Mathf.Clamp(Z / 320f, 0f, 1f));
        // Scale = base × 0.5 when down × (1 − Z/320, clamped to 0..1): base 1 at Z 160 gives 0.5,
        // and at Z 320 or above the shadow vanishes.
        shadow.transform.localScale = new Vector3(scale, scale, 1f);
    }

    // 歩行方向を左右で描き分ける場合に。
    protected void SetMirror()
    {
        body.SetMirror();
    }

    // アクション用意
    protected void SetAction(CharaAction action, int step = 0, bool forceInit = false, System.Action<Pose> poseChangedAction = null)
    {
        var previous = body.CurrentAction;
        // A negative step always forces the animation to restart.
        body.SetAction(action, step, step < 0 || forceInit);
        // Shadow size depends only on whether the action is Down, so it is refreshed just when
        // Down is entered or left.
        if (previous != action && (previous == CharaAction.Down || action == CharaAction.Down))
            UpdateShadowScale();
        this.poseChangedAction = poseChangedAction;
    }

    private System.Action<Pose> poseChangedAction = null;
    protected bool IsActionEnded()
    {
        if (body.IsEnded)
        {
            poseChangedAction = null;
            return true;
        }
        return false;
    }

    protected void FixAction(CharaAction? action)
    {
        body.FixAction(action);
    }

    private void OnPoseChanged(CharaAction action, Pose? pose)
    {
        // A null pose from the animator also drops the callback.
        if (pose != null)
            poseChangedAction?.Invoke((Pose)pose);
        else
            poseChangedAction = null;
    }

    protected virtual void OnPlaySound(ActionSe se) { }


    protected (float x, float y) PoseItemAnchor => body.CurrentPose.ItemAnchor();
    
    
    private void OnFooting()
    {
        // prints footprint on ground.
        BattleEngine.env.Footprint(this);
    }

    private int highlightCount = 0;
    protected void Highlight(int highlightCount)
    {
        body.SetEffectColor(Color.white);
        // The white effect stays for highlightCount CoolDown calls; DeadHighlight uses 4 with
        // alpha rate.
        this.highlightCount = highlightCount;
    }
    protected void DeadHighlight(float rate)
    {
        body.SetEffectColor(new Color(1f, 1f, 1f, rate));
        highlightCount = 4;
    }
    public void ResetHighlight()
    {
        body.SetEffectColor(null);
    }

    /// <summary>水平方向に拡大して戻す。</summary>
    protected IEnumerator ScaleShape(int frame, float addScaleX = 0.5f)
    {
        int scale = Scale;
        float t = 0;
        while (t < 1f)
        {
            t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime * 60f / frame);
            // p rises from 1 to 1 + addScaleX at t = 0.5 and falls back to 1: with 0.5, mid-way x
            // is 1.5 × scale and y is scale / 1.5.
            var p = 1 + 4 * addScaleX * t * (1 - t);
            transform.localScale = new Vector3(scale * p, scale / p, scale);
            yield return new WaitForFixedUpdate();
        }
        // Reapplying Scale restores a uniform scale at the end.
        Scale = scale;
    }

    protected void CoolDown()
    {
        moveAvg.Record(Position);
        cachedPosition = null;
        Move = Vector2.zero;
        if (highlightCount > 0)
        {
            highlightCount--;
            if (highlightCount == 0)
                body.SetEffectColor(null);
        }
    }
}
