/*
 * Central spawner for attack and ambient effects. Each effect type has a SubFactory, a component
 * pool that loads its prefab through AddressablePrefabLoader on first use and takes instances
 * parented under this object. SubFactories built without the env flag add themselves to a static
 * list during construction; Start adopts that list as this instance's factories, so ClearAll can
 * empty those pools together with any child IPoolClearable. Fire methods pass owner, target and
 * range to the effect's Setup, while Make methods build emotes, souls, landings and other visuals.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エフェクトを生産するための制御クラス
/// </summary>
public class EffectFactory : SingletonMonoBehaviour<EffectFactory>
{
  // 攻撃系エフェクト
  private readonly SubFactory<AttackSpear> spearFactory = new SubFactory<AttackSpear>();
  private readonly SubFactory<AttackSword> swordFactory = new SubFactory<AttackSword>();
  private readonly SubFactory<AttackStone> stoneFactory = new SubFactory<AttackStone>();
  private readonly SubFactory<AttackArrow> arrowFactory = new SubFactory<AttackArrow>();
  private readonly SubFactory<AttackSeed> seedFactory = new SubFactory<AttackSeed>();
  private readonly SubFactory<AttackThunder> thunderFactory = new SubFactory<AttackThunder>();
  private readonly SubFactory<AttackCure> cureFactory = new SubFactory<AttackCure>();
  private readonly SubFactory<AttackPray> prayFactory = new SubFactory<AttackPray>();
  private readonly SubFactory<AttackGas> gasFactory = new SubFactory<AttackGas>();
  private readonly SubFactory<AttackBubble> bubbleFactory = new SubFactory<AttackBubble>();
  private readonly SubFactory<AttackFire> fireFactory = new SubFactory<AttackFire>();
  private readonly SubFactory<AttackMeteo> meteoFactory = new SubFactory<AttackMeteo>();
  private readonly SubFactory<AttackWind> windFactory = new SubFactory<AttackWind>();
  private readonly SubFactory<AttackBomb> bombFactory = new SubFactory<AttackBomb>();
  private readonly SubFactory<AttackExplode> explodeFactory = new SubFactory<AttackExplode>();
  private readonly SubFactory<AttackDive> diveFactory = new SubFactory<AttackDive>();
  private readonly SubFactory<AttackZone> zoneFactory = new SubFactory<AttackZone>();
  private readonly SubFactory<AttackVirusBall> virusBallFactory = new SubFactory<AttackVirusBall>();
  private readonly SubFactory<AttackSuperSpear> superSpearFactory = new SubFactory<AttackSuperSpear>();
  private readonly SubFactory<AttackMegahawk> megahawkFactory = new SubFactory<AttackMegahawk>();
  private readonly SubFactory<AttackSleepPunch> sleepPunchFactory = new SubFactory<AttackSleepPunch>();
  private readonly SubFactory<AttackAntiBubble> antiBubbleFactory = new SubFactory<AttackAntiBubble>() ;
  private readonly SubFactory<AttackCrackShot> crackShotFactory = new SubFactory<AttackCrackShot>() ;
  private readonly SubFactory<AttackLazer> lazerLFactory = new SubFactory<AttackLazer>() ;
  private readonly SubFactory<AttackMeteoL> meteoLFactory = new SubFactory<AttackMeteoL>() ;
  private readonly SubFactory<AttackAreaFire> areaFireFactory = new SubFactory<AttackAreaFire>() ;
  private readonly SubFactory<AttackNova> novaFactory = new SubFactory<AttackNova>() ;

  // 雰囲気演出系エフェクト
  private readonly SubFactory<EffectSoul> soulsFactory = new SubFactory<EffectSoul>(env: true);
  /// <summary>
  /// EffectLanding and EffectShadow pass no env flag, so unlike the others in this group they are
  /// registered for ClearAll.
  /// </summary>
  private readonly SubFactory<EffectLanding> landingsFactory = new SubFactory<EffectLanding>();
  private readonly SubFactory<EffectLandingWater> landingWatersFactory = new SubFactory<EffectLandingWater>(env: true);
  /// <summary>
  /// An explicit prefab name is given because the component type alone, AnimationSprite, does not
  /// identify this effect.
  /// </summary>
  private readonly SubFactory<AnimationSprite> splashFactory = new SubFactory<AnimationSprite>("EffectSplash");
  private readonly SubFactory<EffectShadow> shadowFactory = new SubFactory<EffectShadow>();
  private readonly SubFactory<EffectWarp> warpFactory = new SubFactory<EffectWarp>(env: true);
  private readonly SubFactory<EffectVirus> virusFactory = new SubFactory<EffectVirus>(env: true);
  private readonly SubFactory<EffectRaise> raiseFactory = new SubFactory<EffectRaise>(env: true);
  [Header("Emote")]
  [SerializeField] Sprite flashSprite;

  [Header("Others")]
  [SerializeField] ActionCircle circle;

  /// <summary>
  /// Stays null until Start runs, so ClearAll called before Start would throw.
  /// </summary>
  List<IPoolClearable> factories;


  public EnvSakura EnvSakura;
  public EnvRain EnvRain;
  public EnvLeaf EnvLeaf;
  public EnvSnow EnvSnow;
  public EnvSoul EnvSoul;
  public EnvFog EnvFog;
  public WaterWaves Waves;
  /// <summary>
  /// Static because the SubFactory field initializers run while this object is being constructed,
  /// before Start exists to receive them. The SubFactory constructor adds to this list.
  /// </summary>
  private static List<IPoolClearable> s_reserves = new List<IPoolClearable>();

  private void Start()
  {
    // Takes over the registered pools and starts a fresh list for the next instance, so that
    // instance's pools are not mixed in with these.
    factories = s_reserves;
    s_reserves = new List<IPoolClearable>();
  }

  public void ClearAll()
  {
    foreach (var f in factories) { f.ClearAll(); }
    // Besides the registered pools, clears every IPoolClearable component under this object.
    foreach (var f in GetComponentsInChildren<IPoolClearable>()) { f.ClearAll(); }
  }

  // 攻撃系関数
  public void FireSpear(IMember owner, Vector2 target, TileRange range)
  {
    AttackSpear eff = spearFactory.Make(transform, owner);
    // target is used only as a direction. After normalising, range.S and range.E give the start
    // and end offsets; for target (3, 4), S 1 and E 3 these are (0.6, 0.8) and (1.8, 2.4).
    target.Normalize();
    eff.Setup(owner, range.S * target, range.E * target);
  }

  public void FireSword(IMember owner, Vector2 target, TileRange range)
  {
    AttackSword eff = swordFactory.Make(transform, owner);
    target.Normalize();
    eff.Setup(owner, range.S * target, range.E * target);
  }

  public void FireStone(IMember owner, Vector2 target, TileRange range)
  {
    AttackStone eff = stoneFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireRock(IMember owner, Vector2 target, TileRange range)
  {
    // Rocks share the stone pool and differ only by isBig.
    AttackStone eff = stoneFactory.Make(transform, owner);
    eff.Setup(owner, target, range, isBig: true);
  }

  public void FireArrow(IMember owner, Vector2 target, TileRange range)
  {
    AttackArrow eff = arrowFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireSeed(IMember owner, Vector2 target, TileRange range)
  {
    AttackSeed eff = seedFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireThunder(IMember owner, Vector2 target)
  {
    AttackThunder eff = thunderFactory.Make(transform, owner);
    eff.Setup(owner, target);
  }

  public void FireCure(IMember owner, Vector2 target, TileRange range)
  {
    AttackCure eff = cureFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FirePrayZone(IMember owner, Damage damage, float radius)
  {
    AttackPray zone = prayFactory.Make(transform, owner);
    zone.Setup(owner, damage, radius);
  }

  public void FireGas(IMember owner, Vector2 target, TileRange range, int num = 1, StatusEffects? effect = null)
  {
    // A count of zero or less spawns nothing.
    if ( num <= 0 )
      return ;

    float dc = 1 ;
    float ds = 0 ;
    if ( num > 1 )
    {
      // For num > 1, dc and ds form a rotation by 2π / num. This spreads the clouds evenly around
      // the origin; for num 4, (1, 0) becomes (0, 1), then (-1, 0), then (0, -1).
      float th = Mathf.PI * 2 / num ;
      dc = Mathf.Cos(th) ;
      ds = Mathf.Sin(th);
    }

    for ( int i = 0 ; i < num ; i++ )
    {
      AttackGas eff = gasFactory.Make(transform, owner);
      // The status effect is assigned before Setup, so Setup can already see it.
      eff.Effect = effect;
      eff.Setup(owner, target, range);

      // Skips the rotation after the last cloud, since that target would be unused.
      if ( num > 1 && i < num - 1 )
      {
        target = new Vector2(target.x*dc - target.y*ds, target.x*ds + target.y*dc) ;
      }
    }
  }

  public void FireBubble(IMember owner, Vector2 target, TileRange range)
  {
    AttackBubble eff = bubbleFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireFire(IMember owner, Vector2 target, TileRange range)
  {
    AttackFire eff = fireFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireMeteo(IMember owner, Vector2 target, TileRange range)
  {
    AttackMeteo eff = meteoFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireWind(IMember owner, Vector2 target, TileRange range)
  {
    AttackWind eff = windFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireBomb(IMember owner, Vector2 target, TileRange range)
  {
    AttackBomb eff = bombFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireExplode(IMember owner, Vector2 target)
  {
    AttackExplode eff = explodeFactory.Make(transform, owner);
    eff.Setup(owner, target);
  }

  public void FireDive(IMember owner)
  {
    AttackDive eff = diveFactory.Make(transform, owner);
    eff.Setup(owner);
  }

  public void FireDamageZone(IMember owner, Damage damage, Vector2 position, float radius)
  {
    // A null owner skips the scale copy in Make, so the zone keeps the prefab's scale;
    // FireAreaFire and FireNova do the same.
    AttackZone zone = zoneFactory.Make(transform, null);
    zone.Setup(owner, damage, position, radius);
  }

  public void FireVirusBall(IMember owner, Vector2 target, TileRange range)
  {
    AttackVirusBall eff = virusBallFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireSuperSpear(IMember owner, Vector2 target, TileRange range)
  {
    AttackSuperSpear eff = superSpearFactory.Make(transform, owner);
    target.Normalize() ;
    eff.Setup(owner, range.S * target, range.E* target);
  }

  public void FireMegahawk(IMember owner, Vector2 target, TileRange range)
  {
    AttackMegahawk eff = megahawkFactory.Make(transform, owner);
    eff.Setup(owner, target, range);
  }

  public void FireSleepPunch(IMember owner, Vector2 target, TileRange range)
  {
    AttackSleepPunch eff = sleepPunchFactory.Make(transform, owner);
    target.Normalize();
    eff.Setup(owner, range.S * target, range.E * target);
  }

  public void FireAntiBubble(IMember owner, Vector2 target)
  {
    AttackAntiBubble eff = antiBubbleFactory.Make(transform, owner);
    eff.Setup(owner, target);
  }

  public void FireCrackShot(IMember owner, Vector2 target)
  {
    AttackCrackShot eff = crackShotFactory.Make(transform, owner);
    eff.Setup(owner, target);
  }

  public AttackLazer FireLazerL(IMember owner, Vector2 direction)
  {
    AttackLazer eff = lazerLFactory.Make(transform, owner);
    eff.Setup(owner, direction);

    // Returned so the caller keeps a handle on the running laser.
    return eff;
  }

  public void FireMeteoL(IMember owner)
  {
    AttackMeteoL eff = meteoLFactory.Make(transform, owner);
    eff.Setup(owner);
  }

  public void FireAreaFire(IMember owner, Rect area)
  {
    AttackAreaFire eff = areaFireFactory.Make(transform, null);
    eff.Setup(owner, area);
  }

  public void FireNova(IMember owner)
  {
    AttackNova eff = novaFactory.Make(transform, null);
    eff.Setup(owner);
  }

  /// <summary>
  /// Places the flash sprite BodySize + 8 units above the target. The rise coroutine runs on the
  /// target's first MonoBehaviour, so Unity stops it if that object is deactivated or destroyed.
  /// The sprite object is newly created and not pooled.
  /// </summary>
  public SpriteRenderer MakeFlashEmote(IMember target)
  {
    // 出したいモノを指定位置で出して
    SpriteRenderer ret = MakeSpriteObject(target.Position + new Vector2(0, target.BodySize + 8), flashSprite);
    // 指定モーションをかける
    target.gameObject.GetComponent<MonoBehaviour>().StartCoroutine(PopEmote(ret.transform));
    // 戻り値はフェードアウトに使う用
    return ret;
  }

  private IEnumerator PopEmote(Transform emote)
  {
    Vector3 pos0 = emote.localPosition;

    float t = 0;
    while (t < 1)
    {
      // t rises by 8 per second, so the emote climbs 4 units over 1/8 second and then stays there.
      t = Mathf.MoveTowards(t, 1, Time.deltaTime * 8f);
      emote.localPosition = pos0 + new Vector3(0,t*4, 0);

      yield return null;
    }
  }

  public StatusEffectSprite MakeStatusEffect(IMember target, StatusEffects status)
  {
    string name = "StatusEffect";
    // Capitalises the first letter of the enum name and lowercases the rest, so a value spelled
    // FOO or foo both give StatusEffectFoo.
    name += status.ToString()[0].ToString().ToUpperInvariant() + status.ToString().Substring(1, status.ToString().Length - 1).ToLowerInvariant();
    StatusEffectSprite ret = AddressablePrefabLoader.Load<StatusEffectSprite>(name, target.gameObject.transform);
    ret.Setup();
    ret.SetBodyHeight(target.BodyHeight);
    return ret;
  }

  public ActionCircle MakeCircle(IMember owner)
  {
    // Instantiated fresh as a child of the owner rather than taken from a pool.
    ActionCircle ac = Instantiate(circle, owner.gameObject.transform);
    ac.Setup(owner);

    return ac;
  }

  // chara:出発点キャラ scaleRate:スケール step:上昇値 color:オーラの色
  public EffectSoul MakeFluffSoul(IMember chara, float scaleRate = 1.0f, Color? color = null, float step = 0f)
  {
    float scale = chara.Scale * scaleRate;
    // Without a colour, a random pale colour is used. Alpha is forced to 0.9 either way before
    // CharaLoader adjusts the colour for the character's party.
    Color c = color ?? Color.HSVToRGB(Util.RandRatio(), 0.2f, 0.9f);
    c.a = 0.9f;
    Color myParty = SingletonMonoBehaviour<CharaLoader>.Instance.GetPartyColor(chara.Team.PartyColor, c);
    // The spawn circle's radius is half the body size, scaled by chara.Scale times scaleRate.
    return MakeFluffSoul(chara.Position, chara.BodySize / 2, scale, myParty, step);
  }

  // center:出発点 radius:半径 scale:オーラの大きさ color:オーラの色 step:上昇値 sec:消えるまで
  public EffectSoul MakeFluffSoul(Vector2 center, float radius, float scale, Color color, float step = 0)
  {
    // Picks a random point on an ellipse half as tall as it is wide; with radius 8 at 90°, the
    // point is 4 units up.
    float rad = Util.RandRatio() * 2 * Mathf.PI;
    center.x += radius * Mathf.Cos(rad);
    center.y += radius * Mathf.Sin(rad) / 2;
    EffectSoul ret = soulsFactory.Make(transform, null);
    ret.Setup(center, scale, 8.0f, 0, color, step);
    return ret;
  }

  public EffectVirus MakeVirus(IMember chara)
  {
    EffectVirus ret = virusFactory.Make(transform, null);
    ret.Setup(chara.Position, chara.BodySize, chara.Scale);
    return ret;
  }

  public EffectLanding[] MakeLandingFog(PlaceType? placeType, Vector2 start, int bodySize, int scale)
  {
    EffectLanding[] ret = new EffectLanding[2];
    for (int i = 0; i < 2; i++)
    {
      // muki is -1 on the first pass and +1 on the second, giving one puff on each side.
      int muki = 2 * i - 1;
      EffectLanding a;
      // A null placeType uses the normal landing pool; water uses its own pool of
      // EffectLandingWater, which is stored as an EffectLanding.
      if (placeType == PlaceType.water)
      {
        a = landingWatersFactory.Make(transform, null);
      }
      else
      {
        a = landingsFactory.Make(transform, null);
      }
      // The offset uses integer division; bodySize 32 gives -5 and +5.
      a.Setup(start + new Vector2(muki * bodySize / 6, 0), scale, muki);
      a.gameObject.SetActive(true);
      ret[i] = a;
    }

    return ret;
  }

  public void MakeWave(Vector2 pos, int bodySize)
  {
    // Waves is activated before Spawn so that the spawn lands on an active object.
    Waves.gameObject.SetActive(true);
    Waves.Spawn(pos, bodySize);
  }

  public AnimationSprite MakeSplash(Vector2 pos, int scale)
  {
    var ret = splashFactory.Make(transform, null);
    ret.Setup();
    ret.Scale = scale;
    ret.transform.localPosition = pos;

    return ret;
  }

  public SpriteRenderer MakeSpriteObject(Vector2 pos, Sprite sprite)
  {
    // A new, unpooled object on the Effect sorting layer, which the caller owns.
    GameObject go = new GameObject();
    go.transform.parent = this.transform;
    go.transform.localPosition = pos;
    SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
    sr.sortingLayerName = "Effect";
    sr.sprite = sprite;
    return sr;
  }

  public EffectShadow MakeShadow(Vector2 pos, int frame)
  {
    var ret = shadowFactory.Make(transform, null);
    ret.Setup(pos, frame);
    ret.gameObject.SetActive(true);

    return ret;
  }

  public EffectShine MakeShine(Transform parent)
  {
    // Loads with no name and no parent, then instantiates the result under the given parent.
    var shine = AddressablePrefabLoader.Load<EffectShine>(null, null);
    var ret = Instantiate(shine, parent);
    ret.Setup();

    return ret;
  }

  public EffectRaise MakeRaise(Vector2 pos, PartyColor partyColor, float sec)
  {
    var ret = raiseFactory.Make(transform, null);
    ret.Setup(pos, partyColor, sec);

    return ret;
  }

  public EffectWarp MakeWarp(Vector2 pos, WarpInfo info)
  {
    var ret = warpFactory.Make(transform, null);
    ret.Setup(pos, info);

    return ret;
  }

  public EffectCocoon MakeCocoon( Vector2 pos )
  {
    EffectCocoon ret = AddressablePrefabLoader.Load<EffectCocoon>(null, transform);
    ret.Setup(pos);
    return ret ;
  }


  /// <summary>
  /// A pool for one effect type. Its constructor registers it for ClearAll unless env is true, and
  /// its prefab is loaded on first Make.
  /// </summary>
  class SubFactory<T> : ComponentPool<T> where T : Component
  {
    T prefab;
    public string name;
    /// <summary>
    ///  envだったらtrue
    /// </summary>
    /// <param name="name"></param>
    /// <param name="env"></param>
    public SubFactory(string name = null, bool env = false)
    {
      this.name = name;
      if (!env)
        s_reserves.Add(this);
    }

    public void LoadPrefab()
    {
      // Without a name, the prefab key is the type's full name from ToString, which includes any
      // namespace.
      prefab = AddressablePrefabLoader.Load<T>(name ?? typeof(T).ToString());
    }

    public T Make(Transform parent, IMember owner)
    {
      // The load is retried on every Make for as long as it keeps returning null.
      if (prefab == null)
        LoadPrefab();

      T ret = Get(prefab, parent);
      // Copies the owner's local scale onto the instance; with a null owner, the instance keeps
      // whatever scale it already has.
      if (owner != null)
        ret.transform.localScale = owner.gameObject.transform.localScale;

      return ret;
    }
  }
}
