/*
 * Generates a run of random enemy battles after the battle that began the session, and offers
 * flower seeds between fights. Setup adds one battle per rank to the parent's story state and then
 * saves. Each battle's enemy families come from RogueSheet's depth-interpolated weight table, and
 * its races come from RogueSheet's per-family lists. ShowFlowers merges the won battle and pops a
 * menu with three seeds from SelectSeeds, then a layoff menu if the party passed the team cap.
 * SelectSeeds fills a weighted table from stored souls and session flags, using the Make*Seed
 * helpers, and pops three seeds from it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RogueEngine : SingletonBehaviour<RogueEngine>
{
    /// <summary>
    /// depth is the number of battles added. rank runs from 0 to depth-1, and rank/depth places it
    /// in the family table. A unique ID handed to a master is removed from charas, so no later
    /// master gets it again.
    /// </summary>
    public static void Setup(int depth)
    {
        var parent    = FluffySession.BeganBattle;
        var state     = parent.Parent;
        var charas    = new List<UniqueID>((UniqueID[])Enum.GetValues(typeof(UniqueID)));
        for (int rank = 0; rank < depth; rank++)
        {
            var family    = RogueSheet.RogueTable(1f * rank / depth);
            var place     = Util.RandEnum<PlaceType>(p => p != PlaceType.flower);
            // No master before rank 2; from rank 2 on, RandBool(1, 2) decides.
            bool hasMaster = (rank >= 2) && Util.RandBool(1, 2);

            int count   = MemberCount(rank);
            var members = new List<CharaDataMeta>();
            while (members.Count < count)
            {
                // A family with an empty race list re-rolls through continue, and members only
                // grows once a race is found.
                var races = RogueSheet.FamilyRaces[family.Random()!.Value];
                if (races.Count == 0) continue;
                var race = races[Util.Rand(0, races.Count)];

                var member   = new CharaDataMeta { race = race };
                // Only the first member of a team with a master is boosted, to base params times 1
                // + rank/4 (rank 4 gives ×2). RandBool(charas.Count, depth * 2) then decides
                // whether it also takes a unique ID.
                if (members.Count == 0 && hasMaster)
                {
                    member.offsetParam = CharaRaceExt.BaseParam(member.race).Multiply(() => 1f + rank / 4f);
                    if (Util.RandBool(charas.Count, depth * 2))
                    {
                        int index = Util.Rand(0, charas.Count);
                        member.unique = charas[index];
                        charas.RemoveAt(index);
                    }
                }
                member.randomSkill = new SkillWeight();
                member.item        = Util.RandBool(1, 16) ? ItemID.none : RandomItem();
                members.Add(member);
            }
            // Team rank starts at 2 for the first generated battle.
            var team = new TeamMeta
            {
                formation = Util.RandEnum<Formation>(),
                rank      = 2 + rank,
                hasMaster = hasMaster,
                members   = members
            };
            // Indices continue from the parent's, so rank r gets parent.index + r + 1. The
            // subtitle for rank 2 of 10 reads "3/10".
            StoryData.Battle battle = new StoryData.Battle
            {
                subTitle  = $"{(rank + 1)}/{depth}",
                field     = "1",
                env       = BattleEnv.normal,
                script    = "",
                enemy     = team,
                index     = parent.index + rank + 1,
                PlaceType = place,
                Parent    = parent.Parent,
            };
            state.battles.Add(battle);
        }
        // This is the state's last battle, which is the last one generated when depth > 0.
        state.battles[^1].script = "rogue99";
        FluffySession.SaveRogue();
    }

    /// <summary>
    /// Examples: rank 0 gives ceil(0) = 0, clamped up to 4; rank 10 gives ceil(9) = 9, as long as
    /// MaxTeam - 5 is at least 9.
    /// </summary>
    public static int MemberCount(int rank)
    {
        return Mathf.Clamp(Mathf.CeilToInt(rank * 0.9f), 4, FluffyApp.MaxTeam - 5);
    }

    public static IEnumerator ShowFlowers(List<FlowerSeed> seeds = null)
    {
        // The won battle is merged first, so the seeds draw on its souls and the blooms change the
        // party that the next battle's team is built from.
        FluffySession.DidEndBattle(true);
        // A caller-supplied list skips SelectSeeds; otherwise the seeds are ranked by the began
        // battle's index.
        seeds ??= SelectSeeds(FluffySession.BeganBattle.index);
        yield return BattleEngine.ui.PopFlowerMenu(seeds);

        //選別
        if (FluffySession.ActiveTeam.members.Count > FluffyApp.MaxTeam)
        {
            // Layoff happens only when the blooms pushed the active team past FluffyApp.MaxTeam.
            yield return BattleEngine.ui.PopLayoffMenu();
        }
    }

    /// <summary>
    /// rank here is a battle index, not a Setup rank. Each Add puts a seed into the table with a
    /// relative weight, and the final pops draw from everything added.
    /// </summary>
    public static List<FlowerSeed> SelectSeeds(int rank)
    {
        var souls = FluffySession.StoredSouls;
        var rates = new RateTable<FlowerSeed>();

        //ソウルから種を選択
        var charas = FluffySession.PartyMembers.FindAll(m => m.unique == UniqueID.none && m._race.IsRogueable());
        // A rogueable soul race yields two seeds built from all its souls: weight 8 at rank-2 and
        // weight 2 at rank+2, so the weaker seed is four times as likely. Any other race lends its
        // souls to a random non-unique, rogueable party member's race at rank/2. Each such member
        // is used once, and with none left those souls yield nothing.
        foreach (var race in souls.ConvertAll(s => s.race).Distinct())
        {
            var source = souls.FindAll(s => s.race == race);
            if (source.Count > 0)
            {
                if (race.IsRogueable())
                {
                    rates.Add(8, MakeCharaSeed(rank - 2, race, source));
                    rates.Add(2, MakeCharaSeed(rank + 2, race, source));
                }
                else if (charas.Count > 0)
                {
                    int index = Util.Rand(0, charas.Count);
                    CharaRace team = charas[index]._race;
                    charas.RemoveAt(index);
                    rates.Add(1, MakeCharaSeed(rank / 2, team, source));
                }
            }
        }

        // From rank 4, one seed pools a Guid-shuffled subset of rogueable souls, Take-limited to a
        // count drawn between rank/2 and rank. It takes its race from the first soul, although the
        // pooled souls may span several races.
        if (rank >= 4)
        {
            var sorted = souls.FindAll(s => s.race.IsRogueable()).OrderBy(s => Guid.NewGuid()).Take(Util.Rand(rank / 2, rank + 1));
            var long_ones = sorted.ToList();
            if (long_ones.Count > 0)
            {
                var seed  = MakeCharaSeed(rank / 2, long_ones[0].race, long_ones);
                rates.Add(16, seed);
            }
        }

        //ソウルメーター
        if (FluffySession.HasEventFlag(EventFlag.soulMeter))
        {
            // With the flag set, every rogueable soul is pooled the same way, in shuffled order.
            var sorted = souls.FindAll(s => s.race.IsRogueable()).OrderBy(s => Guid.NewGuid());
            var long_ones = sorted.ToList();
            if (long_ones.Count > 0)
            {
                var seed = MakeCharaSeed(rank / 2, long_ones[0].race, long_ones);
                rates.Add(16, seed);
            }
        }

        // Unique and auth seeds can be null and are then left out. Unique rank is ceil(rank ×
        // 1.2), so rank 10 gives 12.
        if (FluffySession.IsRogueMode)
        {
            rates.Add(8, MakeKnownCharaSeed(rank, SystemSaveData.KnownRaces.ToList()));
            rates.Add(8, MakeSkillSeed(rank, souls));
            rates.Add(4, MakeGeneSeed(rank, souls));
            var unique = MakeUniqueSeed(Mathf.CeilToInt(rank * 1.2f));
            if (unique != null) rates.Add(2, unique.Value);
            rates.Add(4, MakeFormationSeed(rank));
            var auth = MakeAuthSeed(rank);
            if (auth != null) rates.Add(4, auth.Value);
        }
            
        // Pads the table with soulless rank-1 mouse seeds so the three pops below have entries.
        while (rates.Count < 3)
            rates.Add(1, MakeCharaSeed(1, CharaRace.mouse, new List<SoulData>()));
        
        // The three seeds are drawn by RandomPop, each draw weighted by what was added.
        return new List<FlowerSeed>{ rates.RandomPop()!.Value, rates.RandomPop()!.Value, rates.RandomPop()!.Value };
    }

    /// <summary>
    /// With souls, souls_bash = the highest souls value + the number of distinct races, and rate =
    /// min(1, 0.1 × souls_bash). For example, a max of 3 souls over 2 races gives 5 and rate 0.5;
    /// totals of 10 or more cap at 1. The gene is (base + merged soul gene × rate +
    /// MakeByRate(2·rate, rate, rate, rate)) divided by base, which makes it relative to the race's
    /// base. With no souls the gene stays null and souls is 0.
    /// </summary>
    static FlowerSeed MakeCharaSeed(int rank, CharaRace race, List<SoulData> souls)
    {
        CharaParameterC? gene = null;
        int souls_bash = 0;
        if (souls.Count > 0)
        {
            var baseGene = CharaRaceExt.BaseParam(race).ToCenti();
            var accuGene = new CharaParameterC();
            foreach (var source in souls)
            {
                accuGene.ApplyBest(source.gene);
            }
            souls_bash = souls.Max(s => s.souls) + souls.ConvertAll(s => s.race).Distinct().Count();
            float rate  = Mathf.Min(1f, 0.1f * souls_bash);
            var final   = baseGene + accuGene.Multiply(() => rate) + CharaParameterC.MakeByRate(2f * rate, rate, rate, rate);
            gene        = final.Divide(baseGene);
        }
        CharaData data = CharaLoader.D.MakeCharaData(race, rank, null, null, ItemID.none, null, gene);
        data.souls = souls_bash;

        // The ids of the souls used travel with the seed.
        return new FlowerSeed(data, souls.ConvertAll(s => s.id));
    }

    static FlowerSeed MakeKnownCharaSeed(int rank, List<CharaRace> races)
    {
        // A known rogueable race at the given rank, with no souls attached.
        var race = Util.RandItem(races.FindAll(r => r.IsRogueable()));
        return new FlowerSeed(CharaLoader.D.MakeCharaData(race, rank, null, null, ItemID.none), new List<int>());
    }

    /// <summary>
    /// Draws one unique ID and offers it only while its state is unknown; otherwise it returns null
    /// without redrawing. The seed carries null rather than a soul id list.
    /// </summary>
    static FlowerSeed? MakeUniqueSeed(int rank)
    {
        var unique  = Util.RandEnum<UniqueID>();
        var state   = FluffySession.GetUniqueState(unique);
        if (state != UniqueState.unknown) return null;
        return new FlowerSeed(CharaLoader.D.MakeUniqueData(unique, rank, null, ItemID.none), null);
    }

    /// <summary>
    /// Rolls one skill per grade C, B, A, S, with percent rising with rank (rank 12 gives 112, 56,
    /// 29, 13). It then files every soul's id under that soul's skill ID. The key is picked
    /// uniformly, so a skill counts once however many souls back it, and the seed carries the souls
    /// filed under it.
    /// </summary>
    static FlowerSeed MakeSkillSeed(int rank, List<SoulData> souls)
    {
        List<SkillWeight> candidates = new();
        candidates.Add(new SkillWeight { grade = SkillGrade.C, percent = 100 + rank });
        candidates.Add(new SkillWeight { grade = SkillGrade.B, percent = 50 + rank / 2 });
        candidates.Add(new SkillWeight { grade = SkillGrade.A, percent = 25 + rank / 3 });
        candidates.Add(new SkillWeight { grade = SkillGrade.S, percent = 10 + rank / 4 });
        var dictionary = new Dictionary<SkillID, List<int>>();
        foreach (var pick in candidates)
        {
            var skill = CharaLoader.D.ResolveRandomSkill(pick, rank);
            if (skill != null && !dictionary.ContainsKey(skill.Value.id))
                dictionary.Add(skill.Value.id, new List<int>());
        }
        if (souls.Count > 0)
        {
            Util.Shuffle(souls);
            foreach (var soul in souls)
            {
                var skillID = soul.skillId;
                if (!dictionary.ContainsKey(skillID))
                    dictionary.Add(skillID, new List<int>());
                dictionary[skillID].Add(soul.id);
            }
        }
        var choice  = dictionary.Keys.ToList()[Util.Rand(0, dictionary.Count)];
        var skill2  = new CharaSkill { id = choice };
        return new FlowerSeed(skill2, dictionary[choice]);
    }

    /// <summary>
    /// A random chara race's base params (after ToCenti) are merged with up to rank souls of that
    /// race. The result is scaled by 1 + rank/2, so rank 4 gives ×3.
    /// </summary>
    static FlowerSeed MakeGeneSeed(int rank, List<SoulData> souls)
    {
        var race = Util.RandEnum<CharaRace>(r => r.IsChara());
        var parm = CharaRaceExt.BaseParam(race).ToCenti();
        var meat = souls.FindAll(c => c.race == race).Take(rank).ToList();
        BestGene(ref parm, meat);
        return new FlowerSeed(parm.Multiply(() => 1 + rank / 2f), meat.ConvertAll(c => c.id));
    }

    /// <summary>
    /// Offers any formation except the player's current one, read from BattleEngine.ctrl.
    /// </summary>
    static FlowerSeed MakeFormationSeed(int rank)
    {
        var current = BattleEngine.ctrl.PlayerTeam.Formation;
        var next    = Util.RandEnum<Formation>(f => f != current);
        return new FlowerSeed(next);
    }

    /// <summary>
    /// The family pool widens with rank: three families, plus necro, gear and plant above 25, and
    /// daemon and regia above 50. Returns null, without redrawing, when the family has no auth key
    /// or its flag is already set.
    /// </summary>
    static FlowerSeed? MakeAuthSeed(int rank)
    {
        var familys = new List<CharaFamily> { CharaFamily.beast, CharaFamily.aqua, CharaFamily.magic };
        if (rank > 25)
        {
            familys.Add(CharaFamily.necro);
            familys.Add(CharaFamily.gear);
            familys.Add(CharaFamily.plant);
        }
        if (rank > 50)
        {
            familys.Add(CharaFamily.daemon);
            familys.Add(CharaFamily.regia);
        }
        var family = familys[Util.Rand(0, familys.Count)];
        var flag   = family.AuthKey();
        if (flag == null || FluffySession.HasEventFlag(flag.Value)) return null;
        return new FlowerSeed(family);
    }

    /// <summary>
    /// ref writes the merged result back into the caller's variable.
    /// </summary>
    static void BestGene(ref CharaParameterC gene, List<SoulData> souls)
    {
        foreach (var source in souls)
            gene.ApplyBest(source.gene);
    }

    static ItemID RandomItem()
    {
        return Util.RandEnum<ItemID>(
            item => item != ItemID.none && !item.IsRelic()
        );
    }
}

/// <summary>
/// Both the CSV sheet and the family-to-race index are built on first use and kept in static
/// fields.
/// </summary>
public class RogueSheet
{
    /// <summary>
    /// One CSV row. other is read but left out of FamilyWeight.
    /// </summary>
    private struct RogueData
    {
        int beast;
        int aqua;
        int magic;
        int gear;
        int regia;
        int necro;
        int plant;
        int daemon;
        int other;

        /// <summary>
        /// Builds a new dictionary on every access.
        /// </summary>
        public Dictionary<CharaFamily, int> FamilyWeight => new Dictionary<CharaFamily, int>
        {
            {CharaFamily.beast,  beast},
            {CharaFamily.aqua,   aqua },
            {CharaFamily.magic,  magic},
            {CharaFamily.gear,   gear},
            {CharaFamily.regia,  regia},
            {CharaFamily.necro,  necro},
            {CharaFamily.plant,  plant},
            {CharaFamily.daemon, daemon},
        };
    }

    static List<RogueData> rogueSheet = null;

    /// <summary>
    /// value = row count × depth, and each family's weight is interpolated between row floor(value)
    /// and ceil(value) (capped at the last row), then rounded. With 10 rows and depth 0.25, value
    /// is 2.5, so rows 2 and 3 weigh half each. The first call loads the sheet synchronously with
    /// WaitForCompletion.
    /// </summary>
    public static RateTable<CharaFamily> RogueTable(float depth)
    {
        if (rogueSheet == null)
        {
            rogueSheet = CsvSerializer.Deserialize<RogueData>(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<TextAsset>("roguesheet").WaitForCompletion().text);
        }
        var value = rogueSheet.Count * depth;
        int easy = Mathf.Max(0, Mathf.FloorToInt(value));
        int hard = Mathf.Min(rogueSheet.Count - 1, Mathf.CeilToInt(value));
        var rate = value - easy;
        var dataE = rogueSheet[easy].FamilyWeight;
        var dataH = rogueSheet[hard].FamilyWeight;
        var table = new RateTable<CharaFamily>();
        foreach (CharaFamily f in Enum.GetValues(typeof(CharaFamily)))
        {
            table.Add(Mathf.RoundToInt(dataE[f] * (1 - rate) + dataH[f] * rate), f);
        }
        return table;
    }

    static Dictionary<CharaFamily, List<CharaRace>> familyRaces;

    /// <summary>
    /// Every family some CharaRace maps to gets a list, possibly empty, holding only its rogueable
    /// races.
    /// </summary>
    public static Dictionary<CharaFamily, List<CharaRace>> FamilyRaces
    {
        get 
        {
            if (familyRaces == null)
            {
                familyRaces = new Dictionary<CharaFamily, List<CharaRace>>();
                foreach (CharaRace race in Enum.GetValues(typeof(CharaRace)))
                {
                    var fam = race.Family();
                    if (!familyRaces.ContainsKey(fam))
                        familyRaces.Add(fam, new List<CharaRace>());

                    if (race.IsRogueable())
                        familyRaces[fam].Add(race);
                }
            }
            return familyRaces;
        }
    }
}
