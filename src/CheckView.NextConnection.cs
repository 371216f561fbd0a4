/*
 * Draws a link from the WorldPlace that is this object's parent to another place with a
 * LineRenderer, and reveals the link by moving the material's "_Progress" value from 0 to 1.
 * OpenPlace is a coroutine that animates the line over about one second of fixed steps and, near
 * the end, starts the target place's PopOpen. IsConnected reports true only when the link is
 * flagged and the target reports itself opened. OpenPlace writes to the renderer that Start
 * caches, so Start has to run before it.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class NextConnection : MonoBehaviour
{
    [SerializeField] private WorldPlace     nextPlace      = default;
    [SerializeField] private WorldDirection startDirection = default;
    [SerializeField] private WorldDirection endDirection   = default;
    [SerializeField] private bool           isTrigger      = default;

    [SerializeField] private int curveRadius = 32;
    [SerializeField] private float relayPoint = 0.5f;
    [Header("Line")]
    [SerializeField] private Texture        road           = default;
    [SerializeField] private Texture        rule           = default;

    private LineRenderer line;
    private bool isConnected;


    /// <summary>
    /// From is looked up on the parent transform at every access, so the connection must sit
    /// directly under its source place.
    /// </summary>
    public WorldPlace   From           => transform.parent.GetComponent<WorldPlace>();
    public WorldPlace   To             => nextPlace;
    public WorldDirection NextDirection => startDirection;
    public WorldDirection PrevDirection => endDirection;
    public bool         IsTrigger       => isTrigger;
    public bool         IsConnected
    {
        // Needs both the flag and the target being opened, so a closed target hides the connection
        // without the flag changing.
        get => isConnected && nextPlace.IsOpened;
        set
        {
            // The setter snaps the shader progress to fully drawn or hidden with no animation. It
            // fetches the renderer itself, so it also works before Start has cached it.
            if (TryGetComponent<LineRenderer>(out var renderer))
            {
                renderer.material.SetFloat("_Progress", value ? 1 : 0);
            }
            isConnected = value;
        }
    }

    private void Start()
    {
        line = GetComponent<LineRenderer>();
        line.material.mainTexture = road;
        line.material.SetTexture("_FadeRule", rule);

        line.startColor = Color.white;
        line.endColor = Color.white;
    }

    public IEnumerator OpenPlace(bool popOpen = true)
    {
        // A link that is already connected to an opened place skips the animation.
        if (isConnected && nextPlace.IsOpened)
        {
            yield break;
        }

        var wait = new WaitForFixedUpdate();
        float progress = 0;
        Coroutine openCoroutine = null;
        while (progress < 1)
        {
            // A step of fixedDeltaTime per fixed update takes progress from 0 to 1 in about one
            // second, which is 50 iterations at a 0.02 step.
            progress = Mathf.MoveTowards(progress, 1, Time.fixedDeltaTime);
            line.material.SetFloat("_Progress", progress);
            // The null check starts PopOpen only once, at the first step where progress reaches
            // 0.9.
            if (popOpen && progress >= 0.9 && openCoroutine == null)
            {
                openCoroutine = StartCoroutine(nextPlace.PopOpen(5));
            }
            yield return wait;
        }

        // The link is flagged only after PopOpen finishes. When popOpen is false the coroutine is
        // null, and yielding null waits one frame.
        yield return openCoroutine;

        isConnected = true;
    }

}
