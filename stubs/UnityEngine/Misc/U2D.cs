// Stand-in for Unity's UnityEngine.U2D: a sprite atlas answering GetSprite from the sprites it was loaded with.
using System.Linq;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        [SerializeField] Sprite[] m_PackedSprites = new Sprite[0];

        public Sprite GetSprite(string name) => m_PackedSprites.FirstOrDefault(s => s != null && s.name == name);
    }
}
