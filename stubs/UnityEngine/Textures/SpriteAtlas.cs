// Stand-in for UnityEngine.U2D.SpriteAtlas (Unity engine): a set of sprites; hands out copies named "<name>(Clone)" as Unity does.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // The sprites packed into the atlas (filled from the data).
        public Sprite[] packedSprites = new Sprite[0];

        public int spriteCount => packedSprites.Length;

        public int GetSprites(Sprite[] sprites)
        {
            int count = System.Math.Min(sprites.Length, packedSprites.Length);
            for (int i = 0; i < count; i++)
            {
                sprites[i] = packedSprites[i].CloneSprite();
            }
            return count;
        }
    }
}
