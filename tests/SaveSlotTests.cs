/*
 * Checks two save paths. PlaySaveDataIO writes a slot file, reads it back field for field, and
 * treats a damaged file as no save. FluffySession.Save refuses slot 1 once the game is cleared but
 * still writes slot 2 and the auto slot, until the session is cleared too.
 */
using System.IO;
using Newtonsoft.Json;
using Xunit;

public class SaveSlotTests : TestGame
{
    static PlaySaveData MakeData()
    {
        var party = new PartyData();
        party.RecoverIfNeeded();
        return new PlaySaveData
        {
            story = "story_beta",
            place = PlaceID.opening,
            party = party,
            openPlaces = { PlaceID.opening },
            eventFlags = { EventFlag.warp0 },
            Rogue = "",
        };
    }

    [Fact]
    public void SavedSlotLoadsBackEqualAndADamagedFileIsNoSave()
    {
        var data = MakeData();
        Assert.True(PlaySaveDataIO.Save(data, Slot._2));
        Assert.True(File.Exists(Path.Combine(saveDir, "data2.bin")));

        var loaded = PlaySaveDataIO.TryLoad(Slot._2);
        Assert.NotNull(loaded);
        // Equality is compared on the JSON text of both objects, so every serialized field must
        // round-trip.
        Assert.Equal(JsonConvert.SerializeObject(data), JsonConvert.SerializeObject(loaded));
        Assert.True(PlaySaveDataIO.IsAnyExists());

        var bytes = File.ReadAllBytes(Path.Combine(saveDir, "data2.bin"));
        // Flipping bits of one byte in the middle makes TryLoad return null instead of throwing,
        // and with this slot unreadable IsAnyExists reports false.
        bytes[bytes.Length / 2] ^= 0x5A;
        File.WriteAllBytes(Path.Combine(saveDir, "data2.bin"), bytes);
        Assert.Null(PlaySaveDataIO.TryLoad(Slot._2));
        Assert.False(PlaySaveDataIO.IsAnyExists());
    }

    [Fact]
    public void SlotOneIsNotOverwrittenAfterAClear()
    {
        var cleared = typeof(FluffySession).GetProperty(nameof(FluffySession.IsCleared));
        cleared.SetValue(null, false); // static: the clear of another test would stay
        try
        {
            FluffySession.Initialize(FluffySession.GameMode.story);
            Assert.NotNull(FluffySession.Save(Slot._1));
            var file = Path.Combine(saveDir, "data1.bin");
            var bytes = File.ReadAllBytes(file);

            FluffySession.SetClearFlag();
            // After the clear flag, saving to slot 1 returns null and leaves the earlier file byte
            // for byte unchanged.
            Assert.Null(FluffySession.Save(Slot._1));
            Assert.True(SystemSaveData.IsCleared);
            Assert.Equal(bytes, File.ReadAllBytes(file));
            Assert.NotNull(FluffySession.Save(Slot._2));
            Assert.NotNull(FluffySession.Save(Slot.auto));
            // After FluffySession.Clear, even slot 2 no longer saves.
            FluffySession.Clear();
            Assert.Null(FluffySession.Save(Slot._2));
        }
        finally { cleared.SetValue(null, false); }
    }
}
