/*
 * Event commands that drive a shared world tree scene and its event camera. The tree is created on
 * first use of Tree and kept in a static field across commands. TreeBeginCmd puts it behind the
 * curtain, and TreeEndCmd fades, clears the curtain and destroys it. Other commands pan or shake
 * the camera, play effects, change phase or cleanliness, and run the ending credit scroll.
 * Commands that need time return a coroutine, and skip drops the waits or jumps to the end state.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

abstract class TreeCmd : EventCmd
{
  /// <summary>
  /// Static, so all tree commands share one instance until DestroyTree clears it; the next access
  /// creates a new tree set to the current phase.
  /// </summary>
  static WorldTree s_tree;
  protected WorldTree Tree
  {
    get
    {
      if (s_tree == null)
      {
        s_tree = Object.Instantiate(AddressablePrefabLoader.Load<WorldTree>("WorldTree")).GetComponent<WorldTree>();
        s_tree.SetCurrentPhase();
      }
      return s_tree;
    }
  }
  public static void DestroyTree()
  {
    if (s_tree != null)
    {
      Object.Destroy(s_tree.gameObject);
      s_tree = null;
    }
  }
}

class TreeBeginCmd : TreeCmd, ISyncableEvent
{
  public override IEnumerator Execute(bool skip)
  {
    Tree.Scale = 1.0f;
    // Shows the tree as the curtain through the texture image it activates.
    BattleEngine.ui.SetCurtain(Tree.transform, Tree.ActivateTextureImage());

    var cam = Tree.EventCamera;
    var place = FluffySession.CurrentPlaceId;
    // The camera starts at the current place, or at args[1] parsed as a PlaceID, with no pan time.
    if (args.Length > 1)
    {
      place = Enum.Parse<PlaceID>(args[1]);
    }
    cam.SetTarget(SingletonBehaviour<WorldMapTable>.Instance.GetPos(place, 1.0f), 0.0f, false);
    cam.UpdateCamera();
    return null;
  }
}

class TreeEndCmd : TreeCmd
{
  public override IEnumerator Execute(bool skip)
  {
    // The tree is hidden first; the fade goes to black over half of args[1] seconds (default 1)
    // and back over the other half.
    Tree.gameObject.SetActive(false);
    if (!skip)
    {
      float sec = args.Length > 1 ? EventParser.ParseF(args[1]) : 1.0f;
      yield return BattleEngine.ui.SetCurtainFade(Color.black, sec / 2);
      yield return BattleEngine.ui.SetCurtainFade(null, sec / 2);
    }
    BattleEngine.ui.SetCurtain(null, null);
    DestroyTree();
  }
}

class TreePosCmd : TreeCmd, ISyncableEvent
{
  public override IEnumerator Execute(bool skip)
  {
    var cam = Tree.EventCamera;
    cam.SetTarget(EventParser.ParsePlacePos(args[1]), 0.0f, false);
    cam.UpdateCamera();
    return null;
  }
}

class TreePanCmd : TreeCmd, ISyncableEvent
{
  public override IEnumerator Execute(bool skip)
  {
    // args[2] is the pan duration, forced to 0 on skip so the camera jumps.
    var time = EventParser.ParseF(args[2]);
    if (skip)
    {
      time = 0.0f;
    }
    Tree.EventCamera.SetTarget(EventParser.ParsePlacePos(args[1]), time, true);
    return null;
  }
}

class TreeWaitPanCmd : TreeCmd
{
  public override IEnumerator Execute(bool skip)
  {
    if (skip) return null;
    return Tree.EventCamera.WaitPan();
  }
}

class TreeEffectCmd : TreeCmd
{
  public override IEnumerator Execute(bool skip)
  {
    if (skip) yield break;
    // The effect prefab name is built from args[1], and a null result ends the command. The effect
    // is placed at args[2] on the tree's layer, and its callback rings thunder at step 1 and
    // shakes the camera at step 2.
    var task = AddressablePrefabLoader.LoadAsync<TreeEffect>("Tree" + args[1] + "Effect", Tree.transform);
    yield return new WaitUntil(() => task.IsCompleted);
    var effect = task.Result;
    if (effect == null) yield break;

    effect.gameObject.layer = Tree.gameObject.layer;
    effect.transform.localPosition = EventParser.ParsePlacePos(args[2]);

    SoundPlayer.Ring(SE.thunder);
    yield return effect.Play(i =>
    {
      if (i == 1) { SoundPlayer.Ring(SE.thunder); }   // 雷鳴
      if (i == 2) { Tree.EventCamera.Vibrate(3.0f, 2.0f); }   // 振動
    });
  }
}

class TreePhaseCmd : TreeCmd, IDontSkipEvent
{
  public override IEnumerator Execute(bool skip)
  {
    // Sets the phaseN event flag, then moves the tree to that phase over 5 s, or at once on skip.
    // With "reset" as args[2], the phase is set again with no transition and the camera limit is
    // updated to the tree's limit rect.
    var phase = int.Parse(args[1]);
    FluffySession.SetEventFlag(Enum.Parse<EventFlag>($"phase{phase}"));
    Tree.SetPhase(phase, skip ? 0 : 5);
    if (!skip)
    {
      yield return new WaitForSecondsRealtime(5);
    }
    if (!skip && args.Length >= 3 && args[2] == "reset")
    {
      Tree.SetPhase(phase, 0);
      Tree.EventCamera.SetLimit(Tree.LimitRect);
    }
  }
}

class TreeCleanCmd : TreeCmd
{
  public override IEnumerator Execute(bool skip)
  {
    // Cleans the place named in args[1] over 5 s and waits for it, or cleans it instantly on skip.
    Tree.SetClean(Enum.Parse<PlaceID>(args[1]), skip ? 0 : 5);
    if (!skip)
    {
      yield return new WaitForSecondsRealtime(5);
    }
  }
}

class TreeVibCmd : TreeCmd, ISyncableEvent
{
  public override IEnumerator Execute(bool skip)
  {
    if (skip) return null;
    var str = EventParser.ParseF(args[1]);
    Tree.EventCamera.Vibrate(str, 2.0f);
    return null;
  }
}

class TreeOffsetCmd : TreeCmd, ISyncableEvent
{
  public override IEnumerator Execute(bool skip = false)
  {
    // Shifts the camera from its current position by the offset in args[1] onward, with no pan.
    var pos = Tree.EventCamera.CurrentCamPos + EventParser.ParsePos(args[1..]);
    Tree.EventCamera.SetTarget(pos, 0.0f, false);
    Tree.EventCamera.UpdateCamera();
    return null;
  }
}

class TreeStartEndingCurtainCmd : TreeCmd
{
  public override IEnumerator Execute(bool skip)
  {
    // The camera pans vertically to the opening place's height while keeping its current x.
    var org = Tree.EventCamera.CurrentCamPos;
    var target = SingletonBehaviour<WorldMapTable>.Instance.GetPos(PlaceID.opening, 1.0f);
    target.x = org.x;
    if (skip)
    {
      Tree.EventCamera.SetTarget(target, 0.0f, false);
      Tree.EventCamera.UpdateCamera();
      yield break;
    }

    yield return new WaitForSeconds(1.0f);

    var curtain = Object.Instantiate(AddressablePrefabLoader.Load<EndingCurtain>(null));
    BattleEngine.ui.AddCurtainObj(curtain.transform);
    // Each argument is a tab-separated command: space, credit followed by its text, or members
    // followed by a count.
    foreach (var c in args[1..])
    {
      var s = c.Split('\t');
      if (s[0] == "space")
      {
        curtain.AddSpace();
      }
      else if (s[0] == "credit")
      {
        curtain.AddCredit(s[1]);
      }
      else if (s[0] == "members")
      {
        // members [explore member count]
        int i = 0;
        int exploredMemberNum = int.Parse(s[1]);
        // Lists each unique character that joined, died or left, skipping none and fluffy. If
        // fewer than the count were listed, party members with no unique id fill the gap, most
        // battles first and lower id on ties; a count of 5 with 3 listed adds up to 2. Fluffy
        // always comes last.
        foreach (UniqueID uid in Enum.GetValues(typeof(UniqueID)))
        {
          if (uid == UniqueID.none || uid == UniqueID.fluffy) continue;
          var state = FluffySession.GetUniqueState(uid);
          if (state == UniqueState.joined || state == UniqueState.dead || state == UniqueState.left)
          {
            curtain.AddMember(uid);
            i++;
          }
        }
        if (i < exploredMemberNum)
        {
          var modLess = FluffySession.PartyMembers.FindAll(c => c.unique == UniqueID.none);
          modLess.Sort((c1, c2) =>
          {
            var v = c1.history.battles.CompareTo(c2.history.battles);
            if (v == 0) return c1.id.CompareTo(c2.id);
            return -v;
          });
          for (int j = 0; j < Math.Min(exploredMemberNum - i, modLess.Count); j++)
          {
            curtain.AddMember(modLess[j]);
          }
        }
        curtain.AddMember(UniqueID.fluffy);
      }
      else
      {
        Debug.LogError("Unknown ending curtain command: " + s[0]);
      }
    }
    var sec = curtain.PrepareScroll();
    // The pan time matches the scroll: distance divided by (sec / AnimationSpeed); a distance of
    // 100 with sec 40 and speed 2 gives 100 / 20 = 5.
    var camSec = Mathf.Abs(target.y - org.y) / (sec / EndingCurtain.AnimationSpeed);
    Tree.EventCamera.SetTarget(target, camSec, true);
    // Waits for the scroll to finish, then for the pan.
    yield return curtain.Scroll();
    yield return Tree.EventCamera.WaitPan();
  }
}
