/*
 * Loads the talk lines from texts/talk on the first Resolve and files them in one list for each
 * TalkType. Resolve then returns a random line from the requested list.
 */
using System.Collections.Generic;

/// <summary>話題を生成する役割</summary>
public class TalkTable : SingletonBehaviour<TalkTable>
{
    // 話題の一覧
    Dictionary<TalkType, List<string>> talkMessages;
    /// <summary>話題を拾ってくる</summary>
    public string Resolve(IMember m, TalkType type)
    {
        if(talkMessages == null) Setup();
        IList<string> candidates = talkMessages[type];
        // An empty list is expected to make RandItem return null, and "..." is used in that case.
        return Util.RandItem(candidates) ?? "...";
    }
    /// <summary>システム初期化</summary>
    void Setup()
    {
        this.talkMessages = new Dictionary<TalkType, List<string>>();
        foreach(TalkType type in System.Enum.GetValues(typeof(TalkType))) {
            talkMessages.Add(type, new List<string>());
        }
        // Lines read before the first section header are filed under down.
        TalkType current = TalkType.down;
        foreach(string line in Util.LoadText("texts/talk").Split('\n')) {
            // Lines shorter than 2 characters and lines starting with "//" are skipped.
            if(line.Length >= 2 && !line.StartsWith("//")) {
                if(line.StartsWith(':')) {
                    string key = line;
                    // A header is ":" followed by a TalkType name. Enum.Parse throws if the name
                    // does not match any value.
                    current = System.Enum.Parse<TalkType>(key.Substring(1, key.Length - 1));
                }
                else {
                    talkMessages[current].Add(line);
                }
            }
        }
    }
}
