/*
 * Shows a speech balloon for a character or for a system title. SetMessage loads the lines, sizes
 * the frame to fit the largest one and colors it. Show, a coroutine, then places the balloon,
 * types out each non-empty line, and waits for input or a timed delay before Close hides it.
 * ShowAsync runs the same coroutine and awaits a task that Close completes. While the owner gives
 * an anchor, FixedUpdate keeps moving the balloon beside that anchor and flips it to the other
 * side when it would leave the canvas. SetMessage must run before Show, because Show reads
 * messages and the rectTransform that ReserveSize caches.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class Balloon : MonoBehaviour
{
  /// <summary>
  /// Members the balloon reads: the name label; an optional world anchor to point at (null hides
  /// the arrow and uses a fixed position); LR, where a positive value puts the balloon on the
  /// right; and BodySize, which widens the gap from the anchor.
  /// </summary>
  public interface IOwner
  {
    string Name { get; }
    Vector2? BalloonAnchor { get; }
    int LR { get; }
    int BodySize { get; }
  }

  [SerializeField] Image messageFrame = null;
  [SerializeField] Image arrow = null;
  [SerializeField] Text nameLabel = null;
  [SerializeField] Text messageText = null;
  [SerializeField] Image pushMark = null;
  [SerializeField] Color baseColor = default;

  IOwner owner;
  Vector2? prevPos;
  string[] messages;
  RectTransform rectTransform;
  Canvas canvas;
  /// <summary>
  /// Created again at each Show, completed by Close, and awaited by ShowAsync.
  /// </summary>
  TaskCompletionSource<bool> answer;

  public void SetMessage(IOwner owner, string[] messages)
  {
    this.owner = owner;
    name = owner.Name + " voice";
    // On screens shorter than twice FluffyApp.windowH, the text uses a smaller font and tighter
    // line spacing.
    if (Screen.height < FluffyApp.windowH * 2)
    {
      messageText.fontSize = 24;
      messageText.lineSpacing = 1.0f;
    }
    SetMessage_(owner.Name, messages);
  }

  public void SetMessage(string title, string[] messages)
  {
    owner = null;
    name = title + " system";
    if (Screen.height < FluffyApp.windowH * 2)
    {
      messageText.fontSize = 24;
      messageText.lineSpacing = 1.0f;
    }
    SetMessage_(title, messages);
  }

  void SetMessage_(string title, string[] msgs)
  {
    // Turns literal backslash-n sequences into real line breaks before placeholders are expanded.
    messages = Array.ConvertAll(msgs, msg => msg.Replace("\\n", "\n"));
    EventParser.ParsePlaceholder(ref messages);
    nameLabel.text = title;
    // Every message is measured up front, so the frame keeps one size for the whole sequence.
    ReserveSize(messages);

    if (owner != null)
    {
      if (owner is IMember mem)
      {
        var color = SingletonMonoBehaviour<CharaLoader>.Instance.GetPartyColor(mem.Team.PartyColor, baseColor);
        messageFrame.color = color;
        arrow.color = color;
      }
      else
      {
        messageFrame.color = Color.white;
        arrow.color = Color.white;
      }
      // The arrow shows only when the owner gives an anchor to point at.
      arrow.gameObject.SetActive(owner.BalloonAnchor != null);
    }
    else
    {
      messageFrame.color = Color.white;
      arrow.gameObject.SetActive(false);
    }

    prevPos = null;
    pushMark.enabled = false;
  }

  public IEnumerator Show(bool auto = false)
  {
    if (owner?.BalloonAnchor != null)
    {
      AdjustPosition();
    }
    else
    {
      // With no anchor, the balloon sits 80 units above its anchor point in the parent.
      rectTransform.anchoredPosition = new Vector2(0, 80.0f);
    }

    answer = new TaskCompletionSource<bool>();
    messageText.text = "";
    gameObject.SetActive(true);
    yield return new WaitForSeconds(0.05f);

    foreach (var msg in messages)
    {
      // Empty lines are skipped without any wait.
      if (msg == "") continue;
      yield return ShowTexts(msg, auto);
    }

    Close();
  }

  public async Task ShowAsync(bool auto = false)
  {
    gameObject.SetActive(true);
    // StartCoroutine runs Show up to its first yield, which creates answer before it is awaited
    // here.
    StartCoroutine(Show(auto));
    await answer.Task;
  }

  IEnumerator ShowTexts(string msg, bool auto = false)
  {
    // Only owner messages are typed out one character at a time; system messages appear whole at
    // once.
    if (owner != null)
    {
      int speed = 1;
      // Shows prefixes up to one short of the full length, playing a voice sound and waiting speed
      // fixed steps for each; the full text is set after the loop. Once more than two characters
      // are shown, any input (outside auto mode) jumps straight to the full text.
      for (int i = 1; i < msg.Length; ++i)
      {
        SoundPlayer.Ring(SE.voice);
        messageText.text = msg[0..i];

        if (!auto && i > 2 && FluffyInput.IsAnyDown()) break;

        for (int j = 0; j < speed; ++j)
        {
          yield return new WaitForFixedUpdate();
        }
      }
    }

    SoundPlayer.Ring(SE.voice);
    messageText.text = msg;
    if (auto)
    {
      // Auto mode holds each line for 0.5 s plus 0.1 s per character, so 20 characters wait 2.5 s
      // of real time.
      yield return new WaitForSecondsRealtime(0.5f + 0.1f * msg.Length);
    }
    else
    {
      yield return WaitPush();
    }
  }

  public void Close()
  {
    pushMark.enabled = false;
    gameObject.SetActive(false);
    // Completes the task that ShowAsync is awaiting.
    answer.SetResult(true);
  }

  public IEnumerator WaitPush()
  {
    // The push mark appears only after 0.2 s; after that, any input ends the wait.
    yield return new WaitForSeconds(0.2f);
    pushMark.enabled = true;
    yield return new WaitUntil(() => FluffyInput.IsAnyDown());
  }

  /// <summary>
  /// Measures each message by putting it into the text component, keeping the largest preferred
  /// width and height.
  /// </summary>
  void ReserveSize(params string[] messages)
  {
    float w = 0, h = 0;
    for (int i = 0; i < messages.Length; i++)
    {
      messageText.text = messages[i];
      w = Mathf.Max(w, messageText.preferredWidth);
      h = Mathf.Max(h, messageText.preferredHeight);
    }
    ReserveSize(w, h);
  }

  void ReserveSize(float w, float h)
  {
    if (rectTransform == null)
    {
      rectTransform = GetComponent<RectTransform>();
    }
    // The text rect gets the full measured height, while the frame below is capped at three lines.
    messageText.rectTransform.sizeDelta = new Vector2(0, h);
    var textPos = messageText.rectTransform.anchoredPosition;
    // Width is at least 56 plus the text's horizontal inset on both sides, and height is at most
    // fontSize × lineSpacing × 3 plus the vertical inset on both sides. Both are rounded up to
    // even numbers (101 becomes 102), so half of each size is a whole number.
    float width = Mathf.Max(w, 56) + textPos.x * 2;
    float height = Mathf.Min(h, messageText.fontSize * messageText.lineSpacing * 3) + Mathf.Abs(textPos.y * 2);
    rectTransform.sizeDelta = new Vector2(Mathf.Ceil(width / 2) * 2, Mathf.Ceil(height / 2) * 2);
  }

  /// <summary>
  /// Follows an anchored owner every physics step; AdjustPosition returns early when the projected
  /// point has not moved.
  /// </summary>
  void FixedUpdate()
  {
    if (owner != null && owner.BalloonAnchor != null)
    {
      AdjustPosition();
    }
  }

  void AdjustPosition()
  {
    if (canvas == null)
    {
      canvas = GetComponentInParent<Canvas>();
    }
    // Projects the owner's world anchor to screen space through the canvas camera, then into the
    // canvas rectangle's local coordinates.
    Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, (Vector2)owner.BalloonAnchor);
    RectTransform baseTr = canvas.GetComponent<RectTransform>();
    Vector2 pos;
    RectTransformUtility.ScreenPointToLocalPointInRectangle(baseTr, screenPos, canvas.worldCamera, out pos);
    if (prevPos.HasValue && prevPos.Value == pos) return;
    prevPos = pos;

    // pixelScale turns world units into canvas units: half the window height divided by the
    // camera's orthographic half-height.
    float pixelScale = FluffyApp.windowH / 2 / canvas.worldCamera.orthographicSize;
    bool rt = owner.LR > 0;
    bool up = true;
    float h = owner.BodySize;
    // Up to three tries, starting above the anchor on the owner's LR side. If the frame would
    // leave the canvas on the side it leans toward, that side is flipped and the loop tries again.
    // If it leaves on the opposite side, it is pushed back in by the overflow instead. If all
    // three tries flip, nothing moves this step, and since prevPos is already set, the next try
    // waits until the anchor moves.
    for (int i = 0; i < 3; i++)
    {
      var anchor = pos;
      // The balloon's anchor point sits diagonally 8 plus half the BodySize away, scaled to canvas
      // units; BodySize 16 at scale 2 gives 32 units sideways and 32 units up or down.
      anchor.x += (8 + 0.5f * h) * (rt ? 1 : -1) * pixelScale;
      anchor.y += (8 + 0.5f * h) * (up ? 1 : -1) * pixelScale;

      // 吹き出し位置の決定。
      // pivotは常に変動するので、位置の計算にはanchoredPositionを使う。
      rectTransform.pivot = new Vector2(0.5f, up ? 0 : 1);
      // A 12-unit margin is kept around the frame when testing it against the canvas edges.
      float cut = 12;
      float maxL = anchor.x - cut - rectTransform.sizeDelta.x * rectTransform.pivot.x;
      float maxB = anchor.y - cut - rectTransform.sizeDelta.y * rectTransform.pivot.y;
      float maxR = maxL + rectTransform.sizeDelta.x + 2 * cut;
      float maxT = maxB + rectTransform.sizeDelta.y + 2 * cut;
      float offX = 0, offY = 0;
      if (maxL < baseTr.rect.xMin)
      {
        if (!rt)
        {
          rt = true;
          continue;
        }
        offX = baseTr.rect.xMin - maxL;
      }
      else if (maxR > baseTr.rect.xMax)
      {
        if (rt)
        {
          rt = false;
          continue;
        }
        offX = baseTr.rect.xMax - maxR;
      }
      if (maxB < baseTr.rect.yMin)
      {
        if (!up)
        {
          up = true;
          continue;
        }
        offY = baseTr.rect.yMin - maxB;
      }
      else if (maxT > baseTr.rect.yMax)
      {
        if (up)
        {
          up = false;
          continue;
        }
        offY = baseTr.rect.yMax - maxT;
      }
      anchor.x = Mathf.Round(anchor.x + offX);
      anchor.y = Mathf.Round(anchor.y + offY);
      rectTransform.localPosition = anchor;

      if (owner == null) break;

      // arrow
      arrow.rectTransform.localScale = new Vector3(rt ? -1 : 1, up ? 1 : -1, 1);
      // The arrow slides against the push so it still points at the anchor, clamped to stay 16
      // units inside each half of the frame width.
      float arrowDeadZone = Mathf.Max(0, rectTransform.sizeDelta.x / 2 - 16);
      float arrowPos = -offX;
      arrowPos = Mathf.Clamp(arrowPos, -arrowDeadZone, arrowDeadZone);
      // Above the anchor, the arrow hangs from the frame's bottom edge and the name label goes
      // top-left; below it, the arrow is flipped onto the top edge and the label moves
      // bottom-left.
      if (up)
      {
        arrow.rectTransform.anchorMin = arrow.rectTransform.anchorMax = new Vector2(0.5f, 0);
        arrow.rectTransform.anchoredPosition = new Vector3(arrowPos, 1);
        nameLabel.rectTransform.anchorMin = nameLabel.rectTransform.anchorMax = new Vector2(0, 1);
      }
      else
      {
        arrow.rectTransform.anchorMin = arrow.rectTransform.anchorMax = new Vector2(0.5f, 1);
        arrow.rectTransform.anchoredPosition = new Vector3(arrowPos, -1);
        nameLabel.rectTransform.anchorMin = nameLabel.rectTransform.anchorMax = new Vector2(0, 0);
      }
      break;
    }
  }
}
