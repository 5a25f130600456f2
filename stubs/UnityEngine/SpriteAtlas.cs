// Unity engine stand-in: SpriteAtlas (named blank sprites; a name the atlas does not hold gives null).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

        internal SpriteAtlas(string name, IEnumerable<string> spriteNames, int width, int height)
        {
            this.name = name;
            foreach (var n in spriteNames)
            {
                var texture = new Texture2D(width, height) { name = n };
                m_Sprites[n] = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            }
        }

        public int spriteCount => m_Sprites.Count;

        /// <summary>As in Unity, each call gives a new copy of the sprite, named as asked.</summary>
        public Sprite GetSprite(string name)
        {
            if (name == null || !m_Sprites.TryGetValue(name, out var sprite)) return null;
            var copy = Object.Instantiate(sprite);
            copy.name = name;
            return copy;
        }

        public int GetSprites(Sprite[] sprites)
        {
            var all = m_Sprites.Keys.Select(GetSprite).ToArray();
            int n = System.Math.Min(sprites.Length, all.Length);
            System.Array.Copy(all, sprites, n);
            return n;
        }
    }
}
