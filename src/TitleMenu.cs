using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TitleMenu : SubmitMenu {
    [SerializeField] private Button  startButton;
    [SerializeField] private Button  resumeButton;
    [SerializeField] private Text    versionText;
    [SerializeField] private Text    copyrightsText;
    [SerializeField] private Image   backTree;
    [SerializeField] private Sprite  clearTree;

    private void Start() {
        SoundPlayer.MuteSE = true;
        if (PlaySaveDataIO.IsAnyExists()) {
            resumeButton.gameObject.SetActive(true);
            resumeButton.Select();
        } else { // 初回起動
            resumeButton.gameObject.SetActive(false);
            startButton.Select();
        }
        if (TryGetComponent(out SelectableAutoNavigator nav)) { nav.UpdateNavi(); }

        versionText.text    = "ver." + FluffyApp.GetVersionString();
        copyrightsText.text = FluffyApp.Copyrights;

        if (SystemSaveData.IsCleared) { backTree.sprite = clearTree; }
        SoundPlayer.MuteSE = false;
    }

    public void StartGame() {
       FluffyNavi.StartGame();
    }

    public void ResumeGame() {
       // Opens the slot menu in load mode.
       FluffyNavi.PopSlotMenu(SaveLoadMenu.Mode.load, this);
    }

    public void PopOption() {
       FluffyNavi.Pop(FluffyMenu.OptionMenu, this);
    }

    public void PopLibrary() {
       FluffyNavi.Pop(FluffyMenu.LibraryMenu, this);
    }

    public void QuitGame() {
        Application.Quit();
    }
}
