// Stand-in of the Unity engine for this build (not Unity's code): entity ids, layer names and HTML colour strings.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public readonly record struct EntityId(int value);

    public partial class Object
    {
        public EntityId GetEntityId() => new(instanceId);
    }

    public static class LayerMask
    {
        // Layer names are project settings; here each new name takes the next user layer.
        static readonly Dictionary<string, int> layers = new() { ["Default"] = 0, ["UI"] = 5 };

        public static int NameToLayer(string layerName)
        {
            // A name the project does not define is added here as a new layer, counting up from 8,
            // while Unity returns -1 for such a name.
            if (!layers.TryGetValue(layerName, out var layer)) layers[layerName] = layer = 8 + layers.Count - 2;
            return layer;
        }
    }

    public static class ColorUtility
    {
        static readonly Dictionary<string, string> names = new()
        {
            ["red"] = "#FF0000", ["cyan"] = "#00FFFF", ["blue"] = "#0000FF", ["darkblue"] = "#0000A0", ["lightblue"] = "#ADD8E6",
            ["purple"] = "#800080", ["yellow"] = "#FFFF00", ["lime"] = "#00FF00", ["fuchsia"] = "#FF00FF", ["white"] = "#FFFFFF",
            ["silver"] = "#C0C0C0", ["grey"] = "#808080", ["black"] = "#000000", ["orange"] = "#FFA500", ["brown"] = "#A52A2A",
            ["maroon"] = "#800000", ["green"] = "#008000", ["olive"] = "#808000", ["navy"] = "#000080", ["teal"] = "#008080",
            ["aqua"] = "#00FFFF", ["magenta"] = "#FF00FF",
        };

        /// <summary>"#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null) return false;
            var s = names.TryGetValue(htmlString.ToLowerInvariant(), out var hex) ? hex : htmlString;
            if (!s.StartsWith('#')) return false;
            s = s.Substring(1);
            if (s.Length is 3 or 4) s = string.Concat(Array.ConvertAll(s.ToCharArray(), c => new string(c, 2)));
            if (s.Length == 6) s += "FF";
            if (s.Length != 8 || !uint.TryParse(s, NumberStyles.HexNumber, null, out var v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }
}
