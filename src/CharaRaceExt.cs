/*
 * Per-race facts for characters. Family, mass, movement, weapon, eye range, base stats and fixed
 * skill come from a CSV text asset loaded once into a static dictionary on the first lookup.
 * Sprite size, body size, boss and uniqueness flags, sounds and family authorization flags are
 * hardcoded in switches. IsRogueable combines several of these flags, and BodyHeight is derived
 * from SpriteSize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class CharaRaceExt
{
    /// <summary>
    /// One row of the CSV sheet keyed by race; the static charaSheet is shared by all lookups and
    /// stays null until CharaSheet first fills it.
    /// </summary>
    private struct CharaRaceData
    {
        public static Dictionary<CharaRace, CharaRaceData> charaSheet;

        public CharaRace race;
        public CharaFamily family;
        private int hp;
        private int atk;
        private int def;
        private int men;
        /// <summary>
        /// Builds a new CharaParameter from the four private stat fields on each access.
        /// </summary>
        public CharaParameter Param => new(hp, atk, def, men);
        public float mass;
        public MoveType moveType;
        public float moveSpeed;
        public WeaponType weapon;
        public float tempo;
        public float eye;
        public SkillID? skill;
    }

    public static CharaFamily Family(this CharaRace race) => CharaSheet(race).family;

    public static float Mass(this CharaRace race) => CharaSheet(race).mass;
    public static MoveType MoveType(this CharaRace race) => CharaSheet(race).moveType;
    public static float WalkSpeed(this CharaRace race) => CharaSheet(race).moveSpeed;
    public static WeaponType Weapon(this CharaRace race) => CharaSheet(race).weapon;
    public static float WeaponTempo(this CharaRace race) => CharaSheet(race).tempo;
    public static CharaParameter BaseParam(this CharaRace race) => CharaSheet(race).Param;
    public static TileFloat BaseEyeRange(this CharaRace race) => CharaSheet(race).eye;
    public static SkillID FixSkill(this CharaRace race)
    {
        var data = CharaSheet(race);
        // Throws InvalidOperationException when the sheet row for the race has no skill.
        return data.skill.Value;
    }

    /// <summary>
    /// Scans charaSheet directly rather than through CharaSheet, so an earlier lookup must already
    /// have loaded the table; an empty list means no row has that family.
    /// </summary>
    public static List<CharaRace> Races(this CharaFamily family)
    {
        var races = new List<CharaRace>();
        foreach (var (race, data) in CharaRaceData.charaSheet)
        {
            if (data.family == family)
            {
                races.Add(race);
            }
        }
        return races;
    }

    /// <summary>
    /// Loads the sheet on first call, blocking on WaitForCompletion until the addressable asset is
    /// ready.
    /// </summary>
    private static CharaRaceData CharaSheet(CharaRace race)
    {
        if (CharaRaceData.charaSheet == null)
        {
            // The dictionary is assigned before loading, so if loading throws, later calls find it
            // non-null and do not reload.
            CharaRaceData.charaSheet = new();
            var handle = Addressables.LoadAssetAsync<TextAsset>("charasheet");
            var sheets = CsvSerializer.Deserialize<CharaRaceData>(handle.WaitForCompletion().text);
            foreach (var sheet in sheets)
            {
                // Add throws ArgumentException if two rows share a race.
                CharaRaceData.charaSheet.Add(sheet.race, sheet);
            }
        }
        // A race with no row throws KeyNotFoundException.
        return CharaRaceData.charaSheet[race];
    }

    /// <summary>
    /// dragonL, wall, alien, branch and alien2 are treated as non-characters; every other race is a
    /// character.
    /// </summary>
    public static bool IsChara(this CharaRace race)
    {
        return race switch
        {
            CharaRace.dragonL => false,
            CharaRace.wall or
            CharaRace.alien or
            CharaRace.branch or
            CharaRace.alien2 => false,
            _ => true,
        };
    }

    public static bool IsUniqueOnly(this CharaRace race)
    {
        return race switch
        {
            CharaRace.fox => true,
            CharaRace.kawauso2 => true,
            CharaRace.kigurumi => true,
            CharaRace.pumpkin => true,
            CharaRace.tentacle => true,
            CharaRace.golem => true,
            CharaRace.golemF => true,
            CharaRace.dragonL => true,
            CharaRace.alien => true,
            CharaRace.alien2 => true,
            _ => false,
        };
    }
    public static bool IsBoss(this CharaRace race)
    {
        return race switch
        {
            CharaRace.wall => true,
            CharaRace.deerL => true,
            CharaRace.slimeL => true,
            CharaRace.squid => true,
            CharaRace.tentacle => true,
            CharaRace.zombieL => true,
            CharaRace.golem => true,
            CharaRace.golemF => true,
            CharaRace.alien => true,
            CharaRace.alien2 => true,
            _ => false,
        };
    }

    public static bool IsParts(this CharaRace race) => race switch
    {
        CharaRace.tentacle => true,
        _ => false,
    };

    /// <summary>
    /// A race qualifies only if it is a character, not unique-only, not a part, not a boss and not
    /// of the necro family: fox fails as unique-only, deerL as a boss, and tentacle on three
    /// counts.
    /// </summary>
    public static bool IsRogueable(this CharaRace race) => race.IsChara()
        && !race.IsUniqueOnly()
        && !race.IsParts()
        && !race.IsBoss()
        && race.Family() != CharaFamily.necro;

    /// <summary>
    /// attack never has a sound; broken sounds only for non-character races, with branch playing
    /// mekimeki and dragonL, wall, alien and alien2 playing burst.
    /// </summary>
    public static SE? Sound(this CharaRace race, ActionSe se)
    {
        return se switch
        {
            ActionSe.attack => null,
            ActionSe.broken => race.IsChara() ? null : (race == CharaRace.branch ? SE.mekimeki : SE.burst),
            _ => null
        };
    }

    /// <summary>
    /// Families not listed return null.
    /// </summary>
    public static EventFlag? AuthKey(this CharaFamily family)
    {
        return family switch
        {
            CharaFamily.beast => EventFlag.authBeast,
            CharaFamily.aqua => EventFlag.authAqua,
            CharaFamily.magic => EventFlag.authMagic,
            CharaFamily.gear => EventFlag.authGear,
            CharaFamily.daemon => EventFlag.authDaemon,
            CharaFamily.necro => EventFlag.authNecro,
            CharaFamily.regia => EventFlag.authRegia,
            CharaFamily.plant => EventFlag.authPlant,
            _ => null,
        };
    }

    /// <summary>
    /// Races not listed get 32 by 32.
    /// </summary>
    public static Vector2Int SpriteSize(this CharaRace race)
    {
        return race switch
        {
            CharaRace.bomber => new Vector2Int(16, 16),
            CharaRace.leaf => new Vector2Int(16, 16),
            CharaRace.slimeS => new Vector2Int(16, 16),

            CharaRace.tentacle => new Vector2Int(32, 48),

            CharaRace.deerL => new Vector2Int(48, 48),
            CharaRace.slimeL => new Vector2Int(48, 48),
            CharaRace.squid => new Vector2Int(48, 48),
            CharaRace.zombieL => new Vector2Int(48, 48),
            CharaRace.golem => new Vector2Int(48, 48),
            CharaRace.golemF => new Vector2Int(48, 48),

            CharaRace.dragonL => new Vector2Int(64, 64),

            CharaRace.alien => new Vector2Int(64, 64),
            CharaRace.alien2 => new Vector2Int(64, 64),

            CharaRace.branch => new Vector2Int(32, 48),
            CharaRace.pillar => new Vector2Int(32, 48),
            CharaRace.pillarmini => new Vector2Int(32, 40),
            CharaRace.totem => new Vector2Int(16, 16),
            CharaRace.wall => new Vector2Int(32, 40),

            _ => new Vector2Int(32, 32),
        };
    }
    /// <summary>足の中央から体の上端までの高さ</summary>
    public static int BodySize(this CharaRace race)
    {
        // Races not listed get 24; races with a 16 by 16 sprite get 12, except totem at 16.
        return race switch
        {
            CharaRace.bomber => 12,
            CharaRace.leaf => 12,
            CharaRace.slimeS => 12,
            CharaRace.tentacle => 16,
            CharaRace.deerL => 32,
            CharaRace.slimeL => 32,
            CharaRace.squid => 32,
            CharaRace.zombieL => 32,
            CharaRace.golem => 32,
            CharaRace.golemF => 32,
            CharaRace.dragonL => 32,

            CharaRace.alien => 32,
            CharaRace.alien2 => 32,


            CharaRace.branch => 32,
            CharaRace.pillar => 32,
            CharaRace.pillarmini => 24,
            CharaRace.totem => 16,
            CharaRace.wall => 32,
            _ => 24,
        };
    }

    /// <summary>
    /// Integer arithmetic truncates before subtracting: the default 32 tall sprite gives 32*15/16-8
    /// = 22, a 48 tall one 37, and a 40 tall one 600/16 = 37, then 29.
    /// </summary>
    public static int BodyHeight(this CharaRace race) => race.SpriteSize().y * 15 / 16 - 8;
}
