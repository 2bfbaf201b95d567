// Stand-in for 2D Toolkit: tk2dSpriteFromTexture makes a one-sprite collection from its texture (100 pixels a unit) and shows it on the object's sprite.
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

    const float PixelsPerMeter = 100f;
    tk2dSpriteCollectionData spriteCollection;
    Texture builtTexture;

    void Awake() => ForceBuild();

    public void ForceBuild()
    {
        if (texture == null || (texture == builtTexture && spriteCollection != null)) return;
        Clear();
        builtTexture = texture;
        float w = texture.width / PixelsPerMeter, h = texture.height / PixelsPerMeter;
        int col = (int)anchor % 3, row = (int)anchor / 3;
        float x0 = -w * col * 0.5f, y0 = -h * row * 0.5f;
        var def = new tk2dSpriteDefinition
        {
            name = texture.name,
            positions = new[] { new Vector3(x0, y0, 0), new Vector3(x0 + w, y0, 0), new Vector3(x0, y0 + h, 0), new Vector3(x0 + w, y0 + h, 0) },
            uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
            boundsData = new[] { new Vector3(x0 + w / 2, y0 + h / 2, 0), new Vector3(w, h, 0) },
            untrimmedBoundsData = new[] { new Vector3(x0 + w / 2, y0 + h / 2, 0), new Vector3(w, h, 0) },
            texelSize = new Vector2(1 / PixelsPerMeter, 1 / PixelsPerMeter),
        };
        var go = new GameObject("tk2dSpriteFromTexture - " + texture.name);
        go.transform.SetParent(transform, false);
        // No material is made from the texture here. The new collection's materials stay empty, so
        // materialId 0 finds no entry in InitMaterialInsts and the definition's material stays
        // null, while tk2d builds a material for the texture.
        spriteCollection = go.AddComponent<tk2dSpriteCollectionData>();
        spriteCollection.spriteCollectionName = texture.name;
        spriteCollection.AddDefinition(def);
        var sprite = GetComponent<tk2dBaseSprite>() ?? gameObject.AddComponent<tk2dSprite>();
        sprite.SetSprite(spriteCollection, 0);
    }

    public void Clear()
    {
        if (spriteCollection != null) Destroy(spriteCollection.gameObject);
        spriteCollection = null;
        builtTexture = null;
    }
}
