/*
 * Runs the world map scene. Start prepares every place from session data in two passes, links each
 * connection at both ends, puts the cursor on the saved place, and, if places are waiting to be
 * revealed, records them as opened, autosaves and plays the reveal. FixedUpdate reads input only
 * while no battle is starting and no reveal is running. Arrow buttons step between connected
 * places, and the stick pans the view. OK starts the chosen battle, while Pause, Menu or Cancel
 * opens a menu after hiding the HUD. current, popConnections and popPinned are the state these
 * steps share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class WorldEngine : MonoBehaviour
{
    [Header("debug")]
    [SerializeField] DebugDataLoader debugLoader = new DebugDataLoader();

    [SerializeField] WorldCursor cursor = default;
    [SerializeField] WorldTree tree = default;
    [SerializeField] BattleCamera battleCamera = default;
    [SerializeField] Canvas canvas = default;
    [SerializeField] WorldMenuInfo menuInfo = default;
    [SerializeField] PlaceInfo placeInfo = default;
    [SerializeField] WorldActionInfo actionInfo = default;
    [SerializeField] int quantizeCell = 0;
    [SerializeField] bool fullOpen = false;
    WorldPlace current;
    Coroutine battleCoroutine;
    /// <summary>
    /// Lines still to animate, each with a flag. RefreshConnect sets the flag to true for lines
    /// from a newly opened place to places already open, and to false for trigger lines that lead
    /// to a place with an active state.
    /// </summary>
    List<(NextConnection line, bool isNewlyConnected)> popConnections = new List<(NextConnection line, bool)>();
    /// <summary>
    /// A pinned place that is still closed. If there are several, the last one found wins.
    /// </summary>
    WorldPlace popPinned;
    static StoryData.State sTmpState;

    void Start()
    {
        fullOpen = false;
        // Takes the race of the first party member, so the party must have at least one member.
        cursor.Setup(FluffySession.PartyMembers[0].Race);
        tree.SetCurrentPhase();
        battleCamera.SetLimit(tree.LimitRect);

        // Includes inactive objects, because place.Setup deactivates every place that is not
        // opened.
        var places = GetComponentsInChildren<WorldPlace>(true);
        foreach (var place in places)
        {
            var isOpened = FluffySession.IsOpenedPlace(place.ID) || fullOpen;
            var isCleared = FluffySession.HasClearFlag(place.ID) || fullOpen;
            var p = FluffySession.ResolvePlace(place.ID);
            // A place the session cannot resolve falls back to the forest type.
            place.Setup(p?.type ?? PlaceType.forest, FluffySession.GetActiveState(p), isOpened, isCleared);
            if (place.IsPinned && !place.IsOpened)
            {
                popPinned = place;
            }
        }
        // This second pass needs the first one finished, because RefreshConnect reads each
        // target's ActiveState, which is set in Setup.
        foreach (var place in places)
        {
            place.RefreshConnect(FluffySession.IsNowOpenedPlace(place.ID), ref popConnections);
            if (place.IsOpened && place.IsSafe && place.ActiveState == null)
            {
                // A practice battle is assigned only to open, safe places that have no story
                // state.
                place.RandomBattle = FluffySession.ResolvePracticeBattle(place.ID);
            }
        }
        foreach (var line in GetComponentsInChildren<NextConnection>(true))
        {
            var to = line.To;
            if (to == null)
            {
                continue;
            }
            // Setup cached only the outgoing end of each line. Registering the incoming end lets
            // NextPlace work from both places. A place must not have two lines in the same
            // direction, or the Add call throws.
            to.RegisterPrevLine(line);
        }

        // If the saved place is missing or inactive, the first place that can be entered is used
        // instead.
        if (!TryMove(System.Array.Find(places, p => p.ID == FluffySession.CurrentPlaceId)))
        {
            TryMove(System.Array.Find(places, p => p.gameObject.activeSelf));
        }
        battleCamera.SetTarget(cursor);

        sTmpState = null;
        menuInfo.SetNew(FluffySession.HasUpdated);

        // Targets of the false-flagged trigger lines and the pinned place are marked open and
        // autosaved before the animation, so the reveal is already saved even if the animation
        // does not finish.
        if (IsPopping())
        {
            foreach (var (line, isEnded) in popConnections)
            {
                if (!isEnded)
                {
                    FluffySession.AddOpenPlace(line.To.ID);
                }
            }
            if (popPinned != null)
            {
                FluffySession.AddOpenPlace(popPinned.ID);
            }
            FluffySession.Save(Slot.auto);
            StartCoroutine(PopPlaces());
        }
    }

    void FixedUpdate()
    {
        // Input is ignored while a battle is starting or a reveal is running, but the camera still
        // updates every tick.
        if (IsControllable())
        {
            var stick = FluffyInput.GetRightStick();
            // The right stick wins. The move input acts as a stick only while ShiftL is held, and
            // any stick input skips stepping between places.
            if (stick == null && FluffyInput.IsPress(CButton.ShiftL))
            {
                stick = FluffyInput.GetMove();
            }
            if (stick == null)
            {
                WorldPlace newPlace = null;
                // Only the first pressed button is used, checked in the order Left, Right, Down,
                // Up.
                if (FluffyInput.IsDown(CButton.Left))
                {
                    newPlace = current.NextPlace(CButton.Left.Dir());
                }
                else if (FluffyInput.IsDown(CButton.Right))
                {
                    newPlace = current.NextPlace(CButton.Right.Dir());
                }
                else if (FluffyInput.IsDown(CButton.Down))
                {
                    newPlace = current.NextPlace(CButton.Down.Dir());
                }
                else if (FluffyInput.IsDown(CButton.Up))
                {
                    newPlace = current.NextPlace(CButton.Up.Dir());
                }
                if (newPlace != null)
                {
                    if (TryMove(newPlace))
                    {
                        SoundPlayer.Ring(SE.cursor);
                        // Returning here skips the OK and menu checks on the tick when the cursor
                        // moved.
                        return;
                    }
                }
            }
            if (FluffyInput.IsDown(CButton.OK))
            {
                // The place's story battle is preferred over its practice battle. With neither, OK
                // does nothing.
                var battle = current.ActiveBattle ?? current.RandomBattle;
                if (battle == null)
                {
                    return;
                }
                sTmpState = battle.Value.state;
                var jpn = battle.Value.battle;
                SoundPlayer.Ring(SE.ok);
                // battleCoroutine is never cleared here, so control stays locked until the battle
                // scene takes over.
                battleCoroutine = StartCoroutine(StartBattle(jpn));
            }
            else if (FluffyInput.IsDown(CButton.Pause))
            {
                SoundPlayer.Ring(SE.pause);
                SyncEnabled(false);
                FluffyNavi.PopSlotMenu(SaveLoadMenu.Mode.save, this);
            }
            else if (FluffyInput.IsDown(CButton.Menu) ||
            cursor.Offset == Vector2.zero && FluffyInput.IsDown(CButton.Cancel))
            {
                SoundPlayer.Ring(SE.pause);
                SyncEnabled(false);
                FluffyNavi.Pop(FluffyMenu.PartyEditMenu, this);
            }
            else
            {
                if (cursor.Offset != Vector2.zero && FluffyInput.IsDown(CButton.Cancel))
                {
                    cursor.Offset = Vector2.zero;
                }
                if (stick != null && stick.Value.sqrMagnitude > 0f)
                {
                    // The offset grows by 8 units per tick at full stick. The absolute point is
                    // clamped to the camera limits and then stored back as an offset. For example,
                    // a marker at (100,50) with stick (1,0) gives (108,50), which is clamped and
                    // then stored as (8,0) or less.
                    var offset = cursor.Offset + 8f * stick.Value;
                    var pos = (Vector2)cursor.transform.localPosition;
                    var pos2 = pos + offset;
                    battleCamera.ClampPos(ref pos2);
                    cursor.Offset = pos2 - pos;
                }
            }
        }
        battleCamera.UpdateCamera();
    }

    void OnEnable()
    {
        // Shows the HUD again whenever the component is enabled, which pairs with the
        // SyncEnabled(false) calls made before opening menus.
        SyncEnabled(true);
        if (menuInfo != null)
        {
            menuInfo.SetNew(FluffySession.HasUpdated);
        }
    }

    bool IsPopping() => popConnections.Count > 0 || popPinned != null;

    bool IsControllable()
    {
        if (battleCoroutine != null)
        {
            return false;
        }
        if (IsPopping())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// All waits use real time, so the scene's timeScale does not slow the reveal. The pinned place
    /// is shown first: the view pans to it, the place pops, and the cursor returns home. Then every
    /// queued line animates at once.
    /// </summary>
    IEnumerator PopPlaces()
    {
        yield return new WaitForSecondsRealtime(0.75f);
        if (popPinned != null)
        {
            var wait1s = new WaitForSecondsRealtime(1f);
            var pos = (Vector2)popPinned.transform.localPosition;
            battleCamera.ClampPos(ref pos);
            // UpdateCursor has already set Offset to zero, so Position is the marker's base
            // position and this offset moves the view exactly onto the clamped pin position.
            cursor.Offset = pos - cursor.Position;
            yield return wait1s;
            yield return popPinned.PopOpen(2.5f);
            yield return wait1s;
            UpdateCursor();
            yield return new WaitForSecondsRealtime(0.5f);
        }
        SoundPlayer.Ring(SE.puui);
        foreach (var (line, isEnded) in popConnections)
        {
            var end = !isEnded;
            if (end && line.To.ID == popPinned?.ID)
            {
                // The line into the pinned place is not given the ending animation, because that
                // place has already popped open above.
                end = false;
            }
            StartCoroutine(line.OpenPlace(end));
        }
        // Control stays locked until every queued line reports IsConnected. Clearing the queue and
        // popPinned then makes IsPopping false.
        yield return new WaitUntil(() => popConnections.TrueForAll(line => line.line.IsConnected));
        popConnections.Clear();
        popPinned = null;
    }

    void SyncEnabled(bool enabled)
    {
        // Without a canvas nothing is synced. The HUD presenters and every IUpdateSync under this
        // object are switched together.
        if (canvas == null)
        {
            return;
        }
        foreach (var presenter in canvas.GetComponentsInChildren<HudPresenter>(true))
        {
            presenter.Play(enabled, enabled);
        }
        foreach (var updateSync in GetComponentsInChildren<IUpdateSync>(true))
        {
            updateSync.UpdateEnabled = enabled;
        }
    }

    bool TryMove(WorldPlace place)
    {
        // Closed places are inactive, so this also blocks moving onto places that have not been
        // opened.
        if (place == null || !place.gameObject.activeSelf)
        {
            return false;
        }
        current = place;
        placeInfo.SetTarget(current);
        actionInfo.SetInfo(current);
        // The session's current place follows every successful move, so a later Start resumes from
        // here.
        FluffySession.CurrentPlaceId = place.ID;
        UpdateCursor();
        battleCamera.SetTarget(cursor, 0.2f);
        return true;
    }

    void UpdateCursor()
    {
        cursor.Offset = Vector2.zero;
        cursor.Position = current.transform.localPosition;
        // The marker walks on safe places and stands still on places that have enemies.
        cursor.SetAction(current.IsSafe ? CharaAction.Walk : CharaAction.Stop);
    }

    IEnumerator StartBattle(StoryData.Battle battle)
    {
        // Hides the HUD and zooms to 2 over 0.2 while the attack animation plays. Both must finish
        // before the music fades and the battle is handed over.
        cursor.Offset = Vector2.zero;
        foreach (var tweak in canvas.GetComponentsInChildren<HudPresenter>())
        {
            tweak.Play(false, false);
        }
        battleCamera.SetZoom(2, 0.2f);
        yield return cursor.AttackCursor();
        yield return battleCamera.WaitZoom();
        SoundPlayer.StopBGM(2f);
        FluffyNavi.StartBattle(battle);
    }
}
