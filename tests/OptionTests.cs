/*
 * Builds an OptionMenu hierarchy in code with two setting pickers, three key-config rows and reset
 * and back buttons, then drives it with simulated keyboard and gamepad input. Each test selects an
 * item, taps a key or button and reads back SystemSaveData, FluffyInput.config and the
 * keyconfig.txt text in the save folder. The constructor fills in every private field while the
 * root is inactive and only then activates it and steps the engine once. The first and last tests
 * also reload from disk, through Host.Boot or config.Load, to check what was written.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;

// Job 14: the option scene (OptionMenu, its pickers and key-config rows) and keyconfig.txt.
public class OptionTests : TestGame
{
    readonly OptionMenu menu;
    static Keyboard kb => Keyboard.current;
    static Gamepad pad => Gamepad.current;
    /// <summary>
    /// Reads the file on every access, so each assertion sees the text of the latest save.
    /// </summary>
    string ConfigText => File.ReadAllText(Path.Combine(saveDir, "keyconfig.txt"));

    /// <summary>
    /// Casts the component returned by the non-generic overload, which creates a child named `name`
    /// under `parent`.
    /// </summary>
    internal static T Add<T>(GameObject parent, string name) where T : Component => (T)Add(parent, name, typeof(T));
    internal static Component Add(GameObject parent, string name, System.Type type) => Host.Child(parent, name).AddComponent(type); // a UI object under its parent

    // The OptionMenu scene: two pickers, key-config rows for Up, OK, Cancel, and the reset and back buttons.
    public OptionTests()
    {
        Prefabs.AddSoundPlayer();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var root = new GameObject("Option Menu");
        // While the root is inactive, the components added below do not run Awake, so the fields
        // set through Set are in place before activation.
        root.SetActive(false);
        menu = root.AddComponent<OptionMenu>();
        // The keys are the picker's values as strings, and the first test expects "81" to be
        // selected at start.
        Column(SettingsID.SE, "72", "81", "90");
        Column(SettingsID.ShowEnemyDamage, "0", "1");
        foreach (var b in new[] { CButton.Up, CButton.OK, CButton.Cancel })
        {
            var row = Add<SelectableKeyConfig>(root, b.ToString());
            row.Set("button", b).Set("keyboradText", Add<Text>(row.gameObject, "key")).Set("gamePadText", Add<Text>(row.gameObject, "pad"));
        }
        menu.Set("resetButton", Add<SelectableItem>(root, "Reset")).Set("cancelButton", Add<SelectableItem>(root, "Back"));
        // Activation comes last, after the buttons and rows are wired, and the step lets the menu
        // run its first frame.
        root.SetActive(true);
        Engine.Step();

        void Column(SettingsID id, params string[] keys)
        {
            var col = Add<OptionColumn>(root, id.ToString());
            col.id = id;
            // Each picker item is named after its key, so it can be found by name.
            foreach (var k in keys) Add<OptionColumnItem>(col.gameObject, k).key = k;
            var changed = new UnityEvent(); // the scene's persistent call: OptionMenu.OnValueChanged(this column)
            changed.AddListener(() => menu.OnValueChanged(col));
            col.Set("onValueChanged", changed);
        }
    }

    /// <summary>
    /// transform.Find with a plain name searches only the root's direct children, where every item
    /// above was created.
    /// </summary>
    T Item<T>(string name) where T : Component => menu.transform.Find(name).GetComponent<T>();

    /// <summary>
    /// Each tap spans two frames, press then release, so the menu sees both the down and the up
    /// edge.
    /// </summary>
    void Tap(Key key) { kb.Press(key); Engine.Step(); kb.Release(key); Engine.Step(); }
    void Tap(GamepadButton b) { pad.Press(b); Engine.Step(); pad.Release(b); Engine.Step(); }

    [Fact]
    public void SettingIsSavedAtOnceAndAKeyRebindIsWritten()
    {
        var se = Item<OptionColumn>("SE");
        // Moving right from "81" lands on "90", and the setting is stored as soon as the picker
        // changes, with no confirm step.
        Assert.Equal("81", se.GetSelectedString()); // shows the saved value
        se.Select();
        Tap(Key.D);                                   // right
        Assert.Equal(90, SystemSaveData.SeVolume);

        var damage = Item<OptionColumn>("ShowEnemyDamage");
        damage.Select();
        // The stick is held rather than tapped, and one step is enough to move the "1" picker to
        // "0".
        pad.SetStick(new Vector2(-1, 0));
        Engine.Step();
        Assert.False(SystemSaveData.ShowEnemyDamage);

        var ok = Item<SelectableKeyConfig>("OK");
        ok.Select();
        Tap(Key.X);
        Assert.Equal(Key.X, FluffyInput.config.GetKeyboard(CButton.OK));
        Assert.Equal("X", ok.transform.Find("key").GetComponent<Text>().text);
        // The file line has the form name = key & pad; only the keyboard side changed, so the pad
        // stays South.
        Assert.Contains("OK = X & South", ConfigText);

        Host.Boot(saveDir); // a new start reads both files back
        Assert.Equal(90, SystemSaveData.SeVolume);
        Assert.False(SystemSaveData.ShowEnemyDamage);
        Assert.Equal(Key.X, FluffyInput.config.GetKeyboard(CButton.OK));
    }

    [Fact]
    public void RebindSwapsWithTheClashingRowOfItsGroupAndResetRestores()
    {
        Item<SelectableKeyConfig>("OK").Select();
        Tap(Key.Escape); // Cancel's key: the two rows swap
        Assert.Equal((Key.Escape, Key.Space), (FluffyInput.config.GetKeyboard(CButton.OK), FluffyInput.config.GetKeyboard(CButton.Cancel)));
        Assert.Equal("Space", Item<SelectableKeyConfig>("Cancel").transform.Find("key").GetComponent<Text>().text);
        Tap(GamepadButton.East); // Cancel's pad button: swap too
        Assert.Equal((GamepadButton.East, GamepadButton.South), (FluffyInput.config.GetPad(CButton.OK), FluffyInput.config.GetPad(CButton.Cancel)));
        // W is Up's key, so the rebind is refused and OK keeps Escape.
        Tap(Key.W);              // a key the directions hold is not taken
        Assert.Equal(Key.Escape, FluffyInput.config.GetKeyboard(CButton.OK));
        Assert.Contains("OK = Escape & East", ConfigText);
        Assert.Contains("Cancel = Space & South", ConfigText);

        Item<SelectableKeyConfig>("Up").Select();
        Tap(Key.Space);          // Cancel's key, but another group: no swap
        Assert.Equal((Key.Space, Key.Space), (FluffyInput.config.GetKeyboard(CButton.Up), FluffyInput.config.GetKeyboard(CButton.Cancel)));

        Item<SelectableItem>("Reset").Select();
        Tap(Key.Escape);         // OK is Escape now
        // Reset brings back the defaults of all rows: W for Up, Space for OK, Escape for Cancel.
        Assert.Equal((Key.W, Key.Space, Key.Escape), (FluffyInput.config.GetKeyboard(CButton.Up), FluffyInput.config.GetKeyboard(CButton.OK), FluffyInput.config.GetKeyboard(CButton.Cancel)));
        Assert.Equal("Space", Item<SelectableKeyConfig>("OK").transform.Find("key").GetComponent<Text>().text);
        Assert.Contains("OK = Space & South", ConfigText);
    }

    [Fact]
    public void ConfigFileReadsNamesAnyCaseSkipsUnknownButtonsAndRewritesAnOldVersion()
    {
        var file = Path.Combine(saveDir, "keyconfig.txt");
        // The header matches the version written on save, and the names are lower case or spaced
        // to show they are read in any case.
        File.WriteAllText(file, "# v.0.3.2\nok = l shift & r2\nJump = X & North\nCancel = Nothing & Nope\n# Menu = Q & West\n");
        FluffyInput.config.Load();
        var c = FluffyInput.config;
        Assert.Equal((Key.LeftShift, GamepadButton.RightTrigger), (c.GetKeyboard(CButton.OK), c.GetPad(CButton.OK)));
        Assert.Equal((Key.None, GamepadButton.DpadUp), (c.GetKeyboard(CButton.Cancel), c.GetPad(CButton.Cancel))); // unknown names: the enum's first value
        Assert.Equal((Key.Tab, GamepadButton.North), (c.GetKeyboard(CButton.Menu), c.GetPad(CButton.Menu)));     // absent or commented: default

        // Every name the file maps is written and read back to the same binding.
        Key[] keys = { Key.LeftShift, Key.RightShift, Key.LeftAlt, Key.RightAlt, Key.LeftCtrl, Key.RightCtrl };
        GamepadButton[] pads = { GamepadButton.LeftShoulder, GamepadButton.LeftTrigger, GamepadButton.LeftStick,
            GamepadButton.RightShoulder, GamepadButton.RightTrigger, GamepadButton.RightStick };
        // The casts assume Up and Down are the first two buttons, as the lines checked below
        // confirm: Up gets L Shift and L1, Down gets R Shift and L2.
        for (int i = 0; i < 6; i++) { c.SetKeyboard((CButton)i, keys[i]); c.SetPad((CButton)i, pads[i]); }
        c.Save();
        Assert.Contains("Up = L Shift & L1", ConfigText);
        Assert.Contains("Down = R Shift & L2", ConfigText);
        // Reset before Load, so the bindings checked next come from the file and not from memory.
        c.Reset();
        c.Load();
        for (int i = 0; i < 6; i++) Assert.Equal((keys[i], pads[i]), (c.GetKeyboard((CButton)i), c.GetPad((CButton)i)));

        File.WriteAllText(file, "# v.0.3.1\nOK = X & West\n"); // another version: defaults, written anew
        c.Load();
        Assert.Equal(Key.Space, c.GetKeyboard(CButton.OK));
        // A file with another version header is replaced by the defaults under the current header.
        Assert.Contains("# v.0.3.2", ConfigText);
    }
}
