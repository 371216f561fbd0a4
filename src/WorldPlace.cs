/*
 * One selectable node on the world map. WorldEngine calls Setup first, which sets the type, story
 * state and visibility, applies visuals through PlaceLoader and caches the outgoing lines by
 * direction. It then calls RegisterPrevLine for incoming lines and RefreshConnect to decide which
 * outgoing lines start connected and which are queued for the reveal. NextPlace reads the
 * direction cache to move the cursor, and PopOpen animates a closed place appearing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class WorldPlace : MonoBehaviour
{
    [SerializeField] PlaceID id;
    [Disabled, SerializeField] StoryData.State activeState = default;
    /// <summary>
    /// Each direction holds either an outgoing line with its To place or an incoming line with its
    /// From place. Because entries are added with Add, the same direction used twice throws.
    /// </summary>
    readonly Dictionary<WorldDirection, (NextConnection line, WorldPlace place)?> cachedConnection
        = new Dictionary<WorldDirection, (NextConnection line, WorldPlace place)?>();
    NextConnection[] nexts;
    bool isCleared;

    public PlaceID ID => id;
    public PlaceType Type { get; private set; }
    public SpriteRenderer pin;

    /// <summary>
    /// Tries the cached line for dir first. If it is missing or not connected, it searches
    /// connected neighbours for one whose connected entry in the opposite direction points back
    /// here. For example, pressing right can reach a neighbour whose left entry is a connected line
    /// to this place.
    /// </summary>
    public WorldPlace NextPlace(WorldDirection dir)
    {
        if (cachedConnection.TryGetValue(dir, out var t))
        {
            if (t?.line.IsConnected == true)
            {
                return t.Value.place;
            }
        }
        var invert = dir.Invert();
        foreach (var pair in cachedConnection.Values)
        {
            if (pair?.line.IsConnected == true)
            {
                foreach (var (fromDir, pair2) in pair.Value.place.cachedConnection)
                {
                    if (fromDir == invert)
                    {
                        if (pair2?.line.IsConnected == true)
                        {
                            if (pair2?.place == this)
                            {
                                return pair.Value.place;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }
    public bool IsOpened => gameObject.activeSelf;
    /// <summary>
    /// Safe means there is no active battle, or the battle has no enemy members.
    /// </summary>
    public bool IsSafe => (ActiveBattle?.battle.enemy.members.Count ?? 0) == 0;

    public bool IsPinned => pin != null;

    public StoryData.State ActiveState => activeState;

    public (StoryData.State state, StoryData.Battle battle)? RandomBattle { get; set; }

    /// <summary>
    /// Only the first battle of the active state counts.
    /// </summary>
    public (StoryData.State state, StoryData.Battle battle)? ActiveBattle
        => ActiveState != null && ActiveState.battles.Count > 0
        ? (ActiveState, ActiveState.battles[0])
        : ((StoryData.State state, StoryData.Battle battle)?)null;

    public bool IsPopEnded { get; private set; }

    /// <summary>
    /// Expects one call per instance, since cachedConnection is never cleared. Type and state are
    /// set before SetupPlace because that method reads IsSafe, Type and ActiveState.
    /// </summary>
    public void Setup(PlaceType type, StoryData.State state, bool isOpened, bool isCleared)
    {
        this.Type = type;
        activeState = state;
        this.isCleared = isCleared;
        gameObject.SetActive(isOpened);
        PlaceLoader.Instance.SetupPlace(this);
        if (nexts == null)
        {
            nexts = GetComponentsInChildren<NextConnection>(true);
        }
        foreach (var line in nexts)
        {
            RegisterLineCache(line.NextDirection, line, line.To);
        }
    }

    public void RegisterPrevLine(NextConnection line)
    {
        RegisterLineCache(line.PrevDirection, line, line.From);
    }

    void RegisterLineCache(WorldDirection dir, NextConnection line, WorldPlace place)
    {
        cachedConnection.Add(dir, (line, place));
    }

    /// <summary>
    /// A closed or uncleared place disconnects all its outgoing lines. A cleared place with an
    /// opened target connects the line right away, unless isNowCleared is true; then the line stays
    /// disconnected and is queued with true so it can animate. Every other line stays disconnected,
    /// and trigger lines whose target has an active state are queued with false. Every line must
    /// have a non-null To.
    /// </summary>
    public void RefreshConnect(bool isNowCleared, ref List<(NextConnection, bool)> openConnectings)
    {
        if (nexts == null)
        {
            nexts = GetComponentsInChildren<NextConnection>(true);
        }
        var endAllConnection = !IsOpened || !isCleared;
        foreach (var line in nexts)
        {
            if (endAllConnection)
            {
                line.IsConnected = false;
            }
            else if (isCleared && FluffySession.IsOpenedPlace(line.To.ID))
            {
                if (isNowCleared)
                {
                    line.IsConnected = false;
                    openConnectings.Add((line, true));
                }
                else
                {
                    line.IsConnected = true;
                }
            }
            else
            {
                line.IsConnected = false;
                if (line.IsTrigger && line.To.ActiveState != null)
                {
                    openConnectings.Add((line, false));
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for a place that is already open. The scale follows v = 1.5 - 0.5x², where x
    /// goes from -1 to 1, so it starts at 1, peaks at 1.5 at the midpoint (x = 0) and settles back
    /// at 1. With a speed of 2.5 and a fixed step of 0.02, progress rises by 0.05 per tick, which
    /// is 20 ticks.
    /// </summary>
    public IEnumerator PopOpen(float speed = 5)
    {
        if (IsOpened)
        {
            yield break;
        }
        if (pin != null)
        {
            pin.gameObject.SetActive(false);
        }
        gameObject.SetActive(true);
        float progress = 0f;
        while (progress < 1f)
        {
            progress = Mathf.MoveTowards(progress, 1f, Time.fixedDeltaTime * speed);
            {
                float x = 2f * (progress - 0.5f);
                float v = 1.5f - 0.5f * x * x;
                transform.localScale = new Vector3(v, v, 1f);
            }
            yield return new WaitForFixedUpdate();
        }
        if (pin != null)
        {
            SoundPlayer.Ring(SE.pikon);
            pin.gameObject.SetActive(true);
            progress = 0f;
            while (progress < 1f)
            {
                // The pin repeats the same curve ten times faster, after the place has finished
                // its pop.
                progress = Mathf.MoveTowards(progress, 1f, Time.fixedDeltaTime * speed * 10);
                float x = 2f * (progress - 0.5f);
                float v = 1.5f - 0.5f * x * x;
                pin.transform.localScale = new Vector3(v, v, 1f);
                yield return new WaitForFixedUpdate();
            }
        }
        // Pop effects are applied again once the place is visible.
        PlaceLoader.Instance.SetPopEffect(this);
    }

    public void SetPin(SpriteRenderer pin)
    {
        this.pin = pin;
    }
}
