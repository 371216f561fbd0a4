// Stand-in of the Unity engine for this build (not Unity's code): TextCore font asset and glyph data (values only).
using System.Collections.Generic;

namespace UnityEngine.TextCore
{
    public struct GlyphRect
    {
        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct GlyphMetrics
    {
        public float width { get; set; }
        public float height { get; set; }
        public float horizontalBearingX { get; set; }
        public float horizontalBearingY { get; set; }
        public float horizontalAdvance { get; set; }
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            this.width = width; this.height = height;
            horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance;
        }
    }

    public class Glyph
    {
        public GlyphRect glyphRect { get; set; }
        public GlyphMetrics metrics { get; set; }
    }
}

namespace UnityEngine.TextCore.Text
{
    public class Character
    {
        public uint unicode { get; set; }
        public Glyph glyph { get; set; }
    }

    // Font atlas: characters by code point and the atlas texture. Fonts are engine assets (not in this build).
    public class FontAsset : Object
    {
        public Dictionary<uint, Character> characterLookupTable { get; } = new Dictionary<uint, Character>();
        public Texture2D atlasTexture { get; set; }
    }
}
