/*
 * Decides which keyboard keys and gamepad buttons the key-config screen may accept as new
 * bindings. The option menu's input scans test each pressed key or button with these filters
 * before taking it.
 */
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

/// <summary>
/// コンフィグの拡張
/// </summary>
static class ConfigEx
{
	/// <summary>
	/// 割り当て可能なキーか
	/// </summary>
	public static bool IsSelectable(this Key key)
	{
		// Only the keys listed below are refused; any key not named falls through to true. Adding
		// a key to the refused set means adding a case to one of these groups.
		switch (key)
		{
			case Key.None:
			// Arrow
			case Key.LeftArrow:
			case Key.RightArrow:
			case Key.UpArrow:
			case Key.DownArrow:
				return false;
			// Symbol
			case Key.Backquote:
			case Key.Quote:
			case Key.Semicolon:
			case Key.Comma:
			case Key.Period:
			case Key.Slash:
			case Key.Backslash:
			case Key.LeftBracket:
			case Key.RightBracket:
			case Key.Minus:
			case Key.Equals:
			case Key.CapsLock:
				return false;
			// Function
			case Key.F1:
			case Key.F2:
			case Key.F3:
			case Key.F4:
			case Key.F5:
			case Key.F6:
			case Key.F7:
			case Key.F8:
			case Key.F9:
			case Key.F10:
			case Key.F11:
			case Key.F12:
			// OEM
			case Key.OEM1:
			case Key.OEM2:
			case Key.OEM3:
			case Key.OEM4:
			case Key.OEM5:
				return false;
		}
		return true;
	}

	/// <summary>
	/// In the Input System's GamepadButton enum the four D-pad buttons have lower values than
	/// North, so this comparison rejects the D-pad and accepts the face, stick, shoulder, menu and
	/// trigger buttons.
	/// </summary>
	public static bool IsSelectable(this GamepadButton button) => button >= GamepadButton.North;
}
