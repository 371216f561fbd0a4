/*
 * Turns event script text into a list of EventCmd objects and supplies the lookups those commands
 * use at run time. Load reads an asset under events/ and splits it into lines. ParseEvent drops
 * comments, maps each line's selector and command to a command class by name, and folds tab-led
 * lines into the previous command. Commands later call GetChara, GetTeam, GetObject, ParsePos and
 * ParseF to resolve their arguments; GetChara also reads the tag table that TagChara fills and
 * ClearCharaTags empties. Further helpers parse race and skill weights, places and message
 * placeholders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// テキストからイベントを解析する
/// </summary>
public static class EventParser
{
    // 各キャラ用のタグ
    private static Dictionary<string, IEventChara> taggedCharas = new Dictionary<string, IEventChara>();

    /// <summary>
    /// アセットのテキストを読み込んでイベントを解析
    /// </summary>
    /// <param name="asset_name">asset name</param>
    public static List<EventCmd> Load(string asset_name)
    {
        // A missing asset returns null with a warning; EventPlayer treats that as no event.
        string text = Util.LoadText("events/" + asset_name);
        if (text == null)
        {
            Debug.LogWarning("Event asset [" + asset_name + "] is not found");
            return null;
        }
        // Splitting on both \n and \r turns each CRLF into an extra empty line, which ParseEvent
        // skips.
        return ParseEvent(text.Trim(new[] { ' ', '\n', '\r' }).Split(new[] { '\n', '\r' }));
    }

    /// <summary>
    /// 指定した行を解析する
    /// </summary>
    /// <param name="lines">解析する行</param>
    public static List<EventCmd> ParseEvent(params string[] lines)
    {
        // List<string> を List<EventCmd> に変換するように使われるため、初期キャパシティを指定
        List<EventCmd> events = new List<EventCmd>(lines.Length);
        EventCmd prevEvent = null;

        bool inComment = false;
        
        foreach (string line in lines)
        {
            // 空行、コメントなら無視
            if (line.Length == 0 || line.StartsWith("//"))
                continue;

            // ブロックコメントのチェック
            if (line == "/*")
            {
                inComment = true;
            }

            if (inComment)
            {
                if (line == "*/")
                    inComment = false;
                continue;
            }

            // それ以外はイベント解析
            var parsed = ParseEvent(line);
            if (parsed == null)
                continue;
        
            // 引数のみの行は1個前のイベントに追加、それ以外は新しいイベント
            if (parsed is ArgsCmd argsCmd)
            {
                // A continuation line joins the last real command as one extra argument; comment
                // lines in between don't break the link.
                if (prevEvent != null) // 最初の行が引数のみだと無視
                    prevEvent.AddArgs(argsCmd.line);
            }
            else
            {
                prevEvent = parsed;
                events.Add(parsed);
            }
        }
        return events;
    }

    /// <summary>
    /// セレクター表記から対象とコマンドを取り出す
    /// </summary>
    /// <param name="line">分解するイベント名。`cam.pan` など</param>
    /// <returns>対象とコマンドのタプル</returns>
    public static (string, string) SplitSelector(string line)
    {
        int dividedPos = line.LastIndexOf('.'); // 対象が2階層になるケースとラベルでchara.jumpを想定して、最後のドットを取る
        // E.g. cam.pan gives (cam, pan); a token without a dot gives a null selector and the whole
        // token as the command.
        return dividedPos >= 0 ? (line[..dividedPos], line[(dividedPos + 1)..]) : (null, line);
    }

    /// <summary>
    /// 単一行のイベント解析
    /// </summary>
    public static EventCmd ParseEvent(string line)
    {
        //          列0       列1       列2      列3
        // cam     .position target    x        y
        // p1      .walk     x         y        speed      async
        // f12     .show     false     0.5
        // rs.load stage/gd_iwa_perm

        // 複数行のイベントに対応するため、先頭が空のときは引数のみの行にする
        string[] args = line.Split('\t');
        // The tab-split line, selector token included, becomes the command's args. A line starting
        // with a tab becomes a continuation, and its text keeps any remaining tabs.
        if (args[0] == "")
            return new ArgsCmd { line = line[1..] };

        var (selector, cmd) = SplitSelector(args[0]);

        // 対象グループを決定
        string groupName;
        // Exact p, e, n and f are checked before their prefix forms, so p is a team selector while
        // p1 is a character.
        if (selector == null)
        {
            groupName = "System";
        }
        else if (selector == "cam")
        {
            groupName = "Camera";
        }
        else if (selector is "p" or "e" or "n")
        {
            groupName = "Team";
        }
        else if (selector.StartsWith("p") || selector.StartsWith("e") || selector.StartsWith("n"))
        {
            groupName = "Chara";
        }
        else if (selector == "t")
        {
            groupName = "Tree";
        }
        else if (selector == "f")
        {
            groupName = "Field";
        }
        else if (selector.StartsWith("f"))
        {
            groupName = "Object";
        }
        else
        {
            Debug.LogError($"unknown cmd {selector}");
            return null;
        }
        // The class name is group + command + Cmd, matched case-insensitively: p1.walk gives
        // CharaWalkCmd and f3.show gives ObjectShowCmd. A name with no matching class throws
        // instead of returning null.
        var cmdType = Type.GetType(groupName + cmd + "Cmd", true, true);
        var instance = (EventCmd)Activator.CreateInstance(cmdType);
        instance.SetArgs(args);
        return instance;
    }

    /// <summary>
    /// 対象のパーティを取得
    /// </summary>
    public static TeamObject GetTeam(string teamSelector)
    {
        // Only the first letter picks the team, so p1, pMaster and p#tag all resolve to the player
        // team.
        if (teamSelector.StartsWith("p"))
            return BattleEngine.ctrl.PlayerTeam;
        if (teamSelector.StartsWith("e"))
            return BattleEngine.ctrl.Team(PartyColor.enemy);
        if (teamSelector.StartsWith("n"))
            return BattleEngine.ctrl.NpcTeam;
    
        Debug.LogWarning($"unknown selector: {teamSelector}");
        return null;
    }

    /// <summary>
    /// 対象のキャラを取得
    /// pN / pMaster / p#tag / p[Item.Hanger] / p@hanger
    /// </summary>
    public static IEventChara GetChara(string charaSelector)
    {
        TeamObject team = GetTeam(charaSelector);
        if (team == null)
        {
            return null;
        }
        // The second character picks the form: @ for a unique ID, M for the master, # for a tag,
        // [Item.X] for an item condition, and anything else for a number.
        if (charaSelector[1] == '@')
        {
            UniqueID unique = Enum.Parse<UniqueID>(charaSelector[2..], true);
            // Active characters are searched before OutCharas.
            return (team.AllCharas.Find(c => c.OrgData.unique == unique)
                    ?? team.OutCharas.Find(c => c.OrgData.unique == unique)) as IEventChara;
        }
        if (charaSelector[1] == 'M')
        {
            return team.Master as IEventChara;
        }
        if (charaSelector[1] == '#')
        {
            string tagName = charaSelector[2..];
            // An unknown tag falls through to the null at the end.
            if (taggedCharas.TryGetValue(tagName, out var chara))
                return chara;
        }
        else if (charaSelector[1] == '[')
        {
            int endBreacket = charaSelector.IndexOf(']');
            if (endBreacket < 0)
                return null;
            string condition = charaSelector[2..endBreacket];
            // Only Item. conditions are understood; any other bracket content gives null.
            if (condition.StartsWith("Item.", StringComparison.OrdinalIgnoreCase))
            {
                ItemID itemId = Enum.Parse<ItemID>(condition[5..], true);
                return (team.AllCharas.Find(c => c.OrgData.item == itemId)
                        ?? team.OutCharas.Find(c => c.OrgData.item == itemId)) as IEventChara;
            }
        }
        else
        {
            // 番号指定
            int index = int.Parse(charaSelector[1..]);
            var charas = team.AllCharas;
            // Negative numbers count from the end: with three characters, p-1 gives index 2, while
            // p-4 is out of range and gives null.
            if (index < 0)
                index += charas.Count;
            if (index < 0 || index >= charas.Count)
                return null;
            return charas[index] as IEventChara;
        }
        return null;
    }

    /// <summary>
    /// キャラにタグを付ける
    /// </summary>
    public static void TagChara(IEventChara chara, string tag)
    {
        if (chara == null || tag == "")
            return;
        // Dictionary.Add throws on a tag that is already present, so each tag can be given once
        // until ClearCharaTags runs.
        taggedCharas.Add(tag, chara);
    }

    /// <summary>
    /// タグをクリア
    /// </summary>
    public static void ClearCharaTags()
    {
        taggedCharas.Clear();
    }

    /// <summary>
    /// 対象の背景オブジェクトを取得
    /// </summary>
    public static SpriteRenderer GetObject(string objSelector)
    {
        // Field objects are the children of the factory's transform, indexed like character
        // numbers: f0 is the first child and f-1 the last. A child without a SpriteRenderer gives
        // null.
        var parent = FieldObjectFactory.Instance.transform;

        // f0, f1 ...
        int index = int.Parse(objSelector[1..]);

        int count = parent.childCount;
        if (index < 0)
            index += count;
        if (index < 0 || index >= count)
            return null;
        return parent.GetChild(index).GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Pairs are separated by &amp;, each written race.weight, with the weight defaulting to 1; an
    /// unknown race name throws.
    /// </summary>
    public static List<RaceWeight> ParseRaceWeight(string str)
    {
        var result = new List<RaceWeight>();
        foreach (var pair in str.Split("&"))
        {
            var race_weight = pair.Split(".");
            if (race_weight.Length >= 1)
            {
                var race = (CharaRace)Enum.Parse(typeof(CharaRace), race_weight[0], true);
                int weight = 1;
                if (race_weight.Length >= 2)
                {
                    weight = int.Parse(race_weight[1]);
                }
                result.Add(new() { race = race, weight = weight });
            }
        }
        return result;
    }
    
    /// <summary>
    /// A skill ID name wins; otherwise the text is tried as a grade.percent weight. An empty string
    /// gives (null, null).
    /// </summary>
    public static (SkillID?, SkillWeight?) ParseSkill(string str)
    {
        if (str != "")
        {
            if (Enum.TryParse(str, true, out SkillID id))
            {
                return (id, null);
            }
            var s_weight = ParseSkillWeight(str);
            if (s_weight != null)
            {
                return (null, s_weight.Value);
            }
        }

        return (null, null);
    }

    public static SkillWeight? ParseSkillWeight(string str)
    {
        // Percent defaults to 100, so a grade alone means a 100 percent weight; an empty grade
        // part gives null.
        var grade_percent = str.Split(".");
        if (grade_percent.Length < 1 || grade_percent[0] == "")
        {
            return null;
        }

        var grade = (SkillGrade)Enum.Parse(typeof(SkillGrade), grade_percent[0], true);
        int percent = 100;
        if (grade_percent.Length >= 2)
        {
            percent = int.Parse(grade_percent[1]);
        }

        return new SkillWeight() { grade = grade, percent = percent };
    }

    /// <summary>
    /// Accepts x,y with a comma, or a character selector whose current position is returned;
    /// anything else throws FormatException.
    /// </summary>
    public static Vector2 ParsePos(string str)
    {
        var pos = str.Split(',');

        // 座標指定
        if (pos.Length >= 2)
            return ParsePos(pos);

        // セレクター指定
        var chara = GetChara(str);
        if (chara != null)
            return chara.Position;

        throw new FormatException("invalid position: " + str);
    }

    /// <summary>
    /// Two or more elements are read as x and y; a single element goes through the string form.
    /// E.g. [100, 200] gives (100, 200) and [p1] gives p1's position.
    /// </summary>
    public static Vector2 ParsePos(string[] args)
    {
        if (args.Length < 2)
            return ParsePos(args[0]);

        return new Vector2(ParseF(args[0]), ParseF(args[1]));
    }

    /// <summary>
    /// InvariantCulture で浮動小数点数を解析する
    /// </summary>
    public static float ParseF(string str)
    {
        try
        {
            // Parsing with the invariant culture keeps the dot as the decimal separator whatever
            // the device locale is.
            return float.Parse(str, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            // The failing text is logged before the exception goes on to the caller.
            Debug.LogWarning("failed to parse float: " + str);
            throw e;
        }
    }

    /// <summary>プレースホルダーを置換</summary>
    public static void ParsePlaceholder(ref string[] messages)
    {
        // Each element is replaced in place through the ref parameter.
        for (int i = 0; i < messages.Length; i++)
        {
            ParsePlaceholder(ref messages[i]);
        }
    }

    /// <summary>プレースホルダーを置換</summary>
    public static void ParsePlaceholder(ref string msg)
    {
        // 1文字以上の改行がない文章中に最大10種類入っている前提
        for (int i = 0; i < 10; i++)
        {
            // Each pass handles the first {key} left in the text. Because the search for } starts
            // two past {, a key has at least one character. At most ten passes run.
            int start = msg.IndexOf('{');
            if (start < 0)
                break;
            int end = msg.IndexOf('}', start + 2);
            if (end < 0)
                break;

            string key = msg[(start + 1)..end];
            // A key that matches no rule becomes ???, which also removes its braces so the next
            // pass moves on.
            string value = "???";

            string[] args = key.Split('.');
            // Keys of the form kind.name look up a display name by enum value, and the name parses
            // case-insensitively.
            if (args[0] == "item" && Enum.TryParse(args[1], true, out ItemID itemId))
            {
                value = SingletonBehaviour<InfoTable<ItemID>>.Instance.GetInfo(itemId).name;
            }
            else if (args[0] == "unique" && Enum.TryParse(args[1], true, out UniqueID uniqueId))
            {
                value = SingletonBehaviour<InfoTable<UniqueID>>.Instance.GetInfo(uniqueId).name;
            }
            else if (args[0] == "race" && Enum.TryParse(args[1], true, out CharaRace raceId))
            {
                value = SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(raceId).name;
            }
            else if (args[0] == "skill" && Enum.TryParse(args[1], true, out SkillID skillId))
            {
                value = SingletonBehaviour<InfoTable<SkillID>>.Instance.GetInfo(skillId).name;
            }
            else if (args[0] == "place" && Enum.TryParse(args[1], true, out PlaceID placeId))
            {
                value = SingletonBehaviour<InfoTable<PlaceID>>.Instance.GetInfo(placeId).name;
            }
            else if (args[0] == "CButton" && Enum.TryParse(args[1], true, out CButton button))
            {
                value = FluffyInputHelper.DisplayName(button);
            }
            else if (key.StartsWith("p") || key.StartsWith("e"))
            {
                // Character selectors starting with p or e are replaced by that character's name,
                // or by ??? when no character matches.
                value = GetChara(key)?.Name ?? value;
            }
            else if (key == "version")
            {
                // 固定文字列に組み込んで言語ごとにバージョンを変更する　ex: {0}のバージョンは{version}です。
                value = FluffyApp.GetVersionString();
            }

            // Replace swaps every copy of the same placeholder at once, so repeated keys use a
            // single pass.
            msg = msg.Replace($"{{{key}}}", value);
        }
    }

    public static PlaceID ParsePlace(string str)
    {
        // current stands for the session's present place; anything else must be a PlaceID name.
        if (str == "current")
            return FluffySession.CurrentPlaceId;
        return Enum.Parse<PlaceID>(str, true);
    }

    public static Vector2 ParsePlacePos(string str)
    {
        return SingletonBehaviour<WorldMapTable>.Instance.GetPos(ParsePlace(str));
    }
    
    /// <summary>
    /// Marker for a tab-led continuation line; ParseEvent(lines) folds it into the previous command
    /// and never adds it to the list.
    /// </summary>
    private class ArgsCmd : EventCmd
    {
        public string line;
        public override IEnumerator Execute(bool skip) => null;
    }
}
