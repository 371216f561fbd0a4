/*
 * Plays frame-counted sprite animations on the attached SpriteRenderer and, once SetMirror has
 * run, on a second renderer drawn as a flattened, upside-down reflection. SetSprites or
 * SetObjectSprites must run first: they pick the sprite set and one of two static action tables
 * that every instance shares. SetAction chooses an action and resets its section and frame
 * counters. FixedUpdate then moves those counters through UpdateSection and shows each new
 * section's pose through SetPose. SetPose raises the trigger, footing and sound callbacks, and the
 * end of a non-looping action raises onPoseChanged with a null pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CharaAnimator : MonoBehaviour, IUpdateSync
{
    /// <summary>
    /// Static, so one value applies to every animator. It is added to the frame counter of an auto
    /// section on each FixedUpdate: at 0.5, an Idling section of 20 frames lasts 40 ticks.
    /// </summary>
    public static float AutoScale { get; set; } = 1f;

    private SpriteRenderer body;
    private CharaSprites sprites;

    private CharaAction currentAction;
    private Pose currentPose;
    /// <summary>
    /// This is the number of ticks that a switch from Walk to Idling, or a change of facing, is
    /// held back while InDelayAction is set.
    /// </summary>
    [SerializeField]
    private int delayFrame = 4;

    /// <summary>
    /// Points at one of the two shared static maps, so it must never be changed per instance.
    /// </summary>
    private Dictionary<CharaAction, List<ActionSection>> animations;
    /// <summary>
    /// The pose argument is null when an action finishes or is replaced by FixAction, and non-null
    /// when a trigger section is entered.
    /// </summary>
    public Action<CharaAction, Pose?> onPoseChanged;
    public Action<ActionSe> onPlaySound;
    public Action onFooting;

    /// <summary>
    /// Both tables are filled lazily on first use and reused by every animator after that.
    /// </summary>
    private static readonly AnimationMap charaAnimations = new();
    private static readonly AnimationMap objectAnimations = new();

    /// <summary>
    /// A static switch for every animator: while it is true, SetAction and UpdateFlip apply the
    /// delayFrame hold-back.
    /// </summary>
    public static bool InDelayAction = false;

    private class AnimationMap
    {
        public Dictionary<CharaAction, List<ActionSection>> map = new();

        internal void RegisterAnimation(CharaAction action, params ActionSection[] sections)
        {
            map.Add(action, new List<ActionSection>(sections));
        }

        internal void RegisterAnimation(CharaAction action, Pose onePose)
        {
            // A single-pose action gets one section of length 1 with auto off, so it holds its
            // pose until SetAction adds a step.
            map.Add(action, new List<ActionSection>() { new(onePose, 1, false, false, false, null) });
        }
    }

    private class ActionSection
    {
        internal readonly Pose pose;
        /// <summary>
        /// The section's length in frame units; UpdateSection subtracts it when moving forward and
        /// adds it when moving back.
        /// </summary>
        internal readonly int frame;
        /// <summary>
        /// When true, FixedUpdate advances the section by AutoScale. When false, only a step passed
        /// to SetAction moves it.
        /// </summary>
        internal readonly bool auto;
        /// <summary>
        /// When true, entering the section raises onPoseChanged, which marks the moment an action
        /// takes effect, such as the hit frame of Attack.
        /// </summary>
        internal readonly bool trigger;
        internal readonly bool foot;
        internal readonly ActionSe? se;
        internal ActionSection(Pose pose, int frame, bool auto = false, bool trigger = false, bool foot = false, ActionSe? se = null)
        {
            this.pose = pose;
            this.frame = frame;
            this.auto = auto;
            this.trigger = trigger;
            this.foot = foot;
            this.se = se;
        }
    }

    private static Dictionary<CharaAction, List<ActionSection>> RegisterAnimations()
    {
        // A non-empty map means an earlier call already filled it. Registering again would throw,
        // because Dictionary.Add rejects duplicate keys.
        if (charaAnimations.map.Count > 0)
        {
            return charaAnimations.map;
        }
        charaAnimations.RegisterAnimation(CharaAction.Stop, Pose.Idling1);

        charaAnimations.RegisterAnimation(CharaAction.Idling,
            new (Pose.Idling1, 20, true),
            new (Pose.Idling2, 20, true));

        charaAnimations.RegisterAnimation(CharaAction.Walk,
            new (Pose.Walk1, 15, true),
            new (Pose.Idling1, 8, true),
            new (Pose.Walk2, 15, true),
            new (Pose.Idling1, 8, true));

        charaAnimations.RegisterAnimation(CharaAction.Attack,
            new (Pose.Attack1, 16, true),
            new (Pose.Attack2, 7, true),
            new (Pose.Attack3, 20, true, true, false, ActionSe.attack));

        charaAnimations.RegisterAnimation(CharaAction.Bound, Pose.Damage);

        charaAnimations.RegisterAnimation(CharaAction.Pinch,
            new (Pose.Sit1, 30, true),
            new (Pose.Sit2, 30, true));

        charaAnimations.RegisterAnimation(CharaAction.Totter,
            new (Pose.Totter1, 30, true),
            new (Pose.Sit1, 30, true));

        // The first and last sections are not auto, so Down stops on Damage until a step arrives,
        // and finally rests on the Down pose.
        charaAnimations.RegisterAnimation(CharaAction.Down,
            new (Pose.Damage, 1),
            new (Pose.Damage, 6, true),
            new (Pose.Sit1, 6, true),
            new (Pose.Down, 1));

        charaAnimations.RegisterAnimation(CharaAction.Happy,
            new (Pose.Idling1, 20, true),
            new (Pose.Happy1, 4, true),
            new (Pose.Happy2, 30, true),
            new (Pose.Happy1, 4, true));

        charaAnimations.RegisterAnimation(CharaAction.Comeback,
            new (Pose.Sit1, 8, true),
            new (Pose.Happy1, 4, true),
            new (Pose.Happy2, 20, true),
            new (Pose.Happy1, 4, true),
            new (Pose.Idling1, 30, true),
            new (Pose.Happy1, 4, true),
            new (Pose.Happy2, 20, true),
            new (Pose.Happy1, 4, true),
            new (Pose.Idling1, 40, true));

        charaAnimations.RegisterAnimation(CharaAction.Ordered,
            new(Pose.Idling1, 4, true),
            new(Pose.Happy1, 4, true),
            new(Pose.Happy2, 8, true),
            new(Pose.Idling1, 4, true),
            new(Pose.Happy1, 4, true),
            new(Pose.Happy2, 8, true));

        charaAnimations.RegisterAnimation(CharaAction.Magic,
            new (Pose.Special1, 20, true),
            new (Pose.Special2, 6, true),
            new (Pose.Special3, 12, true, true, false, ActionSe.magic));

        charaAnimations.RegisterAnimation(CharaAction.Thunder,
            new(Pose.Special1, 4, true),
            new(Pose.Special2, 4, true),
            new(Pose.Special1, 4, true),
            new(Pose.Special2, 4, true),
            new(Pose.Special1, 4, true),
            new(Pose.Special2, 4, true),
            new(Pose.Special1, 4, true, false, false, ActionSe.thunder),
            new(Pose.Special2, 4, true),
            new(Pose.Special1, 4, true),
            new(Pose.Special2, 4, true),
            new(Pose.Special3, 20, true, true));

        charaAnimations.RegisterAnimation(CharaAction.Stamp,
            new (Pose.Walk2, 30, true),
            new (Pose.Idling1, 1, true));

        charaAnimations.RegisterAnimation(CharaAction.Summoning,
            new(Pose.Happy1, 10, true),
            new(Pose.Idling2, 10, true),
            new(Pose.Happy1, 20, true),
            new(Pose.Happy2, 10, true),
            new(Pose.Idling1, 10, true));

        charaAnimations.RegisterAnimation(CharaAction.Summoned,
            new(Pose.Down, 10, true),
            new(Pose.Sit1, 10, true),
            new(Pose.Idling1, 20, true));

        charaAnimations.RegisterAnimation(CharaAction.Freeze, Pose.Damage);

        charaAnimations.RegisterAnimation(CharaAction.DiveIn,
            new (Pose.Happy1, 15, true),
            new (Pose.Idling2, 15, true),
            new (Pose.Happy2, 30, true, false, true),
            new (Pose.Sit1, 4, true, false, true),
            new (Pose.Special3, 4, true),
            new (Pose.Special1, 6, true, true),
            new (Pose.Special2, 8, true),
            new (Pose.Blank, 1, true));

        charaAnimations.RegisterAnimation(CharaAction.DiveOut,
            new(Pose.Special3, 30, true, false, true),
            new(Pose.Blank, 30, true, false, true),
            new(Pose.Special3, 4, true, false, true),
            new(Pose.Sit1, 6, true),
            new(Pose.Happy2, 30, true, true),
            new(Pose.Sit2, 6, true, false, true));

        charaAnimations.RegisterAnimation(CharaAction.Angry,
            new (Pose.Happy1, 4, true),
            new (Pose.Happy2, 26, true));

        charaAnimations.RegisterAnimation(CharaAction.Shout,
            new (Pose.Attack1, 20, true),
            new (Pose.Attack2, 1));

        return charaAnimations.map;
    }

    /// <summary>
    /// Same layout as the character table, but only six actions exist here; SetAction logs an error
    /// for any other action on an object animator.
    /// </summary>
    private static Dictionary<CharaAction, List<ActionSection>> RegisterObjectAnimations()
    {
        if (objectAnimations.map.Count > 0)
        {
            return objectAnimations.map;
        }
        objectAnimations.RegisterAnimation(CharaAction.Stop, Pose.Attack1);
        objectAnimations.RegisterAnimation(CharaAction.Idling, Pose.Attack1);

        objectAnimations.RegisterAnimation(CharaAction.Pinch,
            new (Pose.Attack2, 8, true),
            new (Pose.Attack3, 10, true, false, false, ActionSe.broken),
            new (Pose.Idling1, 1));

        objectAnimations.RegisterAnimation(CharaAction.Down,
            new (Pose.Idling2, 4, true),
            new (Pose.Walk1, 20, true, false, false, ActionSe.broken),
            new (Pose.Walk2, 1));

        objectAnimations.RegisterAnimation(CharaAction.Attack,
            new(Pose.Damage, 20, true),
            new(Pose.Attack1, 20, true),
            new(Pose.Damage, 20, true),
            new(Pose.Attack1, 20, true),
            new(Pose.Damage, 20, true),
            new(Pose.Damage, 1, true, true, false, ActionSe.attack));

        objectAnimations.RegisterAnimation(CharaAction.Shout,
            new (Pose.Attack1, 20, true),
            new (Pose.Attack2, 60, true),
            new(Pose.Damage, 1));

        return objectAnimations.map;
    }

    public CharaAction CurrentAction => currentAction;
    public Pose CurrentPose => currentPose;

    /// <summary>
    /// FixedUpdate does nothing until a sprite setup call has stored the renderer and an action
    /// map.
    /// </summary>
    private bool IsInit => body != null && animations.Count > 0;

    private void OnDestroy()
    {
        // Clearing the delegates drops this component's references to its subscribers.
        onPoseChanged = null;
        onPlaySound = null;
        onFooting = null;
    }

    public void SetSprites(CharaSprites sprites)
    {
        this.sprites = sprites;
        body = GetComponent<SpriteRenderer>();
        animations = RegisterAnimations();
    }

    public void SetObjectSprites(CharaSprites sprites)
    {
        this.sprites = sprites;
        body = GetComponent<SpriteRenderer>();
        animations = RegisterObjectAnimations();
    }

    //座標
    public void SetPosition(Vector3 pos)
    {
        // The mirror copies local position and rotation. It sits under a parent scaled (1, -0.5,
        // 1), so the same values place it reflected and squashed.
        body.transform.localPosition = pos;
        if (mirrorBody != null)
        {
            mirrorBody.transform.localPosition = body.transform.localPosition;
            mirrorBody.transform.localRotation = body.transform.localRotation;
        }
    }

    private int actionDelay = 0;
    private int flipDelay = 0;
    public bool UpdateEnabled
    {
        get => enabled;
        set => enabled = value;
    }
    private SpriteRenderer mirrorBody;
    private bool flipX = false;

    //左右反転
    public void UpdateFlip(bool? flipX = null)
    {
        if (flipX.HasValue)
        {
            this.flipX = flipX.Value;
        }

        // Trace with delayFrame 4: a differing facing request is first held. Each FixedUpdate call
        // without an argument lowers flipDelay, 4 to 0, and the fifth call applies the flip. Calls
        // that carry a value refresh the target but never count down.
        if (InDelayAction && this.flipX != body.flipX && flipDelay > 0)
        {
            if (!flipX.HasValue)
            {
                flipDelay--;
            }
            return;
        }

        // This also runs on every tick where the facing already matches, so the full delay
        // restarts after any period of agreement.
        flipDelay = InDelayAction ? delayFrame : 0;
        body.flipX = this.flipX;
        if (mirrorBody != null)
        {
            mirrorBody.flipX = this.flipX;
        }
    }

    //アルファ値
    public float Alpha
    {
        get => body.color.a;
        set
        {
            // The RGB channels are always reset to white; only the alpha channel is kept from the
            // value passed in.
            body.color = new Color(1, 1, 1, value);
            if (mirrorBody != null)
            {
                // The reflection is drawn at a quarter of the body's opacity, so 0.8 on the body
                // gives 0.2 on the mirror.
                mirrorBody.color = new Color(1, 1, 1, value / 4.0f);
            }
        }
    }

    //マテリアル
    public Material BodyMaterial { set { body.material = value; if (mirrorBody != null) { mirrorBody.material = value; } } }

    //エフェクト
    public void SetEffectColor(Color? color)
    {
        // Passing null writes Color.clear, all channels zero, to the material property.
        body.material.SetVector("_EffectColor", color ?? Color.clear);
        if (mirrorBody != null)
        {
            mirrorBody.material.SetVector("_EffectColor", color ?? Color.clear);
        }
    }

    //アニメ変更して良いかの確認
    public bool IsEnded { get; private set; }

    //アニメ変更
    public void SetAction(CharaAction action, int step = 0, bool forceInit = false)
    {
        // While FixAction holds a value, every request is replaced by that fixed action.
        if (fixAction != null)
        {
            action = fixAction.Value;
        }

        if (!animations.TryGetValue(action, out var sections))
        {
            Debug.LogError($"Animations is Not Initialized. {action}");
            return;
        }

        // Trace with delayFrame 4: after Walk sets actionDelay to 4, the next four Idling requests
        // are turned back into Walk, and the fifth one is applied.
        if (InDelayAction && !forceInit && currentAction != action && action == CharaAction.Idling && actionDelay > 0)
        {
            actionDelay--;
            action = currentAction;
        }
        else
        {
            // Only Walk arms the delay; any other accepted action clears it.
            actionDelay = action == CharaAction.Walk ? delayFrame : 0;
        }

        // アニメ変更なし
        if (!forceInit && currentAction == action && !IsEnded)
        {
            // A repeated request for the current action does not restart it. A step only nudges
            // the frame counter of a non-auto section, and the next FixedUpdate carries out any
            // section change that follows.
            if (step != 0)
            {
                if (currentActionSection >= sections.Count)
                {
                    return;
                }
                if (sections[currentActionSection].auto)
                {
                    return;
                }
                currentSectionFrame += step;
            }
            return;
        }

        //アニメ変更
        currentAction = action;
        currentActionSection = 0;
        currentSectionFrame = step;
        IsEnded = false;
        // A non-zero start step is resolved at once with wrapping. For Idling (20, 20), step 25
        // gives section 1 at frame 5, and step -3 gives section 1 at frame 17.
        if (currentSectionFrame != 0)
        {
            UpdateSection(ref currentSectionFrame, ref currentActionSection, true);
        }
        SetPose(sections[currentActionSection]);
    }

    //画像の切り替え更新
    private void SetPose(ActionSection section)
    {
        body.sprite = sprites.poses[section.pose];
        if (mirrorBody != null)
        {
            mirrorBody.sprite = body.sprite;
        }
        currentPose = section.pose;

        // Each callback fires once, on entry to the section, because SetPose is only called when
        // the section index changes.
        if (section.trigger)
        {
            onPoseChanged?.Invoke(currentAction, section.pose);
        }
        if (section.foot)
        {
            onFooting?.Invoke();
        }
        if (section.se != null)
        {
            onPlaySound?.Invoke(section.se.Value);
        }
    }

    private int currentActionSection = 0;
    private float currentSectionFrame = 0;

    //アニメーションの更新
    private void UpdateAnimation()
    {
        if (IsEnded)
        {
            return;
        }

        var sections = animations[currentAction];
        // The bounds check guards against an index left past the end.
        if (currentActionSection < sections.Count && sections[currentActionSection].auto)
        {
            currentSectionFrame += AutoScale;
        }

        var beforSection = currentActionSection;
        // Only the actions that IsLoopAction lists wrap around; for all others a true result means
        // the action is over.
        var isEnd = UpdateSection(ref currentSectionFrame, ref currentActionSection, currentAction.IsLoopAction());
        // If the section index is unchanged, the sprite stays as it is.
        if (!isEnd && beforSection != currentActionSection)
        {
            SetPose(sections[currentActionSection]);
        }
        else if (isEnd)
        {
            // IsEnded stops further updates until SetAction or FixAction starts a new action.
            IsEnded = true;
            onPoseChanged?.Invoke(currentAction, null);
        }
    }

    //セクションの更新
    private bool UpdateSection(ref float currentSectionFrame, ref int currentActionSection, bool loop = false)
    {
        // 変更なし
        if (0 <= currentSectionFrame && currentSectionFrame < 1)
        {
            return false;
        }

        //セクション切り替え
        var sections = animations[currentAction];
        // Trace for Walk (15, 8, 15, 8): at frame 15.5 in section 0, the loop subtracts 15,
        // leaving frame 0.5 in section 1, and stops. The while loop lets one large step cross
        // several sections.
        var count = sections.Count;
        while (true)
        {
            if (currentSectionFrame < 0)
            {
                //前のセクションに戻る
                var backSection = currentActionSection - 1;
                if (!loop && backSection < 0)
                {
                    // At the first section of a non-looping action, moving backwards ends the
                    // action; the counters are left unchanged.
                    return true;
                }
                // Adding count before taking the modulo keeps the index non-negative: -1 with
                // count 2 becomes section 1.
                currentActionSection = (backSection + count) % count;
                currentSectionFrame += sections[currentActionSection].frame;
                continue;
            }

            if (currentSectionFrame >= sections[currentActionSection].frame)
            {
                //次のセクションに進む
                var nextSection = currentActionSection + 1;
                if (!loop && nextSection >= count)
                {
                    // Past the last section of a non-looping action, the frame counter is left
                    // unreduced and the index stays on the final section.
                    return true;
                }
                currentSectionFrame -= sections[currentActionSection].frame;
                currentActionSection = nextSection % count;
                continue;
            }
            break;
        }
        return false;
    }

    private void FixedUpdate()
    {
        if (!IsInit)
        {
            return;
        }
        // The animation update runs before the flip update, so the pose and the facing change on
        // the same tick.
        UpdateAnimation();
        UpdateFlip();
    }

    public void SetMirror()
    {
        // 本体
        var parent = new GameObject("mirror");
        parent.transform.parent = transform.parent;
        // A negative y scale turns the reflection upside down, and the 0.5 halves its height. The
        // parent shares this object's own parent.
        parent.transform.localScale = new Vector3(1, -0.5f, 1);
        parent.transform.localPosition = Vector3.zero;

        // ミラー
        var mirror = new GameObject("mirror");
        mirror.transform.parent = parent.transform;
        mirror.transform.localScale = Vector3.one;
        mirrorBody = mirror.AddComponent<SpriteRenderer>();
        // The mirror is drawn on the "Tile" sorting layer at order -10.
        mirrorBody.sortingLayerName = "Tile";
        mirrorBody.sortingOrder = -10;

        mirrorBody.material = body.material;
        mirrorBody.sprite = body.sprite;
        SetPosition(body.transform.localPosition);
        // Assigning Alpha to itself re-applies the body's current opacity, so the new mirror gets
        // its quarter value.
        Alpha = Alpha;
    }

    private CharaAction? fixAction = null;
    public void FixAction(CharaAction? action)
    {
        fixAction = action;
        if (action != null)
        {
            // Marking the current action as ended makes the SetAction call below restart from
            // section 0 instead of continuing. Passing null only lifts the lock and leaves the
            // animation as it is.
            IsEnded = true;
            onPoseChanged?.Invoke(CurrentAction, null);
            SetAction(action.Value);
        }
    }
}
