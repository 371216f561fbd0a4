using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Job 2: the title scene, built by the example's TitleScene.Build as the scene holds it.
public class TitleTests : TestGame
{
    /// <summary>
    /// Null when nothing is selected.
    /// </summary>
    static string Selected => EventSystem.current.currentSelectedGameObject?.name;

    [Theory]
    [InlineData(false, "start", "option")]
    [InlineData(true, "resume", "resume")]
    public void TitleShowsVersionAndSelectsResumeOnlyWithASave(bool saved, string selected, string belowStart)
    {
        if (saved)
        {
            var data = new PlaySaveData { story = "story_beta", place = PlaceID.opening, party = new PartyData(), Rogue = "" };
            data.party.RecoverIfNeeded();
            // A game saved in slot 1 is what makes Resume visible and selected.
            Assert.True(PlaySaveDataIO.Save(data, Slot._1));
        }
        var menu = TitleScene.Build();
        Engine.Step();

        Assert.Equal(saved, menu.transform.Find("resume").gameObject.activeSelf);
        Assert.Equal(selected, Selected);
        // Navigation is rebuilt after Resume is shown or hidden: it never leads to a hidden button.
        Assert.Equal(belowStart, menu.transform.Find("start").GetComponent<Button>().navigation.selectOnDown.name);
        var texts = menu.transform.parent.GetComponentsInChildren<Text>();
        Assert.Equal("ver." + Application.version + " DEMO", texts[0].text);
        Assert.Equal(FluffyApp.Copyrights, texts[1].text);
    }

    [Fact]
    public void OkOnStartBeginsTheStorySessionThroughTheTitleMenu()
    {
        // Cleared so that the place and battle checked below can only come from this start.
        FluffySession.Clear();
        TitleScene.Build();
        Prefabs.AddSoundPlayer();
        Prefabs.AddCurtain();
        Engine.Step();
        Assert.Equal("start", Selected);

        var ok = FluffyInput.config.GetKeyboard(CButton.OK);
        Keyboard.current.Press(ok);
        Engine.Step();
        // Held for one frame only, then 60 frames let the scene change finish.
        Keyboard.current.Release(ok);
        for (int i = 0; i < 60; i++) Engine.Step();

        // key -> SubmitMenu -> start button -> TitleMenu.StartGame -> FluffyNavi.StartGame (its session: SessionTests)
        Assert.Equal(PlaceID.opening, FluffySession.CurrentPlaceId);
        // Index 0 is the opening's first battle.
        Assert.Equal(0, FluffySession.BeganBattle.index);
        Assert.Equal("BattleScene", SceneManager.GetActiveScene().name);
    }
}
