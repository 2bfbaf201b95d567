// Stand-in for 2D Toolkit: sprites keep their collection, sprite id, color and scale (flips are the scale's signs); no mesh is built.
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, MiddleLeft = 3, MiddleCenter, MiddleRight }

    [SerializeField] tk2dSpriteCollectionData collection;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = new Vector3(1, 1, 1);
    [SerializeField] protected int _spriteId;

    public tk2dSpriteCollectionData Collection
    {
        get => collection;
        set => collection = value;
    }

    public Color color
    {
        get => _color;
        set => _color = value;
    }

    public Vector3 scale
    {
        get => _scale;
        set => _scale = value;
    }

    public bool FlipX
    {
        get => _scale.x < 0;
        set => _scale.x = value ? -Mathf.Abs(_scale.x) : Mathf.Abs(_scale.x);
    }

    public bool FlipY
    {
        get => _scale.y < 0;
        set => _scale.y = value ? -Mathf.Abs(_scale.y) : Mathf.Abs(_scale.y);
    }

    public int spriteId
    {
        get => _spriteId;
        // The id is stored as given, even out of range (CurrentSprite then gives null), whereas
        // tk2d clamps it into the collection's range and rebuilds the mesh.
        set => _spriteId = value;
    }

    public tk2dSpriteDefinition CurrentSprite
        => collection != null && collection.IsValidSpriteId(_spriteId) ? collection.inst.spriteDefinitions[_spriteId] : null;

    public tk2dSpriteDefinition GetCurrentSpriteDef() => CurrentSprite;

    public int SortingOrder
    {
        get => GetComponent<Renderer>()?.sortingOrder ?? 0;
        set { var r = GetComponent<Renderer>(); if (r != null) r.sortingOrder = value; }
    }

    public void SetSprite(int newSpriteId) => spriteId = newSpriteId;

    public bool SetSprite(string spriteName)
    {
        int id = collection == null ? -1 : collection.GetSpriteIdByName(spriteName, -1);
        if (id == -1)
        {
            Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
            return false;
        }
        SetSprite(id);
        return true;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        _spriteId = -1;
        SetSprite(newSpriteId);
    }
}

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dSprite : tk2dBaseSprite
{
}

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 _dimensions = new Vector2(50.0f, 50.0f);
    [SerializeField] Anchor _anchor = Anchor.LowerLeft;

    public Vector2 dimensions
    {
        get => _dimensions;
        set => _dimensions = value;
    }

    public Anchor anchor
    {
        get => _anchor;
        set => _anchor = value;
    }
}
