/*
 * Static per-weapon tables for range, radius, cool time, attack attribute and sound. The range,
 * radius, cool time and sound tables log an error through Unknown and return a zero or null
 * fallback for any weapon type not listed, while the attribute table treats every unlisted type as
 * physical without logging.
 */
using UnityEngine;

public static class WeaponExt {
  /// <summary>
  /// Each tuple is converted to a TileRange; stone, bow, seed and meteo are the only types whose
  /// first value is non-zero.
  /// </summary>
  public static TileRange Range(this WeaponType weapon) => weapon switch {
    WeaponType.none => (0f, 0f),
    WeaponType.spear => (0f, 1f),
    WeaponType.spearL => (0f, 2f),
    WeaponType.sword => (0f, 0f),
    WeaponType.sword3 => (0f, 1f),
    WeaponType.axe => (0f, 0f),
    WeaponType.katana => (0f, 1f),
    WeaponType.rod => (0f, 1f),
    WeaponType.rodC => (0f, 1f),
    WeaponType.punch => (0f, 0f),
    WeaponType.stone => (2f, 5f),
    WeaponType.bow => (4f, 7f),
    WeaponType.bomb => (0f, 6f),
    WeaponType.seed => (2f, 8f),
    WeaponType.gas => (0f, 1f),
    WeaponType.bubble => (0f, 3f),
    WeaponType.fire => (0f, 1f),
    WeaponType.meteo => (7f, 8f),
    WeaponType.wind => (0f, 2f),
    WeaponType.explode => (0f, 0f),
    _ => Unknown<TileRange>($"unknown weapon {weapon}", (0f, 0f)),
  };

  /// <summary>
  /// Values are converted to TileFloat; only bomb, meteo and explode exceed 1.
  /// </summary>
  public static TileFloat Radius(this WeaponType weapon) => weapon switch {
    WeaponType.none => 0f,
    WeaponType.spear => 0.25f,
    WeaponType.spearL => 0.28f,
    WeaponType.sword => 0.35f,
    WeaponType.sword3 => 0.36f,
    WeaponType.axe => 0.5f,
    WeaponType.katana => 0.55f,
    WeaponType.rod => 0.2f,
    WeaponType.rodC => 0.2f,
    WeaponType.punch => 0.4f,
    WeaponType.stone => 0.36f,
    WeaponType.bow => 0.35f,
    WeaponType.bomb => 1.5f,
    WeaponType.seed => 0.25f,
    WeaponType.gas => 0.6f,
    WeaponType.bubble => 0.6f,
    WeaponType.fire => 0.5f,
    WeaponType.meteo => 1.4f,
    WeaponType.wind => 0.4f,
    WeaponType.explode => 1.5f,
    _ => Unknown<TileFloat>($"unknown weapon {weapon}", 0f),
  };
  /// <summary>
  /// Unknown's type argument is inferred as float from the 0f fallback; none also has zero cool
  /// time.
  /// </summary>
  public static float CoolTime(this WeaponType weapon) => weapon switch {
    WeaponType.none => 0f,
    WeaponType.spear => 1.3f,
    WeaponType.spearL => 1.3f,
    WeaponType.sword => 0.9f,
    WeaponType.sword3 => 0.9f,
    WeaponType.axe => 1.4f,
    WeaponType.katana => 1.7f,
    WeaponType.rod => 1.0f,
    WeaponType.rodC => 1.0f,
    WeaponType.punch => 0.7f,
    WeaponType.stone => 1.9f,
    WeaponType.bow => 2.0f,
    WeaponType.bomb => 1.2f,
    WeaponType.seed => 0.75f,
    WeaponType.gas => 8f,
    WeaponType.bubble => 1.8f,
    WeaponType.fire => 1f,
    WeaponType.meteo => 4f,
    WeaponType.wind => 1f,
    WeaponType.explode => 1000f,
    _ => Unknown($"unknown weapon {weapon}", 0f),
  };
  /// <summary>
  /// Only the five listed types are magic; every other value, unknown ones included, is physical.
  /// </summary>
  public static AttackAttribute Attr(this WeaponType weapon) => weapon switch {
    WeaponType.bubble => AttackAttribute.magic,
    WeaponType.fire => AttackAttribute.magic,
    WeaponType.meteo => AttackAttribute.magic,
    WeaponType.wind => AttackAttribute.magic,
    WeaponType.explode => AttackAttribute.magic,
    _ => AttackAttribute.phycis,
  };
  /// <summary>
  /// none returns null as well, so a null result alone cannot tell none from an unknown type; only
  /// the logged error differs.
  /// </summary>
  public static SE? AttackSound(this WeaponType weapon) => weapon switch {
    WeaponType.none => null,
    WeaponType.spear => SE.attack,
    WeaponType.sword => SE.attack,
    WeaponType.axe => SE.attack,
    WeaponType.katana => SE.attack,
    WeaponType.rod => SE.attack,
    WeaponType.punch => SE.attack,
    WeaponType.rodC => SE.attack,
    WeaponType.spearL => SE.attack,
    WeaponType.sword3 => SE.attack,
    WeaponType.wind => SE.attack,
    WeaponType.stone => SE.attack,
    WeaponType.bow => SE.attack,
    WeaponType.seed => SE.attack,
    WeaponType.gas => SE.gas,
    WeaponType.bomb => SE.magic,
    WeaponType.bubble => SE.magic,
    WeaponType.meteo => SE.magic,
    WeaponType.fire => SE.fire,
    WeaponType.explode => SE.explosion,
    _ => Unknown<SE?>($"unknown se {weapon}", null),
  };

  /// <summary>
  /// Logs through Unity's Debug.LogError and returns the fallback, so an unexpected enum value
  /// never throws from these switches.
  /// </summary>
  private static T Unknown<T>(string message, T fallback) {
    Debug.LogError(message);
    return fallback;
  }
}
