using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SettingsTests : TestGame
{
    // Job 1: the boot on an empty save folder (TestGame's) starts from the defaults and writes them.
    [Fact]
    public void FirstBootWritesTheDefaultSettingsAndKeyConfig()
    {
        Assert.True(File.Exists(Path.Combine(saveDir, "systemdata.bin")));
        Assert.True(File.Exists(Path.Combine(saveDir, "keyconfig.txt")));
        Assert.Equal((81, 81, 2, false), (SystemSaveData.BgmVolume, SystemSaveData.SeVolume, SystemSaveData.WindowRatio, SystemSaveData.IsCleared));
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        Host.Boot(saveDir);   // the saved ratio 2 sizes the window
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal(Key.Space, FluffyInput.config.GetKeyboard(CButton.OK));
        // A settings file that cannot be read is kept as it is; the boot goes on with the defaults.
        var file = Path.Combine(saveDir, "systemdata.bin");
        File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
        Host.Boot(saveDir);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
        Assert.Equal(81, SystemSaveData.BgmVolume);
    }

    [Fact]
    public void SettingsAndKnownListsSurviveASaveAndANewBoot()
    {
        SystemSaveData.BgmVolume = 30;
        SystemSaveData.SeVolume = 45;
        SystemSaveData.WindowRatio = 3;
        SystemSaveData.ShowPlayerDamage = false;
        SystemSaveData.ShowEnemyDamage = false;
        SystemSaveData.Vibration = false;
        SystemSaveData.UseGamepad = true;
        SystemSaveData.IsCleared = true;
        SystemSaveData.SetSkillKnown(SkillID.atkAllUp);
        SystemSaveData.SetCommandKnown(BattleCommand.megahawk);
        SystemSaveData.SetFormationKnown(Formation.circle);
        SystemSaveData.Save();
        SystemSaveData.BgmVolume = 99; // a setter alone does not write
        SystemSaveData.SetItemKnown(ItemID.woolHat);

        Host.Boot(saveDir);
        Assert.Equal((30, 45, 3, false, false, false, true, true), (SystemSaveData.BgmVolume, SystemSaveData.SeVolume,
            SystemSaveData.WindowRatio, SystemSaveData.ShowPlayerDamage, SystemSaveData.ShowEnemyDamage,
            SystemSaveData.Vibration, SystemSaveData.UseGamepad, SystemSaveData.IsCleared));
        Assert.Equal((1920, 1080, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal(new[] { SkillID.atkAllUp }, SystemSaveData.KnownSkills);
        Assert.Equal(new[] { BattleCommand.megahawk }, SystemSaveData.KnownCommands);
        Assert.Equal(new[] { Formation.circle }, SystemSaveData.KnownFormations);
        Assert.Empty(SystemSaveData.KnownItems);

        // A character met is written at once: its race, unique and item.
        SystemSaveData.SetCharaKnown(CharaLoader.D.MakeUniqueData(UniqueID.hero, 1, item: ItemID.antler));
        // Ratio 0: the largest whole multiple of 640x360 the display offers, full screen.
        SystemSaveData.WindowRatio = 0;
        SystemSaveData.Save();
        Host.Boot(saveDir);
        Assert.Equal(new[] { CharaRace.pumpkin }, SystemSaveData.KnownRaces);
        Assert.Equal(new[] { UniqueID.hero }, SystemSaveData.KnownUniques);
        Assert.Equal(new[] { ItemID.antler }, SystemSaveData.KnownItems);
        Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
    }
}
