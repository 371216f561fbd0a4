/*
 * Holds story data deserialised with Newtonsoft.Json: places, each with states, and each state
 * with battles and keys. Enums are read by name through StringEnumConverter. After loading,
 * Normalized must be called. It links each battle to its state and each state to its place, and
 * copies the place type and list index into each battle. Parent must not be read before then, and
 * a battle's PlaceType holds whatever the JSON gave until then.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class StoryData
{
    [Serializable]
    public class Place
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceID id;

        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceType type;

        public List<State> states;
    }

    [Serializable]
    public class State
    {
        [Serializable]
        public class Key
        {
            [JsonConverter(typeof(StringEnumConverter))]
            public Target target;

            public string value;

            public enum Target
            {
                flag,
                race,
                place,
            }
        }

        public string name;
        public List<Battle> battles;
        public List<Key> keys;

        /// <summary>
        /// The weak reference keeps a state from holding its place alive. Parent returns null once
        /// the place has been collected.
        /// </summary>
        [NonSerialized]
        private WeakReference<Place> parent;
        [NonSerialized]
        public bool IsRandom;
        [JsonIgnore]
        public Place Parent
        {
            get => 
                parent.TryGetTarget(out var p) ? p : null;
            internal set => 
                parent = new WeakReference<Place>(value);
        }
    }

    [Serializable]
    public class Battle
    {
        public string subTitle;             // 特殊バトルサブタイトル
        public string field;
        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceType PlaceType;         // 場所の種類
        [JsonConverter(typeof(StringEnumConverter))]
        public BattleEnv env;               // 戦闘環境
        public string script;               // 登場・退場時のシナリオ
        public TeamMeta enemy;              // 敵チーム情報

        /// <summary>
        /// Position of the battle in its state's list, filled in by Normalized.
        /// </summary>
        [NonSerialized]
        public int index;

        [NonSerialized]
        private WeakReference<State> parent;
        /// <summary>
        /// Like State.Parent, this is a weak link that Normalized sets.
        /// </summary>
        [JsonIgnore]
        public State Parent
        {
            get =>
                parent.TryGetTarget(out var p) ? p : null;
            internal set =>
                parent = new WeakReference<State>(value);
        }

        [JsonIgnore]
        public string FieldName => PlaceExt.BuildFieldName(PlaceType, this.field);
    }

    public string name;
    public List<Place> places;

    public void Normalized()
    {
        foreach (var place in places)
        {
            foreach (var state in place.states)
            {
                // Each state and battle is linked to its owner here, so stories built in code also
                // need this call before Parent is read.
                state.Parent = place;
                for (int i = 0; i < state.battles.Count; i++)
                {
                    state.battles[i].index = i;
                    state.battles[i].PlaceType = place.type;
                    state.battles[i].Parent = state;
                }
            }
        }
    }
}

public static class PlaceExt
{
    /// <summary>
    /// For example, id "3" becomes "&lt;type&gt;_3", while a non-numeric id is returned unchanged
    /// and is shared across place types. A null id fails int.TryParse and is also returned as is.
    /// </summary>
    public static string BuildFieldName(PlaceType type, string id)
    {
        if (! int.TryParse(id, out _))
        {
            // 数字フィールド以外は共通扱い
            return id;
        }
        return $"{type}_{id}";
    }

    /// <summary>
    /// pillarに属する場所かどうか
    /// </summary>
    public static bool IsPillar(this PlaceID place)
    {
        return place switch
        {
            PlaceID.pillar0 => true,
            PlaceID.pillar1 => true,
            PlaceID.pillar2 => true,
            PlaceID.pillar3 => true,
            _ => false
        };
    }
}
