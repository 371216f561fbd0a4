/*
 * Keeps the keyboard key and gamepad button bound to each game button, starting from fixed
 * defaults and stored in a text file. Load resets to the defaults and then reads the file; if the
 * file is missing, unreadable or lacks the current version text, the defaults are written out
 * instead. Each line of the file names a button, a key name and a pad button name, converted
 * through the same naming functions that Save uses. IsDirty marks that bindings changed since the
 * last load or save.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using System.Linq;
using Key = UnityEngine.InputSystem.Key;
using BtnCode = UnityEngine.InputSystem.LowLevel.GamepadButton;

/// <summary>
/// キーコンフィグ
/// </summary>
public class FluffyInputConfigure
{
    public enum Type { Keyboard, Pad }

    /// <summary>
    /// Save writes this text into a header comment and Load looks for it anywhere in the file, so a
    /// file from another version is replaced with the defaults.
    /// </summary>
    public string Version { get; } = $"v.{configVersion}";
    private const string configFile = "keyconfig.txt";
    public static readonly string configVersion = "0.3.2";

    private static readonly Dictionary<CButton, Key> defaultKeyConfig
       = new() {
           { CButton.Left, Key.A }, { CButton.Right, Key.D },
           { CButton.Up, Key.W }, { CButton.Down, Key.S },
           { CButton.OK, Key.Space }, { CButton.Cancel, Key.Escape },
           { CButton.Menu, Key.Tab }, { CButton.Pause, Key.Enter },
           { CButton.PageL, Key.Q }, { CButton.PageR, Key.P },
           { CButton.ShiftL, Key.LeftShift }, { CButton.ShiftR, Key.RightShift }
       };

    private static readonly Dictionary<CButton, BtnCode> defaultPadConfig
       = new() {
           { CButton.Left, BtnCode.DpadLeft },
           { CButton.Right, BtnCode.DpadRight },
           { CButton.Up, BtnCode.DpadUp },
           { CButton.Down, BtnCode.DpadDown },
           { CButton.OK, BtnCode.South },
           { CButton.Cancel, BtnCode.East },
           { CButton.Menu, BtnCode.North },
           { CButton.Pause, BtnCode.Start },
           { CButton.PageL, BtnCode.LeftShoulder },
           { CButton.PageR, BtnCode.RightShoulder },
           { CButton.ShiftL, BtnCode.LeftStick },
           { CButton.ShiftR, BtnCode.RightStick }
       };

    private Dictionary<CButton, Key> keyConfig = new Dictionary<CButton, Key>();
    private Dictionary<CButton, BtnCode> padConfig = new Dictionary<CButton, BtnCode>();

    public bool IsDirty { get; private set; }
    public Key GetKeyboard(CButton button) => keyConfig[button];
    public BtnCode GetPad(CButton button) => padConfig[button];

    /// <summary>
    /// The arrow keys are fixed extra bindings for the four directions and are not saved with the
    /// config; other buttons get null.
    /// </summary>
    internal UnityEngine.InputSystem.Controls.KeyControl GetAltKeyCtrl(CButton button)
    {
        if (Keyboard.current is not { } key) return null;

        return button switch
        {
            CButton.Left => key.leftArrowKey,
            CButton.Right => key.rightArrowKey,
            CButton.Up => key.upArrowKey,
            CButton.Down => key.downArrowKey,
            _ => null
        };
    }

    /// <summary>
    /// Works the same way for the pad, using the left-stick directions.
    /// </summary>
    internal ButtonControl GetAltPadCtrl(CButton button)
    {
        if (Gamepad.current is not { } pad) return null;

        return button switch
        {
            CButton.Left => pad.leftStick.left,
            CButton.Right => pad.leftStick.right,
            CButton.Up => pad.leftStick.up,
            CButton.Down => pad.leftStick.down,
            _ => null
        };
    }

    public void SetKeyboard(CButton button, Key key) => SetConfig(keyConfig, button, key);
    public void SetPad(CButton button, BtnCode btn) => SetConfig(padConfig, button, btn);

    /// <summary>
    /// The button must already be in the map, as it is after Reset or Load; IsDirty is raised only
    /// when the binding actually changes.
    /// </summary>
    private void SetConfig<T>(Dictionary<CButton, T> target, CButton button, T newBind)
        where T : IComparable
    {
        if (!target[button].Equals(newBind))
        {
            target[button] = newBind;
            IsDirty = true;
        }
    }

    public void Reset()
    {
        // Copies are made so that later SetConfig calls leave the default tables untouched.
        keyConfig = new(defaultKeyConfig);
        padConfig = new(defaultPadConfig);
        IsDirty = true;
    }

    public void Load()
    {
        Reset();
        // Loading the defaults is not itself a change that needs saving.
        IsDirty = false;

        string text;
        try
        {
            // 設定ファイルを読む
            text = File.ReadAllText(Util.MakePath(configFile), Encoding.UTF8);

            // The throw sends a version mismatch through the same fallback as a missing or
            // unreadable file.
            if (!text.Contains(Version))
            {
                throw new Exception(); // バージョンが違う場合は上書き保存
            }
        }
        catch
        {
            // エラー発生の場合は初期設定
            Save();
            return;
        }

        // Splitting on both line-break characters leaves empty entries for CRLF files, which the
        // length check skips.
        string[] lines = text.Split(new char[] { '\n', '\r' });
        char[] sp = new char[] { '=', '&' };

        foreach (string line in lines)
        {
            if (line.Length < 3 || line.StartsWith("#"))
            {
                continue; // 無効な行は読まない
            }

            // A line such as "OK = Space & South" splits on '=' and '&' into the button, the key
            // name and the pad name.
            string[] vals = line.Split(sp);

            if (vals.Length < 3)
            {
                continue;
            }

            var key = vals[0].Trim();
            var name = vals[1].Trim();
            var btn = vals[2].Trim();

            // Unknown button names are skipped, so their defaults stay. Key and pad names are not
            // checked; an unmatched name becomes the enum's default value through Array.Find.
            if (Enum.TryParse(key, true, out CButton button))
            {
                keyConfig[button] = NameToKey(name);
                padConfig[button] = NameToButton(btn);
            }
        }
    }

    public void Save()
    {
        IsDirty = false;

        StringBuilder b = new StringBuilder();

        b.Append("#\n");
        b.Append("# キーコンフィグ用ファイル\n");
        b.Append("# ").Append(Version).Append("\n");
        b.Append("#\n\n");

        foreach (CButton button in Enum.GetValues(typeof(CButton)))
        {
            UnityEngine.Debug.Log($"save {button}: config={padConfig[button]}, name={ButtonToName(padConfig[button])}");
            // Each line uses the same format that Load parses.
            b.Append($"{button} = {KeyToName(keyConfig[button])} & {ButtonToName(padConfig[button])}\n");
        }

        // 設定ファイルを書く
        File.WriteAllText(Util.MakePath(configFile), b.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// キーの名前
    /// </summary>
    private static string KeyToName(Key key)
    {
        return key switch
        {
            Key.LeftShift => "L Shift",
            Key.RightShift => "R Shift",
            Key.LeftAlt => "L Alt",
            Key.RightAlt => "R Alt",
            Key.LeftCtrl => "L Ctrl",
            Key.RightCtrl => "R Ctrl",
            _ => key.ToString(),
        };
    }

    /// <summary>
    /// キーの名前の逆引き
    /// </summary>
    private static Key NameToKey(string name)
    {
        // Finds the first Key whose label from KeyToName matches the text ignoring case, so "l
        // shift" maps to LeftShift.
        return Array.Find((Key[])Enum.GetValues(typeof(Key)),
            key => string.Compare(KeyToName(key), name, true) == 0);
    }

    /// <summary>
    /// ボタンの名前
    /// </summary>
    private static string ButtonToName(BtnCode button)
    {
        // Face buttons use compass names, and shoulder, trigger and stick clicks use L1/L2/L3 and
        // R1/R2/R3; other buttons fall back to the enum name.
        return button switch
        {
            BtnCode.North => "North",
            BtnCode.East => "East",
            BtnCode.South => "South",
            BtnCode.West => "West",
            BtnCode.LeftShoulder => "L1",
            BtnCode.LeftTrigger => "L2",
            BtnCode.LeftStick => "L3",
            BtnCode.RightShoulder => "R1",
            BtnCode.RightTrigger => "R2",
            BtnCode.RightStick => "R3",
            _ => button.ToString(),
        };
    }

    /// <summary>
    /// ボタンの名前の逆引き
    /// </summary>
    private static BtnCode NameToButton(string name)
    {
        return Array.Find((BtnCode[])Enum.GetValues(typeof(BtnCode)),
            btn => string.Compare(ButtonToName(btn), name, true) == 0);
    }

    public static string DispayName(Key key)
    {
        var name = KeyToName(key);

        // Key.None keeps its config name, and no control is looked up for it.
        if (key != Key.None && Keyboard.current is var input && input != null)
        {
            DispayName(input[key], ref name);
        }

        return name;
    }

    public static string DispayName(BtnCode button)
    {
        var name = ButtonToName(button);

        if (Gamepad.current is var pad && pad != null)
        {
            DispayName(pad[button], ref name);
        }

        return name;
    }

    private static void DispayName(UnityEngine.InputSystem.InputControl ctrl, ref string name)
    {
        var short_name = ctrl.shortDisplayName;
        // The shortest non-empty label wins. The device's short label replaces the name if it is
        // no longer, then the full display label replaces the result if it is no longer. For
        // example, a 5-letter name with a 3-letter short label becomes that label.
        if (short_name != null && 0 < short_name.Length && short_name.Length <= name.Length)
            name = short_name;

        var display_name = ctrl.displayName;
        if (display_name != null && 0 < display_name.Length && display_name.Length <= name.Length)
            name = display_name;
    }
}
