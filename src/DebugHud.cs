/*
 * Routes debug text to child panels, each tagged with a DebugFlag. StartDebug must run first: it
 * enables only the panels named in tmp/debug.bin, destroys the rest and indexes the survivors.
 * After that, the Output methods reach a panel only while both the hud and that panel are active.
 * Each panel keeps a rolling window of lines, and the Flash, Fps and Input subclasses compose
 * their own text every frame or physics step.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugHud : SingletonMonoBehaviour<DebugHud>
{
    [SerializeField]
    private bool useDebugBin;
    private readonly Dictionary<DebugFlag, DebugInfo> children = new Dictionary<DebugFlag, DebugInfo>();

    private bool TryGet(DebugFlag flag, out DebugInfo info)
    {
        info = null;
        if (!gameObject.activeSelf)
        {
            return false;
        }

        // Returns false both for an unknown flag and for a registered panel that is inactive.
        return children.TryGetValue(flag, out info) && info.gameObject.activeSelf;
    }

    public void OutputInput()
    {
        if (TryGet(DebugFlag.input, out var info))
        {
            info.Output();
        }
    }

    public void OutputInfo(string text)
    {
        if (TryGet(DebugFlag.info, out var info))
        {
            info.Output(text);
        }
    }

    public void OutputFlashTurn(IMember owner)
    {
        if (TryGet(DebugFlag.flash, out var info))
        {
            if (info is DebugInfoFlash flash)
            {
                flash.Output(owner);
            }
        }
    }

    public void OutputTryFlash(IMember owner, BattleCommand command, float rate)
    {
        if (TryGet(DebugFlag.flash, out var info))
        {
            if (info is DebugInfoFlash flash)
            {
                flash.Output(owner, command, rate);
            }
        }
    }

    public void StartDebug()
    {
        // Passing true includes inactive children, so panels disabled in the scene are still
        // found.
        var lines = GetComponentsInChildren<DebugInfo>(true);

        useDebugBin = true;

        foreach (var info in lines)
        {
            info.gameObject.SetActive(false);
        }

        if (useDebugBin)
        {
            // Any exception, such as a missing file, is swallowed, leaving every panel hidden.
            try
            {
                using (var fs = new StreamReader(Util.MakePath("tmp/debug.bin"), Encoding.UTF8))
                {
                    // Each line is parsed case-insensitively as a DebugFlag name; unparsable lines
                    // and flags with no panel are skipped.
                    while (fs.Peek() >= 0)
                    {
                        if (Enum.TryParse(fs.ReadLine(), true, out DebugFlag flag))
                        {
                            var target = lines.FirstOrDefault(info => info.Flag == flag);
                            if (target == null)
                            {
                                continue;
                            }
                            target.gameObject.SetActive(true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        foreach (var line in lines)
        {
            if (line.gameObject.activeSelf)
            {
                // Dictionary.Add throws on duplicates, so two active panels with the same flag
                // abort the loop.
                children.Add(line.Flag, line);
            }
            else
            {
                Destroy(line.gameObject);
            }
        }

        // TrueForAll is true for an empty array, so with no enabled panels the hud deactivates
        // itself and every later TryGet returns false.
        var noUse = Array.TrueForAll(children.Values.ToArray(), info => !info.gameObject.activeSelf);
        gameObject.SetActive(!noUse);
    }
}

internal static class DebugInfoExt
{
    /// <summary>
    /// Wraps the text in a rich-text color tag; color is a hex string without the #, e.g. "FF8000".
    /// </summary>
    internal static string Color(this string str, string color)
        => "<color=#" + color + ">" + str + "</color>";
}

[RequireComponent(typeof(Text))]
public class DebugInfo : MonoBehaviour
{
    [SerializeField]
    private Text text;
    [SerializeField]
    private DebugFlag flag;
    internal DebugFlag Flag => flag;

    private int line = 1;
    private readonly Queue<string> prev = new Queue<string>();
    private void Start()
    {
        if (TryGetComponent<RectTransform>(out var rt))
        {
            // Capacity is a sixth of the rect height, e.g. 60 units gives 10 lines; without a
            // RectTransform it stays 1.
            line = Mathf.FloorToInt(rt.sizeDelta.y / 6);
        }
    }

    public void Output(string info)
    {
        prev.Enqueue(info);
        // Drops the oldest entries so at most line entries remain, and the text is rebuilt with
        // the newest last.
        while (prev.Count > line)
        {
            prev.Dequeue();
        }
        var sum = "";
        foreach (var l in prev)
        {
            sum += l + "\n";
        }
        this.text.text = sum;
    }

    /// <summary>
    /// Called by DebugHud.OutputInput; the base version does nothing.
    /// </summary>
    public virtual void Output()
    {
    }
}

public class DebugInfoFlash : DebugInfo
{
    [SerializeField] private float displaySec = 2;

    private float sec;
    private string turn;
    private string flash;
    // 攻撃者が誰か/どの行動を取ったか/行動成功確率
    public void Output(IMember owner)
    {
        // Records whose turn it is; the pending flash text, if any, stays appended.
        turn = owner.OrgData.Race.ToString();
        OutputInfo();
    }

    public void Output(IMember owner, BattleCommand command, float rate)
    {
        flash = $" / {owner.OrgData.Race}: {command} {rate}?";
        // Restarting the timer keeps the new flash visible for a full displaySec.
        sec = 0;
        OutputInfo();
    }

    private void OutputInfo()
    {
        Output(turn + flash);
    }

    private void Update()
    {
        if (flash == "")
        {
            return;
        }

        sec += Time.deltaTime;

        // After displaySec seconds the flash suffix is cleared and only the turn is redrawn.
        if (sec >= displaySec)
        {
            flash = "";
            sec = 0;
            OutputInfo();
        }
    }
}

public class DebugInfoFps : DebugInfo
{
    [SerializeField] private bool withSpeed;
    private int count;
    private float time;

    private void Update()
    {
        time += Time.deltaTime;
        count++;
        if (count >= 60)
        {
            // Averages over 60 frames, e.g. 60 frames in 1.25 seconds prints 48.
            var fps = count / time;
            string text = $"FPS={fps:##.##}";
            if (withSpeed)
            {
                text += $" (*{BattleEngine.env.Speed:0.##})";
            }
            Output(text);
            count = 0;
            time = 0f;
        }
    }
}

public class DebugInfoInput : DebugInfo
{
    private readonly ChangeDetector<string> prevInput = new ChangeDetector<string>("");
    private readonly ChangeDetector<FluffyInputConfigure.Type?> prevType = new ChangeDetector<FluffyInputConfigure.Type?>(null);

    private void FixedUpdate()
    {
        var str = "";

        if (FluffyInput.IsLocked)
        {
            str = "locked";
        }
        else
        {
            var type = FluffyInput.GetInputType();
            if (type.HasValue && prevType.Update(type.Value))
            {
                Output(type.Value.ToString());
            }

            // Prefixes unlocked on the first step after a locked string was recorded.
            if (prevInput.Value == "locked")
            {
                str += "unlocked";
            }
            foreach (CButton btn in Enum.GetValues(typeof(CButton)))
            {
                // Each button shows its name's first letter: orange when pressed this step,
                // uppercase while held, and - otherwise.
                var key = btn.ToString().Substring(0, 1);
                if (FluffyInput.IsDown(btn))
                {
                    str += key.ToUpper().Color("FF8000");
                }
                else if (FluffyInput.IsPress(btn))
                {
                    str += key.ToUpper();
                }
                else
                {
                    str += "-";
                }
            }
        }

        if (str == "")
        {
            return;
        }

        // Outputs only when prevInput.Update reports a change, so an unchanged pad state adds no
        // new line.
        if (prevInput.Update(str))
        {
            Output(str);
        }
    }
}

public class DebugInfoUnlocks : DebugInfo
{
    [SerializeField] private List<EventFlag> flags;

    private Dictionary<EventFlag, bool> caches = new Dictionary<EventFlag, bool>();
}
