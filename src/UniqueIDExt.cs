/// <summary>
/// Extension lookups for unique character IDs: the display name from the shared info table, plus
/// fixed tables for race, a four-value gene bonus, a skill, and enemy and NPC flags. Each switch
/// ends in a default arm, so an unlisted ID still gets a value instead of throwing.
/// </summary>
public static class UniqueIDExt {
  /// <summary>
  /// Looks the name up in the InfoTable singleton instance on every call; nothing is cached here.
  /// </summary>
  public static string Name(this UniqueID unique) => SingletonBehaviour<InfoTable<UniqueID>>.Instance.GetInfo(unique).name;
  /// <summary>
  /// The three desi IDs share one race through an or-pattern, and every unlisted ID falls back to
  /// mouse.
  /// </summary>
  public static CharaRace Race(this UniqueID unique) => unique switch {
    UniqueID.fluffy => CharaRace.fox,
    UniqueID.kawasso => CharaRace.kawauso2,
    UniqueID.hero => CharaRace.pumpkin,
    UniqueID.luna => CharaRace.rabbit2,
    UniqueID.sol => CharaRace.ghost,
    UniqueID.white => CharaRace.bearW,
    UniqueID.popo => CharaRace.duck,
    UniqueID.desi1 or UniqueID.desi2 or UniqueID.desi3 => CharaRace.raccoon,
    UniqueID.master => CharaRace.raccoon2,
    UniqueID.carver => CharaRace.kawauso,
    UniqueID.kurumi => CharaRace.kigurumi,
    UniqueID.deerd => CharaRace.deerL,
    UniqueID.kraken => CharaRace.squid,
    UniqueID.jelly => CharaRace.slimeL,
    UniqueID.zomber => CharaRace.zombieL,
    UniqueID.golemn => CharaRace.golemF,
    UniqueID.mainte => CharaRace.dragonL,
    UniqueID.capturer => CharaRace.owl,
    UniqueID.lastboss => CharaRace.alien,
    UniqueID.lastboss2 => CharaRace.alien2,
    _ => CharaRace.mouse,
  };
  /// <summary>
  /// Four values per ID; enemies and any other unlisted ID get the default of four 100s.
  /// </summary>
  public static CharaParameterC GeneBonus(this UniqueID unique) => unique switch {
    UniqueID.fluffy => new CharaParameterC(115, 120, 105, 105),
    UniqueID.kawasso => new CharaParameterC(108, 100, 90, 102),
    UniqueID.hero => new CharaParameterC(95, 112, 110, 90),
    UniqueID.luna => new CharaParameterC(105, 100, 100, 120),
    UniqueID.sol => new CharaParameterC(120, 115, 110, 105),
    UniqueID.white => new CharaParameterC(100, 110, 110, 110),
    UniqueID.popo => new CharaParameterC(105, 100, 100, 110),
    UniqueID.desi1 => new CharaParameterC(105, 115, 105, 100),
    UniqueID.desi2 => new CharaParameterC(100, 105, 110, 105),
    UniqueID.desi3 => new CharaParameterC(125, 188, 135, 160),
    UniqueID.master => new CharaParameterC(90, 130, 90, 90),
    UniqueID.carver => new CharaParameterC(100, 110, 100, 100),
    UniqueID.kurumi => new CharaParameterC(100, 100, 100, 110),
    UniqueID.capturer => new CharaParameterC(100, 95, 95, 120),
    _ => new CharaParameterC(100, 100, 100, 100),
  };
  /// <summary>
  /// Returns no skill for any ID.
  /// </summary>
  public static CharaSkill? Skill(this UniqueID unique) => null;
  /// <summary>
  /// Exactly seven IDs are enemies; all others, including unlisted ones, are not.
  /// </summary>
  public static bool IsEnemy(this UniqueID unique) => unique switch {
    UniqueID.kraken => true,
    UniqueID.jelly => true,
    UniqueID.zomber => true,
    UniqueID.golemn => true,
    UniqueID.mainte => true,
    UniqueID.lastboss => true,
    UniqueID.lastboss2 => true,
    _ => false,
  };
  /// <summary>
  /// Only carver returns true.
  /// </summary>
  public static bool IsNPC(this UniqueID unique) => unique switch {
    UniqueID.carver => true,
    _ => false,
  };
}
