/*
 * Lists save slots for loading or saving. The mode comes from the static sMode, which the caller
 * sets before the menu starts. Start consumes and clears it, fills each SlotMenuItem with the data
 * loaded for its slot, and selects a starting slot with sound effects muted. SelectSlot then loads
 * at once or saves, and the result of a save is reported in a popup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveLoadMenu : SubmitMenu {
    public enum Mode { load, save }
    public static Mode? sMode;
    [SerializeField] private Text          titleLabel;
    [SerializeField] private Mode          mode;
    [SerializeField] private DialogFactory msgContainer;

    private void Start() {
        // sMode.Value throws if no mode was set, and clearing it afterwards means each opening
        // needs a fresh value.
        mode       = sMode.Value;
        sMode      = null;
        titleLabel.text = mode.ToString().ToUpper();
        SetupSlotItems();
        var firstSelectable = FindFirstSlot();
        if (firstSelectable != null) {
            // Muted so the initial focus does not play the selection sound.
            SoundPlayer.MuteSE = true;
            firstSelectable.Select();
            SoundPlayer.MuteSE = false;
        }
        if (TryGetComponent(out SelectableAutoNavigator nav)) { nav.UpdateNavi(); }
    }

    /// <summary>スロットの行設定</summary>
    private void SetupSlotItems() {
        slots = new List<SlotMenuItem>(GetComponentsInChildren<SlotMenuItem>(true));
        foreach (var it in slots) {
            // Slot 0 cannot be chosen when saving.
            if (mode == Mode.save && it.Slot == 0) { it.Selectable = false; }
            var data = PlaySaveDataIO.TryLoad(it.Slot);
            it.SetData(data);
            // ロードは空きスロットを表示しない
            it.gameObject.SetActive(mode == Mode.save || data != null);
        }
    }

    private List<SlotMenuItem> slots;


    /// <summary>ロードかセーブして最初にフォーカスを当てるスロットのセレクタブル</summary>
    private UnityEngine.UI.Selectable FindFirstSlot() {
        // The first active, selectable slot is the default; later slots replace it according to
        // the mode's rule.
        SlotMenuItem first = null;
        foreach (var it in slots) {
            if (!it.gameObject.activeSelf || !it.Selectable) { continue; }
            if (first == null) {
               first = it;
            } else if (mode == Mode.load) {
               // ロード: もっとも最近のセーブデータ
               if (it.Timestamp.HasValue && (!first.Timestamp.HasValue || first.Timestamp.Value < it.Timestamp.Value)) {
                   first = it;
               }
            } else if (mode == Mode.save && it.Slot == FluffySession.CurrentSlot) {
               // セーブ: 今遊んでいるスロット
               first = it;
            }
        }
        // Returns null when no slot is both active and selectable, and Start then selects nothing.
        return first? first.GetComponent<UnityEngine.UI.Selectable>() : null;
    }

    /// <summary>スロットが選択されたのでセーブかロードを実行する</summary>
    public void SelectSlot(SlotMenuItem slot) {
        switch (mode) {
            case Mode.load: {
                Load(slot);
            } break;
            case Mode.save: {
                Save(slot);
            } break;
        }
    }

    /// <summary>ロード 確認を飛ばす</summary>
    private void Load(SlotMenuItem slot) {
        FluffyNavi.ResumeGame(slot.Data);
        // CurrentSlot is updated after resuming, so the save menu later focuses this slot.
        FluffySession.CurrentSlot = slot.Slot;
    }

    /// <summary>セーブ</summary>
    private void Save(SlotMenuItem slot) {
        // The current slot changes even when the save fails.
        FluffySession.CurrentSlot = slot.Slot;
        PlaySaveData data = null;
        data = FluffySession.Save(slot.Slot);
        if (data == null) {
            StartCoroutine(msgContainer.PopMessage(null, null, "セーブできませんでした"));
        } else {
            // The row is refreshed only on success; after a failure the old contents stay shown.
            slot.SetData(data);
            StartCoroutine(msgContainer.PopMessage(null, null, "セーブしました"));
        }
    }
}
