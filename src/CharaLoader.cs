/*
 * Builds character data and bodies, and serves per-party materials and colors. DataFactory (static
 * D) makes CharaData from a unique ID, a build meta or a race, drawing names from a text list,
 * random stat factors, random skills and lock conditions. SpriteBundle (static Sp) loads each
 * race's sheet once through Addressables, cuts it into pose sprites and caches them. Create turns
 * CharaData into a BattleChara instance, and the material getters build all per-PartyColor
 * materials on first use and hand out copies.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class CharaLoader : SingletonMonoBehaviour<CharaLoader>
{
    [SerializeField] private BattleChara charaPrefab = default;

    [Header("Color")]
    [SerializeField] private Material paletteMaterial = default;
    [SerializeField] private Material colorMaterial = default;
    [SerializeField] private Material areaMaterial = default;
    /// <summary>
    /// Read both by (int)party and by position in PartyColor enum order, so it needs one entry per
    /// PartyColor in that order.
    /// </summary>
    [SerializeField] private List<PartyColorParameter> partyColors = default;

    private Dictionary<PartyColor, Material> cachePaletteMaterial = null;
    private Dictionary<PartyColor, Material> cacheColorMaterial = null;
    private Dictionary<PartyColor, Material> cacheAreaMaterial = null;

    /// <summary>
    /// Shared static instances, so the name pools, skill table and sprite caches live for the whole
    /// program, not per CharaLoader.
    /// </summary>
    public static DataFactory D = new DataFactory();
    public static SpriteBundle Sp = new SpriteBundle();

    public class DataFactory
    {
        private HashSet<string> usedNames = default;
        private List<string> freeNames = default;
        /// <summary>
        /// Built on the first ResolveRandomSkill call; maps each grade to its skills, and the
        /// Debuff list also holds weakening skills of any grade.
        /// </summary>
        private Dictionary<SkillGrade, List<SkillID>> skillTable = default;

        /// <summary>ユニークIDから動的データを生成。</summary>
        public CharaData MakeUniqueData(UniqueID unique, int level, CharaSkill? skill = null, ItemID item = ItemID.none)
        {
            // A caller-given skill overrides the unique's own; the unique's race, info-table name
            // and gene bonus replace random choices, so no name is popped from the pool.
            var data = MakeCharaData(unique.Race(), level, skill ?? unique.Skill(),
                null, item, InfoTable<UniqueID>.Instance.GetInfo(unique).name, unique.GeneBonus());
            data.unique = unique;
            return data;
        }

        /// <summary>キャラ構築情報からキャラデータを生成。</summary>
        public CharaData MakeCharaData(CharaDataMeta meta, int level)
        {
            CharaSkill? skill = null;
            // Only a set meta.skill becomes a fixed skill; otherwise skill stays null and the
            // random skill or the race's skill decides later.
            if (meta.skill != SkillID.none) skill = new CharaSkill { id = meta.skill };

            CharaData data;
            if (meta.unique != UniqueID.none)
            {
                data = MakeUniqueData(meta.unique, level, skill, meta.item);
            }
            else
            {
                data = MakeCharaData(meta.race, level, skill, meta.randomSkill, meta.item, meta.name);
            }

            data.param += meta.offsetParam;
            return data;
        }

        /// <summary>パラメータやスキルをランダムに決定して動的データを生成。</summary>
        public CharaData MakeCharaData(CharaRace race, int level, CharaSkill? skill = null, 
            SkillWeight? randomSkill = null, ItemID item = ItemID.none, string charaName = null, CharaParameterC? bonus = null)
        {
            level = Mathf.Max(1, level);
            var name = charaName ?? PopCharaName(race);
            var paramC = race.BaseParam().ToCenti();
            // Without a bonus, paramC is replaced by its product with a random factor from
            // Util.RandNormal, so charas of one race vary.
            if (bonus != null)
                paramC.Multiply((CharaParameterC)bonus);
            else
                paramC = paramC.Multiply(() => Util.RandNormal(1f, 0.15f, 0.5f, 1.5f));
            var param = paramC.ToParameter();
            param.hp += 10; // HPだけオフセット加算（中堅がソコソコ助かる）
            // Skill priority: the given skill, then a rolled random skill, then race.FixSkill()
            // when both are null, which includes a roll that returns null.
            if (skill == null && randomSkill != null)
                skill = ResolveRandomSkill((SkillWeight)randomSkill, level);
            // Built at level 1 with id and formIdx -1, then grown to the requested level; for
            // example, level 5 runs Grow four times.
            var data = new CharaData
            {
                id = -1,
                formIdx = -1,
                name = name,
                _race = race,
                level = 1,
                param = param,
                gene = paramC,
                _skill = skill ?? new CharaSkill { id = race.FixSkill() },
                item = item,
            };

            // レベルの成長を反映する。キャラ個々の成長率を0.1固定で計算してしまう。
            // ※ここだけ面倒だからやってるだけで、本来は上げる時に計算すればいいはずのもの
            for (int i = data.level; i < level; i++) data.Grow(0.1f);
            
            return data;
        }

        private string PopCharaName(CharaRace race)
        {
            if (!race.IsChara()) return SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(race).name;

            // The first call loads the pool; once every name has been used, all used names go back
            // to the free list, so duplicates begin.
            if (freeNames == null)
            {
                SetupNames();
            }
            else if (freeNames.Count == 0)
            {
                // 全員使い切ったら仕方なく被名OK
                Debug.Log("名前完売！");
                freeNames = new List<string>(usedNames);
                usedNames.Clear();
            }
            var index = Util.Rand(0, freeNames.Count);
            // Returns "???" whenever the index falls outside the list, as it always does with an
            // empty pool.
            if (index < 0 || freeNames.Count <= index) return "???";
            var name = freeNames[index];
            freeNames.RemoveAt(index);
            usedNames.Add(name);
            return name;
        }

        private void SetupNames()
        {
            usedNames = new HashSet<string>();
            // Splits on \n and strips \r, so files with either line ending give the same names;
            // blank lines are dropped.
            var nameList = new List<string>(Util.LoadText("texts/names").Split("\n"));
            freeNames = nameList.ConvertAll(name => name.Replace("\r", ""));
            freeNames.RemoveAll(name => name.Length == 0);
        }

        public CharaSkill? ResolveRandomSkill(SkillWeight randomSkill, int level)
        {
            if (skillTable == null) SetupSkillTable();
            // percent is out of 100; zero or negative never rolls, and a failed roll means no
            // random skill.
            if (randomSkill.percent <= 0 || Util.RandBool(randomSkill.percent, 100) == false)
                return null;

            var grade = randomSkill.grade;
            // A RandBool(1, 64) roll moves the grade up one step before picking.
            if (Util.RandBool(1, 64)) grade = grade.Up();
            var pool = skillTable[grade];
            var count = pool.Count;
            if (count == 0) return null;

            SkillID? skill = pool[Util.Rand(0, count)];
            if (skill == null) return null;
            return new CharaSkill
            {
                id = skill.Value,
                locks = MakeLocks(skill.Value, level),
            };
        }

        private void SetupSkillTable()
        {
            skillTable = new Dictionary<SkillGrade, List<SkillID>>();
            foreach (SkillGrade g in System.Enum.GetValues(typeof(SkillGrade)))
            {
                skillTable[g] = new List<SkillID>();
            }
            foreach (SkillID s in System.Enum.GetValues(typeof(SkillID)))
            {
                skillTable[s.Grade()].Add(s);
                var mod = s.GetPassiveTeamEffect();
                // Skills whose passive team effect has Item2 false and whose stackable buff has a
                // negative point also go into Debuff, so they sit in two lists.
                if (mod != null && !mod.Value.Item2)
                {
                    var buff = mod.Value.Item1.StackableBuff();
                    if (buff != null && buff.Value.point < 0) // 弱体
                        skillTable[SkillGrade.Debuff].Add(s);
                }
            }
        }

        // 付随ロック条件を生成（獲得難易度の補正）
        private SkillLock MakeLocks(SkillID skillId, int level)
        {
            // Grades other than C, B, A, S and X keep threshold 0, so diff is below 1 for any
            // level of 0 or more and no lock is made.
            int threshold = 0;
            switch (skillId.Grade())
            {
                case SkillGrade.C: threshold = 2; break;
                case SkillGrade.B: threshold = 10; break;
                case SkillGrade.A: threshold = 20; break;
                case SkillGrade.S: case SkillGrade.X: // 最初からロック付きなので追加ロックは必要なし
                    return new SkillLock { target = ConditionTarget.systemLock };
            }

            // The further the level lies below the threshold, the likelier a lock: at grade B and
            // level 4, diff is 6 and only a RandBool(1, 7) roll skips it; at level 10 or above,
            // grade B never gets a lock.
            var diff = threshold - level;
            if (diff < 1 || Util.RandBool(1, diff + 1))
                return new SkillLock { target = ConditionTarget.none };
            
            // 戦闘回数, 被撃破回数, ダウン数, 最大ダメージ
            ConditionTarget t;
            // The chosen target multiplies the grade threshold, not diff: grade B gives 40
            // battles, 20 defeats, 10 downs or 30 max damage.
            switch (Util.Rand(0, 4))
            {
                case 0:
                    t = ConditionTarget.battleCount;
                    threshold = Mathf.RoundToInt(4 * threshold);
                    break;
                case 1:
                    t = ConditionTarget.defeatCount;
                    threshold = Mathf.RoundToInt(2 * threshold);
                    break;
                case 2:
                    t = ConditionTarget.downCount;
                    threshold = Mathf.RoundToInt(1 * threshold);
                    break;
                default:
                    t = ConditionTarget.maxDamage;
                    threshold = Mathf.RoundToInt(3 * threshold);
                    break;
            }

            // thresholds = ceil(threshold × (0.8 + 0.4r)) with r from RandRatio; for 40 and r =
            // 0.5 that is exactly 40.
            float swingRatio = 0.2f; // 目安から+-20%に設定
            return new SkillLock
            {
                target = t,
                thresholds = Mathf.CeilToInt(threshold * (1 - swingRatio + Util.RandRatio() * 2 * swingRatio)),
            };
        }
    }

    /// <summary>
    /// Loads one sprite table per race on demand and keeps the Addressables handles so they can be
    /// released later.
    /// </summary>
    public class SpriteBundle
    {
        [SerializeField] private int miniSpriteSize = 8;
        public readonly float pivotY = 6f / 96f; // 上が左下

        private readonly Dictionary<CharaRace, CharaSprites> cacheDict = new Dictionary<CharaRace, CharaSprites>();
        private readonly List<AsyncOperationHandle<Texture2D>> handles = new List<AsyncOperationHandle<Texture2D>>();

        /// <summary>
        /// Captured by the last MakeSpriteTable call; the finalizer, which runs on the runtime's
        /// finalizer thread, posts the handle releases there, and if nothing was captured nothing
        /// is released.
        /// </summary>
        private SynchronizationContext context;
        ~SpriteBundle()
        {
            context?.Post(_ =>
            {
                handles.ForEach(h => Addressables.Release(h));
            }, null);
        }

        /// <summary>指定の種族のスプライト辞書を読み込み、返す。</summary>
        public CharaSprites GetSprites(CharaRace race)
        {
            if (cacheDict.TryGetValue(race, out var sprites)) return sprites;
            return Load(race);
        }

        /// <summary>指定の種族のメイン画像を返す。</summary>
        public Sprite MainSprite(CharaRace race)
        {
            return GetSprites(race).poses[race.IsChara() ? Pose.Idling1 : Pose.Attack1];
        }

        // スプライトシートを読み込み、キャラスプライト辞書を返す。※どうしても若干のメモリリークが発生する
        private CharaSprites Load(CharaRace race)
        {
            // The Addressables key is "chara_" plus the race's name; WaitForCompletion makes the
            // load block until the texture is ready.
            var handle = Addressables.LoadAssetAsync<Texture2D>("chara_" + race);
            var sprites = MakeSpriteTable(race, handle.WaitForCompletion());
            cacheDict.TryAdd(race, sprites);
            handles.Add(handle);
            return sprites;
        }

        // スプライトシートのテクスチャをスプライト分割して、ディクショナリに格納して返す
        private CharaSprites MakeSpriteTable(CharaRace race, Texture2D texture)
        {
            context = SynchronizationContext.Current;
            var sprites = new CharaSprites();

            var size = race.SpriteSize(); // 1マス辺りの大きさ
            var pivot = new Vector2(0.5f, pivotY);
            var top = new Vector2Int(0, texture.height - size.y); // シート左上の座標
            // The sheet is a grid four cells wide: pose value t sits at column t % 4 and row t / 4
            // counted down from the top, with y measured from the texture's bottom. With 32×32
            // cells and height 256, top.y is 224 and pose 5 lands at (32, 192).
            foreach (Pose p in System.Enum.GetValues(typeof(Pose)))
            {
                var t = (int)p;
                var px = top.x + t % 4 * size.x;
                var py = top.y - t / 4 * size.y;
                // A row below the texture's bottom ends the loop, so that pose and all later ones
                // are absent from poses.
                if (py < 0) break;

                if (p != Pose.Mini)
                {
                    var s = Sprite.Create(texture, new Rect(px, py, size.x, size.y), pivot, 1f);
                    sprites.poses.Add(p, s);
                }
                else
                {
                    var pivot2 = new Vector2(0.5f, 0f);
                    // top2 is the bottom-left corner of the cell's top strip, miniSpriteSize high;
                    // mini poses are cut from the cell in miniSpriteSize steps.
                    var top2 = new Vector2Int(px, py + size.y - miniSpriteSize);
                    foreach (MiniPose mp in System.Enum.GetValues(typeof(MiniPose)))
                    {
                        // icon is the second strip down in column 0, pinch the same strip in
                        // column 1, and mid a double-size square covering strips three and four;
                        // any other MiniPose takes the top strip in column 0.
                        int ox = 0, oy = 0, t2 = 1;
                        switch (mp)
                        {
                            case MiniPose.icon: oy = -1; ox = 0; break;
                            case MiniPose.pinch: oy = -1; ox = 1; break;
                            case MiniPose.mid: oy = -3; ox = 0; t2 = 2; break;
                        }
                        var px2 = top2.x + ox * miniSpriteSize;
                        var py2 = top2.y + oy * miniSpriteSize;
                        var s2 = Sprite.Create(texture, new Rect(px2, py2,
                            miniSpriteSize * t2, miniSpriteSize * t2), pivot2, 1f);
                        sprites.miniPoses.Add(mp, s2);
                    }
                }
            }
            return sprites;
        }

        /// <summary>陣営アイコン画像を読み込んで返す。</summary>
        public Sprite FamilyIcon(CharaFamily family)
        {
            return Addressables.LoadAssetAsync<Sprite>("item_auth[" + family.ToString() + "]").WaitForCompletion();
        }
    }

    /// <summary>キャラ個体を生成。</summary>
    public BattleChara Create(CharaData data)
    {
        var body = Instantiate(charaPrefab);
        body.name = data.name;
        body.Initialize(data);
        return body;
    }

    /// <summary>キャラ個体を生成。</summary>
    public BattleChara Create(CharaRace race, int level, CharaSkill? skill = null, 
        SkillWeight? randomSkill = null, ItemID item = ItemID.none, string charaName = null)
    {
        var data = CharaLoader.D.MakeCharaData(race, level, skill, randomSkill, item, charaName);
        return Create(data);
    }

    /// <summary>陣営色対応のパレットマテリアルを返す。</summary>
    public Material GetPaletteMaterial(PartyColor party)
    {
        // たまに色管理データがリセットされてしまうようだけど理由不明…
        if (cachePaletteMaterial == null) SetupMaterials();

        // Each call returns a new Material copied from the cached one; an unknown party gives
        // null, which SetPartyColor treats as keeping the current material.
        if (cachePaletteMaterial.TryGetValue(party, out var mat))
            return new Material(mat);
        return null; // 見つからなかったら変化なしで
    }

    /// <summary>陣営色対応のカラーマテリアルを返す。</summary>
    public Material GetColorMaterial(PartyColor party)
    {
        if (cacheColorMaterial == null) SetupMaterials();

        if (cacheColorMaterial.TryGetValue(party, out var mat))
            return new Material(mat);
        return null;
    }

    /// <summary>陣営色対応のエリアマテリアルを返す。</summary>
    public Material GetAreaMaterial(PartyColor party)
    {
        if (cacheAreaMaterial == null) SetupMaterials();

        if (cacheAreaMaterial.TryGetValue(party, out var mat))
            return new Material(mat);
        return null;
    }

    /// <summary>指定の色を陣営色に合わせて変換して返す。</summary>
    public Color GetPartyColor(PartyColor party, Color color)
    {
        // The RGB is dotted with the party's R, G and B rows, which is a 3×3 color matrix, and
        // then shifted in HSV by the party's HSV offset.
        var v = new Vector3(color.r, color.g, color.b);
        var r = Vector3.Dot(v, partyColors[(int)party].R);
        var g = Vector3.Dot(v, partyColors[(int)party].G);
        var b = Vector3.Dot(v, partyColors[(int)party].B);
        Color.RGBToHSV(new Color(r, g, b), out var h, out var s, out var vv);
        var c = Color.HSVToRGB(
            h + partyColors[(int)party].HSV.x,
            s + partyColors[(int)party].HSV.y,
            vv + partyColors[(int)party].HSV.z);
        // Channels are capped at 1; the input alpha passes through.
        c.r = Mathf.Min(1, c.r);
        c.g = Mathf.Min(1, c.g);
        c.b = Mathf.Min(1, c.b);
        c.a = color.a;
        return c;
    }

    // 呼出し時に初期化。使う時に確保するだけのページングであって、
    //   MonoBehaviourが無いと作動しないので破棄タイミングが分からないため。
    private void SetupMaterials()
    {
        // Rebuilds all three caches together; partyColors[i] must match the i-th enum value, the
        // same entry that GetPartyColor reads by (int)party.
        cachePaletteMaterial = new Dictionary<PartyColor, Material>();
        cacheColorMaterial = new Dictionary<PartyColor, Material>();
        cacheAreaMaterial = new Dictionary<PartyColor, Material>();
        var types = (PartyColor[])System.Enum.GetValues(typeof(PartyColor));
        var baseColor = new Color(0.5f, 0.5f, 0.5f, 0.5f); // 半透明の灰

        for (int i = 0; i < types.Length; i++)
        {
            cachePaletteMaterial[types[i]] = PartyColorExt.Apply(paletteMaterial, types[i]);

            var cMaterial = new Material(colorMaterial);
            cMaterial.SetVector("_vecR", partyColors[i].R * 1.2f);
            cMaterial.SetVector("_vecG", partyColors[i].G * 1.2f);
            cMaterial.SetVector("_vecB", partyColors[i].B * 1.2f);
            cMaterial.SetVector("_offsetHSV", partyColors[i].HSV);
            cacheColorMaterial[types[i]] = cMaterial;

            var aMaterial = new Material(areaMaterial);
            aMaterial.SetColor("_Color", GetPartyColor(types[i], baseColor));
            cacheAreaMaterial[types[i]] = aMaterial;
        }
    }
}
