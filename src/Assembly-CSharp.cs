/*
 * Declares the shared vocabulary of a Unity battle game. Enums name ids, states, poses, sounds and
 * settings. Serializable structs carry team and character definitions for Newtonsoft.Json, and
 * most of their enum fields are written as member names rather than numbers. The interfaces build
 * up in layers: IMovable is the base, IThinkable adds four update-phase methods, IMember joins
 * those with IDamageReceiver and battle data, and IEventChara adds scripted actions on top. The
 * code holds no state or logic of its own, so its rules lie in the declared values and in how the
 * types inherit from one another.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

#pragma warning disable IDE1006 // スタイル規則違反
#pragma warning disable 168 // 変数は宣言されていますが、使用されていません
#pragma warning disable 219 // 変数は割り当てられていますが、使用されていません
#pragma warning disable 414 // 変数は割り当てられていますが、使用されていません
#pragma warning disable 612, 618
#pragma warning disable 0109
#pragma warning disable 1591
#pragma warning disable 1998

/// <summary>
/// Every member has an explicit value, so adding a member between two others does not shift the
/// numbers already in use.
/// </summary>
public enum ActionSe
{
    broken = 0,
    attack = 1,
    magic = 2,
    thunder = 3
}
/// <summary>
/// Numbered 0 to 2. Casting any other int still compiles and gives a value with no name.
/// </summary>
public enum AttackAttribute
{
    phycis = 0,
    magic = 1,
    constant = 2
}
public enum BGM
{
    battle1 = 0,
    win_jingle = 1,
    lose = 2,
    title = 3,
    world = 4,
    festival = 5,
    ending = 6,
    altered = 7,
    battle2 = 8
}
/// <summary>
/// Several names also appear in CharaAction with different numbers, such as Attack 2 here against 3
/// there. Converting between the two enums by integer cast would not keep the names.
/// </summary>
public enum BattleCharaState
{
    Search = 0,
    Ready = 1,
    Attack = 2,
    Escape = 3,
    Bound = 4,
    Down = 5,
    Comeback = 6,
    Trigger = 7,
    Union = 8,
    Ordered = 9,
    Locked = 10,
    OutOfBattle = 11
}
public enum BattleCommand
{
    none = 0,
    formation = 1,
    escape = 2,
    charge = 3,
    target = 4,
    free = 5,
    fullCharge = 6,
    megahawk = 7,
    sleepPunch = 8,
    throwRock = 9,
    crackShot = 10,
    tornade = 11,
    meteoL = 12,
    heatNova = 13,
    antiBubble = 14,
    allRaise = 15,
    callRain = 16,
    bigger = 17,
    reinforce = 18,
    necroDrain = 19,
    tentacles = 20,
    pandemic = 21,
    dive = 22,
    lazerL = 23
}
/// <summary>
/// StringEnumConverter writes cmd as a name such as "megahawk" instead of 7. On read, a string that
/// names no BattleCommand member fails deserialization. Nothing here bounds percent.
/// </summary>
[Serializable]
public struct BattleCommandMeta
{
    [JsonConverter(typeof(StringEnumConverter))]
    public BattleCommand cmd;
    
    public int percent;
}
public enum BattleCommandType
{
    order = 0,
    attack = 1,
    cure = 2,
    buff = 3,
    debuff = 4
}
public enum BattleEnv
{
    normal = 0,
    sakura = 1,
    rain = 2,
    leaf = 3,
    snow = 4,
    gas = 5,
    dark = 6,
    soul = 7,
    soulL = 8
}
/// <summary>
/// placeId is stored by name, so renumbering PlaceID keeps existing JSON readable, but renaming a
/// member does not.
/// </summary>
[Serializable]
public struct BattlePath
{
    [JsonConverter(typeof(StringEnumConverter))]
    public PlaceID placeId;
    
    public string stateName;
}
public enum BuffKey
{
    atk = 0,
    def = 1,
    men = 2,
    motiv = 3
}
public enum CButton
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
    OK = 4,
    Cancel = 5,
    Menu = 6,
    Pause = 7,
    ShiftL = 8,
    ShiftR = 9,
    PageL = 10,
    PageR = 11
}
public enum CharaAction
{
    Stop = 0,
    Idling = 1,
    Walk = 2,
    Attack = 3,
    Bound = 4,
    Pinch = 5,
    Totter = 6,
    Down = 7,
    Happy = 8,
    Comeback = 9,
    Ordered = 10,
    Magic = 11,
    Thunder = 12,
    Stamp = 13,
    Summoning = 14,
    Summoned = 15,
    Freeze = 16,
    DiveIn = 17,
    DiveOut = 18,
    Angry = 19,
    Shout = 20
}
/// <summary>
/// All four enum fields are read and written by name. The nested offsetParam and randomSkill are
/// serialized through their own fields, and randomSkill.grade is also stored by name.
/// </summary>
[Serializable]
public struct CharaDataMeta
{
    public string name;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public CharaRace race;
    
    public CharaParameter offsetParam;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public SkillID skill;
    
    public SkillWeight randomSkill;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public ItemID item;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public UniqueID unique;
}
public enum CharaFamily
{
    beast = 0,
    aqua = 1,
    magic = 2,
    gear = 3,
    daemon = 4,
    necro = 5,
    regia = 6,
    plant = 7
}
/// <summary>
/// HistoryKey and ConditionTarget have members whose names echo these four counters, with damage
/// and maxDamage matching maxDamage here. As a struct, every counter starts at 0.
/// </summary>
[Serializable]
public struct CharaHistory
{
    public int battles;
    public int defeats;
    public int downs;
    public int maxDamage;
}
public enum CharaRace
{
    mouse = 0,
    fox = 1,
    rabbit = 2,
    rabbit2 = 3,
    sheep = 4,
    lizard = 5,
    kawauso = 6,
    kawauso2 = 7,
    slug = 8,
    shark = 9,
    duckS = 10,
    duck = 11,
    raccoon = 12,
    raccoon2 = 13,
    bearW = 14,
    owl = 15,
    rockgun = 16,
    drone = 17,
    bomber = 18,
    ghost = 19,
    zombie = 20,
    mantis = 21,
    dango = 22,
    beetle = 23,
    kigurumi = 24,
    basilisk = 25,
    pumpkin = 26,
    sunnies = 27,
    wall = 28,
    leaf = 29,
    slimeS = 30,
    deerL = 31,
    slimeL = 32,
    squid = 33,
    tentacle = 34,
    zombieL = 35,
    golem = 36,
    golemF = 37,
    dragonL = 38,
    alien = 39,
    alien2 = 40,
    branch = 41,
    pillar = 42,
    pillarmini = 43,
    totem = 44
}
/// <summary>
/// none is 0, so a default ConditionTarget is none.
/// </summary>
public enum ConditionTarget
{
    none = 0,
    systemLock = 1,
    battleCount = 2,
    defeatCount = 3,
    downCount = 4,
    maxDamage = 5
}
/// <summary>
/// Internal, so it cannot be seen outside this assembly, unlike the public enums around it.
/// </summary>
internal enum DebugFlag
{
    info = 0,
    input = 1,
    fps = 2,
    unlocks = 3,
    flash = 4
}
public enum DropItemPattern
{
    heal = 0,
    elixir = 1,
    bonus = 2,
    medicine = 3,
    poison = 4,
    fire = 5,
    item = 6,
    relic = 7
}
public enum DropTrigger
{
    impact = 0,
    down = 1,
    dead = 2
}
/// <summary>
/// No member is 0, so default(EventFlag) has no name. The values fall into bands: pillar0 to
/// pillar3 are 5 to 8, warp0 to warp3 are 50 to 53, and authBeast to authPlant are 200 to 207, in
/// the same order as CharaFamily 0 to 7. For example, 200 plus CharaFamily.magic (2) gives
/// authMagic (202). last is 255, the highest value.
/// </summary>
public enum EventFlag
{
    phase1 = 1,
    phase2 = 2,
    phase3 = 3,
    phase4 = 4,
    pillar0 = 5,
    pillar1 = 6,
    pillar2 = 7,
    pillar3 = 8,
    oldhero = 10,
    joinedHero = 11,
    soulMeter = 12,
    forged = 13,
    mineseed = 20,
    pickseed = 21,
    tryCapture = 22,
    lonelyParty = 23,
    meetParty = 24,
    desi2Lost = 25,
    zomber = 26,
    altered = 30,
    gateBreak = 40,
    gateOpen = 41,
    warp0 = 50,
    warp1 = 51,
    warp2 = 52,
    warp3 = 53,
    warped = 59,
    sysItems = 100,
    sysCommands = 101,
    sysFlash = 102,
    sysCommands2 = 103,
    authBeast = 200,
    authAqua = 201,
    authMagic = 202,
    authGear = 203,
    authDaemon = 204,
    authNecro = 205,
    authRegia = 206,
    authPlant = 207,
    descFlower = 210,
    descForge = 211,
    descAlter = 212,
    descWater = 214,
    last = 255
}
public enum FieldObject
{
    forge = 0,
    bow = 1,
    alterKey = 2,
    jelly = 3
}
public enum FlipState
{
    done = 0,
    fail = 1,
    back = 2
}
public enum FluffyMenu
{
    OptionMenu = 0,
    SaveLoadMenu = 1,
    BattleMenu = 2,
    BattlePauseMenu = 3,
    BattleOrderMenu = 4,
    PartyEditMenu = 5,
    LibraryMenu = 6,
    GameResultMenu = 7,
    ForgeMenu = 8,
    LayoffMenu = 9
}
public enum FluffyScene
{
    TitleScene = 0,
    WorldScene = 1,
    BattleScene = 2
}
/// <summary>
/// random is 0, so an uninitialized Formation field reads as random.
/// </summary>
public enum Formation
{
    random = 0,
    boardF = 1,
    boardB = 2,
    circle = 3,
    hoten = 4,
    muu = 5,
    sickleL = 6,
    rapid = 7,
    cross = 8,
    board3 = 9
}
/// <summary>
/// Unlike the structs around it, this one has no [Serializable]. As a struct, pos is null until a
/// list is assigned.
/// </summary>
public struct FormationData
{
    public List<FormationPos> pos;
}
/// <summary>
/// Being const, Limit is copied into each place that uses it at compile time.
/// </summary>
public static class FormationMeta
{
    public const int Limit = 150;
}
public enum GrowKey
{
    hp = 0,
    atk = 1,
    def = 2,
    men = 3
}
public enum GuardDirection
{
    top = 0,
    bottom = 1,
    left = 2,
    right = 3
}
/// <summary>
/// The values rise from fine 0 to dead 3, so numeric comparisons follow the declared order.
/// </summary>
public enum HealthLevel
{
    fine = 0,
    pinch = 1,
    down = 2,
    dead = 3
}
public enum Hint
{
    none = 0,
    rule = 1,
    team = 2,
    formation = 3,
    rest = 4,
    dead = 5,
    action = 6,
    command = 7,
    gauge = 8,
    auth = 9,
    parameter = 10,
    statusEffect = 11
}
public enum HistoryKey
{
    battles = 0,
    defeats = 1,
    downs = 2,
    damage = 3
}
/// <summary>
/// direction is optional and defaults to null. Callers that omit it pass no direction at all, not a
/// zero vector.
/// </summary>
public interface IDamageReceiver
{
    bool Receive(Damage damage, Vector2? direction = null);
}
/// <summary>
/// Read-only, so shield life can only be changed through the implementing class.
/// </summary>
public interface IDamageShield
{
    float ShieldLife
    {
        get;
    }
}
/// <summary>
/// IMember already inherits IThinkable, IMovable and IDamageReceiver, so naming them again here
/// adds no members. Balloon.IOwner is a nested interface of Balloon. The async action returns
/// IEnumerator, which suits use as a Unity coroutine, and an optional callback receives each Pose
/// change. NameMasked can be set but not read.
/// </summary>
public interface IEventChara : IMember, IThinkable, IMovable, IDamageReceiver, Balloon.IOwner
{
    void SetEventAction(CharaAction action, int step = 0);
    IEnumerator SetEventActionAsync(CharaAction action, int step = 0, Action<Pose> poseChangedAction = null);
    void SetEventLayer(string layerName);
    ItemID EquipItem(ItemID item);
    void RefreshShape();
    void SetDown(float rate);
    void SetNearDead(float rate, bool deadOnly = false);
    IEnumerator EventAttack(Vector2 target, bool skip);
    bool NameMasked
    {
        set;
    }
}
/// <summary>
/// Item and the result of Damage are both nullable, so an effect may carry no item and may produce
/// no damage for a given owner.
/// </summary>
public interface IItemEffect
{
    DropItemPattern Pattern
    {
        get;
    }
    bool IsThrowable
    {
        get;
    }
    ItemID? Item
    {
        get;
    }
    Damage? Damage(IMember owner);
}
/// <summary>
/// Only Team and Role are settable. The other data comes back as nested Parameter types of the node
/// interfaces. RecordHistory adds 1 when value is omitted, and PopFlip returns null when it has no
/// FlipState to give.
/// </summary>
public interface IMember : IThinkable, IMovable, IDamageReceiver
{
    TeamObject Team
    {
        get;
        set;
    }
    IHealthNode.Parameter Health
    {
        get;
    }
    IBattleNode.Parameter Battle
    {
        get;
    }
    IWeaponNode.Parameter Weapon
    {
        get;
    }
    IPhysicalNode.Parameter Physical
    {
        get;
    }
    CharaData OrgData
    {
        get;
    }
    MemberRole Role
    {
        get;
        set;
    }
    FormationPos FormPos
    {
        get;
    }
    float SqrStealth
    {
        get;
    }
    HealthBrain.Trigger HealthTrigger
    {
        get;
    }
    bool IsUndeadable
    {
        get;
    }
    void AddMasterRole();
    void AddCommanderRole();
    void PoseWin();
    void ResetHpRate(float rate);
    void UpdatePassiveSkill();
    bool HasSkill(SkillID skillId);
    bool HasStatusEffects(StatusEffects effect);
    void RecordHistory(HistoryKey key, int value = 1);
    void TryUnlockSkill();
    void DropItem(DropTrigger trigger, Vector2? direction = null);
    void OutOfBattle();
    FlipState? PopFlip();
    void UpdateFormPos(int index, FormationPos pos);
    void ResetHighlight();
}
/// <summary>
/// The lowercase gameObject property matches UnityEngine.Component.gameObject, so a MonoBehaviour
/// meets this member without writing it. Scale is an int here, the same type as the set-only Scale
/// in IScaleResponder, so one property can serve both interfaces.
/// </summary>
public interface IMovable
{
    GameObject gameObject
    {
        get;
    }
    Vector2 Position
    {
        get;
        set;
    }
    float Z
    {
        get;
    }
    Vector2 Dir2
    {
        get;
        set;
    }
    int BodySize
    {
        get;
    }
    int BodyHeight
    {
        get;
    }
    int Scale
    {
        get;
        set;
    }
    float Alpha
    {
        get;
        set;
    }
}
/// <summary>
/// Exposes a sequence of EventCmd, which lets a command hold other commands.
/// </summary>
public interface INestCmd
{
    IEnumerable<EventCmd> Cmds
    {
        get;
    }
}
public interface IPoolClearable
{
    void ClearAll();
}
public interface IScaleResponder
{
    int Scale
    {
        set;
    }
}
/// <summary>
/// OnChanged receives only a name string, so a listener must look up any new value itself.
/// </summary>
public interface ISystemSaveDataListener
{
    void OnChanged(string name);
}
/// <summary>
/// Adds four phase methods, UpdateBegin, Think, Action and UpdateEnd, plus StopThink. It also
/// exposes the current BattleCharaState and a WatchEye.
/// </summary>
public interface IThinkable : IMovable
{
    void UpdateBegin();
    void Think();
    void Action();
    void UpdateEnd();
    void StopThink();
    BattleCharaState State
    {
        get;
    }
    bool IsEffectiveDown
    {
        get;
    }
    WatchEye Eye
    {
        get;
    }
}
/// <summary>
/// A read-write flag on the implementer.
/// </summary>
public interface IUpdateSync
{
    bool UpdateEnabled
    {
        get;
        set;
    }
}
/// <summary>
/// none is 0, the default. Equipment uses 1 to 12, and a second band starts at 100, so the values
/// are not contiguous.
/// </summary>
public enum ItemID
{
    none = 0,
    bow = 1,
    woolHat = 2,
    waterFin = 3,
    poisonAmulet = 4,
    stoneAmulet = 5,
    confuseAmulet = 6,
    antler = 7,
    tentacle = 8,
    rags = 9,
    golemArmor = 10,
    bugJelly = 11,
    scout = 12,
    rescue = 100,
    speedBoots = 101,
    souling = 102,
    magazine = 103,
    phenix = 104,
    alterKey = 105
}
public enum Language
{
    ja = 0,
    en = 1
}
public enum MemberRole
{
    member = 0,
    master = 1,
    newer = 2,
    guest = 3,
    summon = 4
}
public enum MiniPose
{
    icon = 0,
    pinch = 1,
    mid = 2
}
public enum MoveType
{
    walk = 0,
    swim = 1,
    floating = 2,
    fix = 3
}
/// <summary>
/// Mini is 0 here and in Pose, but tmp3 is 11 here and 19 in Pose, so an integer cast between the
/// two enums does not keep the names.
/// </summary>
public enum ObjectPose
{
    Mini = 0,
    Fine = 1,
    FineDamage = 2,
    FineBreak = 3,
    Pinch = 4,
    PinchDamage = 5,
    PinchBreak = 6,
    Broken = 7,
    Attack = 8,
    tmp1 = 9,
    tmp2 = 10,
    tmp3 = 11
}
public enum ParamKey
{
    id = 0,
    power = 1,
    race = 2
}
public enum PartyColor
{
    player = 0,
    enemy = 1
}
/// <summary>
/// Holds four Vector3 values. R, G and B are separate fields, so each channel is set on its own.
/// </summary>
[Serializable]
public struct PartyColorParameter
{
    public Vector3 R;
    
    public Vector3 G;
    
    public Vector3 B;
    
    public Vector3 HSV;
}
/// <summary>
/// The values group by hundreds: pillar0 is 100, pillar1 200, pillar2 300 and pillar3 400, each
/// followed by nearby tree values. The member named last is 405, but other1 (500) and rogue (999)
/// are larger, so last is not the highest value.
/// </summary>
public enum PlaceID
{
    opening = 0,
    tree1 = 1,
    tree2 = 2,
    tree3 = 3,
    tree4 = 4,
    tree5 = 5,
    oldhero = 51,
    branch1 = 52,
    branch2 = 53,
    flower = 54,
    warp1 = 55,
    pillar0 = 100,
    tree11 = 101,
    tree12 = 102,
    tree13 = 103,
    tree14 = 104,
    tree15 = 105,
    tree16 = 106,
    popo = 151,
    flower1 = 152,
    branch12 = 153,
    branch13 = 154,
    branch14 = 155,
    pillar1 = 200,
    tree21 = 201,
    crater = 202,
    tree23 = 203,
    tree24 = 204,
    wall = 205,
    branch21 = 251,
    warp2 = 252,
    prison = 253,
    branch24 = 254,
    branch25 = 255,
    flower2 = 256,
    pillar2 = 300,
    tree31 = 301,
    tree32 = 302,
    tree33 = 303,
    branch31 = 351,
    branch32 = 352,
    warp3 = 353,
    branch34 = 354,
    flower3 = 355,
    library = 356,
    pillar3 = 400,
    alter = 401,
    tree41 = 402,
    tree42 = 403,
    tree43 = 404,
    last = 405,
    other1 = 500,
    rogue = 999
}
/// <summary>
/// Starts at 1 with no zero member. pillar0 to pillar3 (16 to 19) come after last (15).
/// </summary>
public enum PlaceType
{
    forest = 1,
    water = 2,
    autumn = 3,
    snow = 4,
    makai = 5,
    town = 6,
    ruins = 7,
    flower = 8,
    branch = 9,
    library = 10,
    crater = 11,
    alter = 12,
    prison = 13,
    wall = 14,
    last = 15,
    pillar0 = 16,
    pillar1 = 17,
    pillar2 = 18,
    pillar3 = 19
}
public enum Pose
{
    Mini = 0,
    Attack1 = 1,
    Attack2 = 2,
    Attack3 = 3,
    Idling1 = 4,
    Idling2 = 5,
    Walk1 = 6,
    Walk2 = 7,
    Damage = 8,
    Sit1 = 9,
    Sit2 = 10,
    Totter1 = 11,
    Down = 12,
    Happy1 = 13,
    Happy2 = 14,
    Blank = 15,
    Special1 = 16,
    Special2 = 17,
    Special3 = 18,
    tmp3 = 19
}
[Serializable]
public struct RaceWeight
{
    [JsonConverter(typeof(StringEnumConverter))]
    public CharaRace race;
    
    public int weight;
}
public enum RescueType
{
    rescue = 0,
    scout = 1,
    souling = 2
}
public enum ResultType
{
    grow = 0,
    skill = 1,
    dead = 2,
    newer = 3,
    join = 4,
    item = 5,
    command = 6,
    formation = 7
}
public enum SE
{
    ok = 0,
    cancel = 1,
    cursor = 2,
    pause = 3,
    empty = 4,
    hit = 5,
    landing = 6,
    comeback = 7,
    magic = 8,
    thunder = 9,
    voice = 10,
    cutin = 11,
    fight = 12,
    boo = 13,
    go = 14,
    leave = 15,
    puui = 16,
    mekimeki = 17,
    burst = 18,
    attack = 19,
    gas = 20,
    pikon = 21,
    down = 22,
    kirakira = 23,
    authed = 24,
    explosion = 25,
    summoned = 26,
    fire = 27,
    kass = 28,
    cure = 29,
    alert = 30,
    fail = 31,
    shout = 32,
    pick = 33,
    lazer = 34,
    habataki = 35
}
/// <summary>
/// No member has the value 5. Vibration is 6.
/// </summary>
public enum SettingsID
{
    BGM = 0,
    SE = 1,
    WindowRatio = 2,
    ShowPlayerDamage = 3,
    ShowEnemyDamage = 4,
    Vibration = 6
}
/// <summary>
/// Debuff is 1 and the letter grades are 100 to 500. SkillID groups its values in the same
/// hundreds, for example counter 301 falls in the 300 band that matches A.
/// </summary>
public enum SkillGrade
{
    C = 100,
    B = 200,
    A = 300,
    S = 400,
    X = 500,
    Debuff = 1
}
public enum SkillID
{
    none = 0,
    atkAllUp = 100,
    atkAllDown = 101,
    defAllUp = 102,
    defAllDown = 103,
    menAllUp = 104,
    menAllDown = 105,
    motivAllUp = 106,
    motivAllDown = 107,
    heavyWeight = 108,
    lightWeight = 109,
    longRange = 200,
    shortRange = 201,
    rapidFire = 202,
    slowFire = 203,
    fixWeight = 204,
    hardback = 205,
    strongBody = 206,
    highMotiv = 207,
    lowMotiv = 208,
    groupBuf = 209,
    nearBuf = 210,
    slowStarter = 211,
    fastStarter = 212,
    escaping = 213,
    poisonAtk = 214,
    poisonShield = 215,
    confuseAtk = 216,
    confuseShield = 217,
    stoneAtk = 218,
    stoneShield = 219,
    virusShield = 220,
    wildAtk = 300,
    counter = 301,
    immunity = 302,
    unimmunity = 303,
    threeWay = 304,
    penetrate = 305,
    healZone = 306,
    deadHeal = 307,
    downCurse = 308,
    damageBoost = 309,
    guard10 = 310,
    summonLeaf = 400,
    summonDrone = 401,
    summonBomber = 402,
    summonSlime = 403,
    undead = 404,
    throwChara = 405,
    throwFriend = 406,
    rescue = 407,
    scout = 408,
    souling = 409,
    totemBuilder = 410,
    explode = 411,
    friendPower = 500,
    cureMagic = 501,
    thunderMagic = 502,
    popClone = 503,
    stoneBreath = 504,
    eater = 505,
    virusBreath = 506,
    overheat = 507
}
/// <summary>
/// grade is stored by name, so JSON holds "A" rather than 300. percent has no range check here.
/// </summary>
[Serializable]
public struct SkillWeight
{
    [JsonConverter(typeof(StringEnumConverter))]
    public SkillGrade grade;
    
    public int percent;
}
/// <summary>
/// The underscores are there because C# identifiers cannot begin with a digit. auto is 0, the
/// default.
/// </summary>
public enum Slot
{
    auto = 0,
    _1 = 1,
    _2 = 2,
    _3 = 3
}
public enum SpecialAttack
{
    Thunder = 0,
    Cure = 1,
    Summon = 2,
    Dive = 3,
    Tentacles = 4,
    Throwing = 5,
    Eating = 6,
    Breath = 7,
    Totem = 8,
    LazerL = 9,
    Virus = 10,
    AreaFire = 11
}
public enum StatusEffects
{
    Invincible = 0,
    HyperArmor = 1,
    BackReaction = 2,
    motivUp = 3,
    motivDown = 4,
    atkUp = 5,
    atkDown = 6,
    defUp = 7,
    defDown = 8,
    menUp = 9,
    menDown = 10,
    death = 11,
    confuse = 12,
    poison = 13,
    stone = 14,
    sleep = 15,
    berserk = 16,
    captured = 17,
    upper = 18,
    defBreak = 19,
    curse = 20,
    bigger = 21,
    water = 22,
    rain = 23,
    snow = 24,
    gas = 25,
    virus = 26
}
public enum TalkType
{
    talk = 0,
    order = 1,
    down = 2,
    comeback = 3,
    flip = 4,
    scoutFailed = 5
}
/// <summary>
/// formation has no per-field converter, unlike TeamMeta.formation, so unless the serializer adds a
/// global StringEnumConverter it is written as its number. offcmds uses ItemConverterType, so each
/// list element is written by name. The lists stay null until assigned.
/// </summary>
[Serializable]
public struct TeamData
{
    public List<CharaData> members;
    
    public Formation formation;
    
    public List<PartyData.CommandData> commands;
    
    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    public List<BattleCommand> offcmds;
    
    public bool hasMaster;
}
/// <summary>
/// formation and each command's cmd are stored by name. formIdxs is a plain int list, and no check
/// here ties its length to members.
/// </summary>
[Serializable]
public struct TeamMeta
{
    public List<CharaDataMeta> members;
    
    [JsonConverter(typeof(StringEnumConverter))]
    public Formation formation;
    
    public List<int> formIdxs;
    
    public List<BattleCommandMeta> commands;
    
    public int rank;
    
    public bool hasMaster;
}
public enum TeamStatusNotice
{
    down = 0,
    comeback = 1,
    joinMember = 2,
    joinNewer = 3,
    joinGuest = 4,
    joinSummon = 5,
    removeOut = 6,
    removeLeave = 7,
    removeDead = 8
}
public enum TotemID
{
    palette = 0,
    pole = 1,
    storm = 2,
    cure = 3,
    buf = 4,
    debuff = 5
}
public enum Transition
{
    Default = 0,
    Black = 1,
    Warp = 2
}
/// <summary>
/// none is 0, so a default UniqueID means no unique character.
/// </summary>
public enum UniqueID
{
    none = 0,
    fluffy = 1,
    kawasso = 2,
    hero = 3,
    luna = 4,
    sol = 5,
    white = 6,
    popo = 7,
    carver = 8,
    kurumi = 9,
    desi1 = 10,
    desi2 = 11,
    desi3 = 12,
    master = 13,
    deerd = 14,
    kraken = 15,
    jelly = 16,
    zomber = 17,
    golemn = 18,
    mainte = 19,
    capturer = 20,
    lastboss = 21,
    lastboss2 = 22
}
/// <summary>
/// unknown is 0, so a default UniqueState reads as unknown.
/// </summary>
public enum UniqueState
{
    unknown = 0,
    met = 1,
    joined = 2,
    missing = 3,
    left = 4,
    dead = 5
}
public enum WeaponType
{
    none = 0,
    spear = 1,
    sword = 2,
    axe = 3,
    katana = 4,
    rod = 5,
    punch = 6,
    rodC = 7,
    spearL = 8,
    sword3 = 9,
    stone = 10,
    bow = 11,
    bomb = 12,
    seed = 13,
    gas = 14,
    bubble = 15,
    fire = 16,
    meteo = 17,
    wind = 18,
    explode = 19
}
/// <summary>
/// GuardDirection uses the order top, bottom, left, right for 0 to 3, while this enum puts left and
/// right first. An integer cast between the two changes the direction.
/// </summary>
public enum WorldDirection
{
    left = 0,
    right = 1,
    up = 2,
    down = 3
}
