/*
 * Shows a row of options that the player steps through with horizontal input. Awake collects the
 * OptionColumnItem children in hierarchy order. SelectOption or a key lookup changes the chosen
 * index, which can be read back as a string, an int or a bool. UpdateProperties tints the chosen
 * item with the selected or normal color and every other item with the disabled color. While the
 * column is selected, FixedUpdate moves the index one step for each new axis value and then fires
 * onValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OptionColumn : SelectableItem
{
    [Header("Setting")]
    [SerializeField] public SettingsID id;
    [SerializeField] UnityEvent onValueChanged;
    OptionColumnItem[] items;
    /// <summary>
    /// -1 means nothing is chosen: GetSelectedString then returns an empty string and no item gets
    /// the state color.
    /// </summary>
    int currentIndex = -1;
    /// <summary>
    /// Holds the last horizontal axis value, so a held direction is not repeated every fixed step.
    /// </summary>
    ChangeDetector<int> inputedX = new ChangeDetector<int>(0);

    protected override void Awake() {
        base.Awake();
        items = GetComponentsInChildren<OptionColumnItem>();
    }

    public void SelectOption(int index) {
        currentIndex = index;
        UpdateProperties();
    }
    public int GetSelectOption() {
        return currentIndex;
    }

    public void SelectOptionByValue(bool value) {
        SelectOptionByValue(value ? "1" : "0");
    }
    public void SelectOptionByValue(int value) {
        SelectOptionByValue(value.ToString());
    }
    /// <summary>
    /// Matches against each item's key, where a bool true is "1" and false is "0"; if no key
    /// matches, the current index stays as it was.
    /// </summary>
    public void SelectOptionByValue(string value) {
        for (var i = 0; i < items.Length; i++) {
            if (items[i].key == value) {
                SelectOption(i);
                return;
            }
        }
    }

    public string GetSelectedString() {
        if (currentIndex >= 0 && currentIndex < items.Length) {
            return items[currentIndex].key;
        }
        return "";
    }
    public int GetSelectedInt() {
        // int.Parse throws when the selected key is not a number, which includes the empty string
        // returned when nothing is selected.
        return int.Parse(GetSelectedString());
    }
    public bool GetSelectedBool() {
        return GetSelectedString() == "1";
    }

    protected override void UpdateProperties() {
        base.UpdateProperties();
        var stateColor = IsSelected ? colors.selectedColor : colors.normalColor;
        for (int i = 0; i < items.Length; i++) {
            if (items[i].TryGetComponent<Graphic>(out var graphic)) {
                Color color = i == currentIndex ? stateColor : colors.disabledColor;
                // A duration of 0 applies the color at once.
                graphic.CrossFadeColor(color, 0, true, true);
            }
        }
    }

    void FixedUpdate()
    {
        if (!IsSelected) {
            return;
        }
        int v = FluffyInput.GetAxisX();
        // Goes on only when the detector reports a new axis value; a return to 0 also counts as
        // new but is dropped just below.
        if (!inputedX.Update(v)) {
            return;
        }

        //水平方向入力チェック
        if (v == 0) {
            return;
        }

        int index = currentIndex;
        if (v < 0) {
            index--;
        } else {
            index++;
        }

        // At either end the index does not wrap, and the press is ignored with no event and no
        // sound.
        if (0 <= index && index < items.Length) {
            SelectOption(index);
            onValueChanged.Invoke();
            SoundPlayer.Ring(SE.cursor);
        }
    }
}
