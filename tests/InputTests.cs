/*
 * Drives FluffyInput through the current keyboard and gamepad, stepping the engine between presses
 * so each check reads one frame's state. The tests cover button mapping through the key config,
 * the first-frame IsDown against the held IsPress, axis resolution and timed repeat, which keys
 * IsAnyDown ignores, and nested locks that also switch off the EventSystem. The last device used
 * is stored in SystemSaveData.UseGamepad, which is checked again after Host.Boot(saveDir) reloads
 * saved data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;

// Job 16: FluffyInput over the stand-in keyboard and pad through the key config, and the last device used.
public class InputTests : TestGame
{
    /// <summary>
    /// A static property, so each use reads whichever keyboard is current at that moment.
    /// </summary>
    static Keyboard kb => Keyboard.current;
    static Gamepad pad => Gamepad.current;

    [Fact]
    public void KeysAndPadMapToButtonsAndAHintFollowsTheLastDevice()
    {
        // A ButtonHint as a scene holds it: its label names OK on the device last used.
        var hint = new GameObject("Hint");
        // The object stays inactive while its fields are set, so the ButtonHint sees them filled
        // when it is switched on.
        hint.SetActive(false);
        var label = OptionTests.Add<Text>(hint, "label");
        hint.AddComponent<ButtonHint>().Set("label", label).Set("button", CButton.OK);
        hint.SetActive(true);
        // One step lets the hint write its label; with no input yet, it names the keyboard's OK
        // key.
        Engine.Step();
        Assert.Equal("Space", label.text);

        kb.Press(Key.Space);
        Engine.Step();
        Assert.True(FluffyInput.IsDown(CButton.OK) && FluffyInput.IsPress(CButton.OK));
        // A second step with Space still held: IsDown holds only on the frame the press begins,
        // while IsPress lasts until release.
        Engine.Step();
        Assert.False(FluffyInput.IsDown(CButton.OK));
        Assert.True(FluffyInput.IsPress(CButton.OK));
        kb.Release(Key.Space);
        Engine.Step();
        Assert.False(FluffyInput.IsPress(CButton.OK));

        pad.Press(GamepadButton.South);
        Engine.Step();
        Assert.True(FluffyInput.IsDown(CButton.OK));
        Assert.True(SystemSaveData.UseGamepad);
        Assert.Equal("South", label.text);
        pad.Release(GamepadButton.South);

        FluffyInput.config.SetKeyboard(CButton.OK, Key.X); // a rebinding is what counts
        // Pressing the newly bound X counts as OK and makes the keyboard the last device again.
        kb.Press(Key.X);
        Engine.Step();
        Assert.True(FluffyInput.IsDown(CButton.OK));
        Assert.False(SystemSaveData.UseGamepad);
        Assert.Equal("X", label.text);
        Host.Boot(saveDir);
        Assert.False(SystemSaveData.UseGamepad);
        // North is not OK, yet any gamepad button marks the gamepad as used.
        pad.Press(GamepadButton.North);
        Engine.Step();
        Host.Boot(saveDir); // the device choice was saved at once
        Assert.True(SystemSaveData.UseGamepad);
    }

    [Fact]
    public void AxesComeFromKeysArrowsAndStickAndRepeatAfterHalfASecond()
    {
        kb.Press(Key.A);
        kb.Press(Key.RightArrow);
        Engine.Step();
        Assert.Equal(-1, FluffyInput.GetAxisX()); // left wins
        kb.Release(Key.A);
        kb.Release(Key.RightArrow);
        pad.SetStick(new Vector2(0, 1));
        Engine.Step();
        Assert.Equal((0, 1), (FluffyInput.GetAxisX(), FluffyInput.GetAxisY()));
        pad.SetStick(Vector2.zero);
        kb.Press(Key.S);
        Engine.Step();
        Assert.Equal(-1, FluffyInput.GetAxisY());
        kb.Release(Key.S);
        Engine.Step();
        Assert.Equal(0, FluffyInput.GetAxisY());

        // Held: once at once, then after 0.5 s, then every 0.05 s; letting go fires the next press at once.
        kb.Press(Key.D);
        // Each call advances the clock by the given seconds and reads the repeating X axis. At
        // 0.02 s it fires, at 0.22 and 0.42 it does not, at 0.57 it has passed 0.5 and fires, at
        // 0.59 it does not, and at 0.63 the 0.05 s interval has elapsed.
        int Run(float seconds) { Engine.Step(seconds); return FluffyInput.GetAxisX(repeat: true); }
        Assert.Equal(1, Run(0.02f));
        Assert.Equal(0, Run(0.2f));
        Assert.Equal(0, Run(0.2f));
        Assert.Equal(1, Run(0.15f));
        Assert.Equal(0, Run(0.02f));
        Assert.Equal(1, Run(0.04f));
        kb.Release(Key.D);
        Assert.Equal(0, Run(0.02f));
        kb.Press(Key.D);
        Assert.Equal(1, Run(0.02f));
        kb.Release(Key.D);
        kb.Press(Key.A);
        Assert.Equal(-1, Run(0.02f)); // a new direction fires at once too
    }

    [Fact]
    public void AnyDownSkipsDirectionsAndPauseAndLocksNest()
    {
        kb.Press(Key.D);
        kb.Press(Key.Enter);
        Engine.Step();
        // D is a direction and Enter is pause, so neither counts unless all is true; Tab does
        // count.
        Assert.False(FluffyInput.IsAnyDown());
        Assert.True(FluffyInput.IsAnyDown(all: true));
        kb.Press(Key.Tab);
        Engine.Step();
        Assert.True(FluffyInput.IsAnyDown());

        var es = new GameObject("EventSystem").AddComponent<EventSystem>();
        pad.Press(GamepadButton.South);
        Engine.Step();
        // Two Locks need two Releases before input is read again.
        FluffyInput.Lock();
        FluffyInput.Lock();
        Assert.False(FluffyInput.IsDown(CButton.OK) || FluffyInput.IsPress(CButton.Menu));
        Assert.Equal(0, FluffyInput.GetAxisX());
        Assert.False(es.enabled);
        FluffyInput.Release();
        Assert.True(FluffyInput.IsLocked);
        Assert.False(es.enabled);
        FluffyInput.Release();
        FluffyInput.Release(); // one too many does no harm
        Assert.True(es.enabled);
        // Keys pressed earlier and never released (South, Tab, D) read through again once the lock
        // is lifted.
        Assert.True(FluffyInput.IsDown(CButton.OK) && FluffyInput.IsPress(CButton.Menu));
        Assert.Equal(1, FluffyInput.GetAxisX());
    }
}
