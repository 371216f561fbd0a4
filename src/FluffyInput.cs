/*
 * Reads game buttons, directions and sticks from the current gamepad and keyboard, using bindings
 * held in a shared FluffyInputConfigure that is loaded before the first scene. A button query
 * checks the pad binding, then the left-stick direction, then the keyboard binding, then the arrow
 * key for that button. A nested lock counter makes every button and axis query report nothing
 * while it is above zero, and the first lock also disables the active EventSystem until the last
 * release. The axis readers keep a repeat timer per axis, so a held direction can become spaced
 * single steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Controls;
using System;

// キーコンフィグ
//
public static class FluffyInput
{
    public static readonly FluffyInputConfigure config = new FluffyInputConfigure();

    /// <summary>
    /// Runs before any scene loads, so bindings are in place before the first input query.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void OnRuntimeMethodLoad()
    {
        config.Load();
    }

    /// <summary>
    /// 入力ロック
    /// </summary>
    private static int lockCount = 0;

    /// <summary>
    /// ボタンリピート時間
    /// </summary>
    public static readonly float intervalSec = 0.3f;

    /// <summary>
    /// 入力がロックされているかどうか
    /// </summary>
    public static bool IsLocked => lockCount > 0;

    /// <summary>
    /// 指定ボタンの押下を返す。
    /// ボタンが押されたフレームだけ true を返します。
    /// 入力がロックされている場合は常に false を返します。
    /// </summary>
    public static bool IsDown(CButton btn)
    {
        if (IsLocked) return false;

        // Returns true as soon as any bound control went down this frame, so pad and keyboard work
        // side by side.
        foreach (var c in EachCtrl(btn))
            if (c.wasPressedThisFrame)
                return true;

        return false;
    }

    /// <summary>
    /// 指定ボタンの押下を返す。
    /// ボタンを押している間 true を返し続けます。
    /// 入力がロックされている場合は常に false を返します。
    /// </summary>
    public static bool IsPress(CButton btn)
    {
        if (IsLocked) return false;

        foreach (var c in EachCtrl(btn))
            if (c.isPressed)
                return true;

        return false;
    }

    /// <summary>
    /// Pad controls come first, then keyboard controls. The left-stick directions and arrow keys
    /// are added only for the four directions, because the alt lookups return null for other
    /// buttons. A missing device adds nothing, so with neither device connected every query is
    /// false.
    /// </summary>
    private static IEnumerable<ButtonControl> EachCtrl(CButton btn)
    {
        if (Gamepad.current is var pad && pad != null)
        {
            yield return pad[config.GetPad(btn)];
            if (config.GetAltPadCtrl(btn) is var altPad && altPad != null)
                yield return altPad;
        }

        if (Keyboard.current is var key && key != null)
        {
            yield return key[config.GetKeyboard(btn)];
            if (config.GetAltKeyCtrl(btn) is var altKey && altKey != null)
                yield return altKey;
        }
    }

    /// <summary>
    /// 左右方向キーを -1, 0, 1 で返します。
    /// リピートを有効化すると、方向キーを押し続けた場合に、
    /// 一定間隔ごとにだけ 1 または -1 を返し、それ以外は 0 を返します。
    /// 入力がロックされている場合は常に 0 を返します。
    /// </summary>
    public static int GetAxisX(bool repeat = false)
    {
        if (IsLocked)
        {
            repeatX.Reset();
            return 0;
        }

        int ret = 0;

        // Left wins over Right when both are held, and the stick is read only if no bound control
        // gave a direction.
        if (IsPress(CButton.Left)) ret = -1;
        else if (IsPress(CButton.Right)) ret = +1;

        Gamepad pad = Gamepad.current;
        if (ret == 0 && pad != null)
        {
            if (pad.leftStick.left.isPressed) ret = -1;
            else if (pad.leftStick.right.isPressed) ret = +1;
        }

        if (ret != 0)
        {
            // With repeat on, the first frame of a held direction returns it; later frames return
            // 0 until the Repeater lets the next step through.
            if (repeat && repeatX.Block(ret)) return 0;
            return ret;
        }
        else
        {
            // Letting go clears the timer, so the next press fires at once.
            repeatX.Reset();
            return 0;
        }
    }

    /// <summary>
    /// 上下方向キーを -1, 0, 1 で返します。
    /// リピートを有効化すると、方向キーを押し続けた場合に、
    /// 一定間隔ごとにだけ 1 または -1 を返し、それ以外は 0 を返します。
    /// 入力がロックされている場合は常に 0 を返します。
    /// </summary>
    public static int GetAxisY(bool repeat = false)
    {
        if (IsLocked)
        {
            repeatY.Reset();
            return 0;
        }

        int ret = 0;

        // Down is -1 and Up is +1, and Down wins when both are held.
        if (IsPress(CButton.Down)) ret = -1;
        else if (IsPress(CButton.Up)) ret = +1;

        Gamepad pad = Gamepad.current;
        if (ret != 0 && pad != null)
        {
            if (pad.leftStick.down.isPressed) ret = -1;
            else if (pad.leftStick.up.isPressed) ret = +1;
        }

        if (ret != 0)
        {
            if (repeat && repeatY.Block(ret)) return 0;
            return ret;
        }
        else
        {
            repeatY.Reset();
            return 0;
        }
    }

    public static Vector2? GetLeftStick(float threshold = 0.3f)
    {
        Gamepad pad = Gamepad.current;
        if (pad == null) return null;

        return GetStick(pad.leftStick, threshold);
    }

    public static Vector2? GetRightStick(float threshold = 0.3f)
    {
        Gamepad pad = Gamepad.current;
        if (pad == null) return null;

        return GetStick(pad.rightStick, threshold);
    }

    private static Vector2? GetStick(StickControl stick, float threshold = 0.3f)
    {
        if (stick == null) return null;

        // An axis value below the threshold becomes 0. The rest is rescaled to run from 0 at the
        // threshold to 1 at full tilt: with threshold 0.3, a raw 0.65 becomes (0.65 - 0.3) / 0.7 =
        // 0.5, and -1 stays -1.
        Vector2 sqr = stick.ReadUnprocessedValue();
        if (Mathf.Abs(sqr.x) < threshold)
            sqr.x = 0f;
        else
            sqr.x = Mathf.MoveTowards(sqr.x, 0f, threshold) / (1 - threshold);

        if (Mathf.Abs(sqr.y) < threshold)
            sqr.y = 0f;
        else
            sqr.y = Mathf.MoveTowards(sqr.y, 0f, threshold) / (1 - threshold);

        // Null rather than a zero vector means the stick is at rest.
        return sqr.sqrMagnitude > 0f ? sqr : null;
    }

    /// <summary>
    /// 何らかのボタンが押下されている場合 true を返します。
    /// 入力がロックされている場合は常に false を返します。
    /// </summary>
    public static bool IsAnyDown(bool all = false)
    {
        foreach (CButton button in Enum.GetValues(typeof(CButton)))
        {
            // Unless all is set, the four directions (values up to 3, as in ControlGroup) and
            // Pause are ignored.
            if (all || ((int)button > 3 && button != CButton.Pause))
            {
                if (IsDown(button))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// このフレームで操作されたデバイスを返します。
    /// すべてのデバイスが操作されていない場合は
    /// null を返します。
    /// </summary>
    public static FluffyInputConfigure.Type? GetInputType()
    {
        // The keyboard is checked first, so when both devices update in the same frame, Keyboard
        // is reported.
        if (Keyboard.current is { wasUpdatedThisFrame: true })
            return FluffyInputConfigure.Type.Keyboard;
        if (Gamepad.current is { wasUpdatedThisFrame: true })
            return FluffyInputConfigure.Type.Pad;
        return null;
    }

    /// <summary>
    /// LeftStickもしくは方向キーをWASDに割り当てたベクトルで
    /// 入力されている場合にベクトル値を返します。
    /// </summary>
    public static Vector2? GetMove()
    {
        // The stick is used whenever it gives a vector. Otherwise the digital axes are read
        // without repeat and normalised, so a diagonal (1, 1) becomes about (0.71, 0.71).
        Vector2 v = GetLeftStick() ?? Vector2.zero;
        if (v.sqrMagnitude == 0f)
        {
            v.x = GetAxisX();
            v.y = GetAxisY();
            v.Normalize();
        }
        return v.sqrMagnitude > 0f ? v : null;
    }

    /// <summary>
    /// ページング入力を取得します。
    /// page left なら -1, page right なら 1, それ以外は 0 を返します。
    /// 左右方向キーをそれぞれ page left, page right として
    /// 判定に含めたい場合は includeAxisX を true にしてください。
    /// </summary>
    public static int GetPaging(bool includeAxisX = false)
    {
        // PageL is checked before PageR, and both before the direction keys; only the frame of the
        // press counts, not holding.
        if (IsDown(CButton.PageL)) return -1;
        if (IsDown(CButton.PageR)) return 1;
        if (includeAxisX)
        {
            if (IsDown(CButton.Left)) return -1;
            if (IsDown(CButton.Right)) return 1;
        }
        return 0;
    }

    /// <summary>
    /// 入力をロックすると、ボタン入力などがすべて反応しなくなります。
    /// ネストが可能で、ロックした回数だけ Release を呼ぶ必要があります。
    /// </summary>
    public static void Lock()
    {
        lockCount++;
        // Only the first lock disables the EventSystem and remembers it; if none is active at that
        // moment, nothing is restored on release.
        if (lockCount == 1 && EventSystem.current != null)
        {
            stoppedEventSystem = EventSystem.current;
            EventSystem.current.enabled = false;
        }
    }

    /// <summary>
    /// 入力をロックしていた場合、ロックを解除します。
    /// </summary>
    public static void Release()
    {
        if (lockCount > 0)
        {
            lockCount--;
        }

        // The remembered EventSystem is re-enabled only when the last lock is released; extra
        // Release calls keep the count at zero.
        if (lockCount == 0 && stoppedEventSystem != null)
        {
            stoppedEventSystem.enabled = true;
            stoppedEventSystem = null;
        }
    }

    private static EventSystem stoppedEventSystem = null;

    /// <summary>
    /// ボタンリピートのロジック
    /// </summary>
    private class Repeater
    {
        private float? untilTimeSec = null;
        private int? prev = null;

        /// <summary>
        /// The first call, or any call after Reset or a change of direction, lets the value through
        /// and holds the next one back about 0.5 s; after that the value passes at most every 0.05
        /// s. For example, held from t=0 it passes at 0, is blocked until 0.5, then passes at 0.5,
        /// 0.55, 0.6 and so on, as frame timing allows.
        /// </summary>
        public bool Block(int value)
        {
            if (prev == value && untilTimeSec != null)
            {
                if (untilTimeSec.Value > Time.time) return true;
                untilTimeSec = Time.time + 0.05f;
            }
            else
            {
                untilTimeSec = Time.time + 0.5f; // 約半秒
            }

            prev = value;
            return false;
        }

        public void Reset()
        {
            // prev is kept, but a null deadline sends the next Block call to the half-second
            // branch.
            untilTimeSec = null;
        }
    }

    private static readonly Repeater repeatX = new Repeater();
    private static readonly Repeater repeatY = new Repeater();
}
