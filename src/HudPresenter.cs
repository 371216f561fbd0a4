/*
 * Base for HUD elements that move between hidden (Progress 0) and shown (Progress 1); each
 * subclass maps Progress to a visual. On the first Update it sets Progress to 0 and, when
 * playOnStart is set, starts showing. Play stops any running transition, then either animates
 * toward the target or jumps to it. After hiding, it deactivates the object unless ZeroDeactive
 * returns false.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public abstract class HudPresenter : MonoBehaviour
{
    public int animationFrame = 15;
    [SerializeField] bool playOnStart = true;
    [SerializeField, Tooltip("重いUIに対して最低限の描画を保証する")] 
    bool ensureMinRender = false;
    bool initialized;

    protected abstract float Progress { get; set; }
    protected virtual bool ZeroDeactive { get => true; }

    public bool IsPlaying => routine != null;
    private Coroutine routine;

    public virtual void ResetOrigin() { }

    void Update()
    {
        if (!initialized)
        {
            initialized = true;
            Progress = 0;
            if (playOnStart)
            {
                Play(true);
            }
        }
    }

    public void Play(bool show, bool animation = true)
    {
        // Marking initialized here stops a later first Update from resetting Progress or
        // auto-playing over this call.
        initialized = true;
        if (routine != null)
        {
            StopCoroutine(routine); 
            routine = null;
        }
        if (animation)
        {
            // The object must be active before StartCoroutine, because Unity cannot start
            // coroutines on inactive objects.
            gameObject.SetActive(true);
            routine = StartCoroutine(PresentRoutine(show));
        }
        else
        {
            Progress = show ? 1 : 0;
            SwitchPresent(show);
        }
    }

    IEnumerator PresentRoutine(bool show)
    {
        gameObject.SetActive(true);
        float v = Progress;
        float target = show ? 1 : 0;
        var wait = ensureMinRender ? null : new WaitForFixedUpdate();
        while (v != target)
        {
            float dt = ensureMinRender ? Mathf.Min(Time.deltaTime, 0.05f) : Time.fixedDeltaTime;
            // A full transition lasts animationFrame/60 seconds, so the default 15 gives 0.25 s.
            // With ensureMinRender, it steps every frame and caps dt at 0.05. A slow frame then
            // advances at most 0.2, so at least 5 frames get drawn.
            v = Mathf.MoveTowards(v, target, dt * 60 / animationFrame);
            Progress = v;

            yield return wait;
        }
        SwitchPresent(show);
        routine = null;
    }

    void SwitchPresent(bool show)
    {
        if (show)
        {
            gameObject.SetActive(true);
        }
        else if (ZeroDeactive)
        {
            gameObject.SetActive(false);
        }
    }
}
