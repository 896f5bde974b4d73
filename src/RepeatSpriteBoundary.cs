/*
 * Tiles a sprite across its own scaled bounds at startup. Awake works out one unscaled tile size
 * and can stretch tiles so that gridX or gridY of them span the bounds. It then adds child copies
 * stepping left and down from the object's position and hides the original renderer.
 * GetSpriteAlignment infers the pivot from a temporary collider, and Awake expects a top-right
 * pivot so that the tiles grow away from that corner.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RepeatSpriteBoundary : MonoBehaviour
{
    SpriteRenderer sprite;
    public float gridX;
    public float gridY;

    void Awake()
    {
        sprite = GetComponent<SpriteRenderer>();

        if (!RepeatSpriteBoundary.GetSpriteAlignment(gameObject).Equals(SpriteAlignment.TopRight))
            Debug.LogError("You forgot change the sprite pivot to Top Right.");

        // Dividing the bounds by localScale gives one unscaled tile; for example, bounds 6 wide at
        // scale 3 give a tile 2 wide, so the loop below places 3 tiles across.
        var spriteSize = new Vector2(sprite.bounds.size.x / transform.localScale.x, sprite.bounds.size.y / transform.localScale.y);
        var scale = new Vector3(1, 1, 1);

        if (gridX != 0)
        {
            // A nonzero gridX stretches each tile so that exactly gridX tiles span the width; for
            // example, bounds 6 wide with gridX 4 give tiles 1.5 wide and scale.x 0.75 from a
            // 2-wide tile.
            var newSizeX = sprite.bounds.size.x / gridX;
            scale.x = newSizeX / spriteSize.x;
            spriteSize.x = newSizeX;
        }

        if (gridY != 0)
        {
            var newSizeY = sprite.bounds.size.y / gridY;
            scale.y = newSizeY / spriteSize.y;
            spriteSize.y = newSizeY;
        }

        // A template that carries only the sprite; it is cloned once per tile and destroyed after
        // the loops.
        var cloneGO = new GameObject();
        var cloneSR = cloneGO.AddComponent<SpriteRenderer>();
        cloneGO.transform.position = transform.position;
        cloneSR.sprite = sprite.sprite;

        // Rows are added while their offset stays below the rounded bounds height, and columns
        // likewise along the width.
        for (int y = 0; spriteSize.y * y < Mathf.Round(sprite.bounds.size.y); y++)
        {
            for (int x = 0; spriteSize.x * x < Mathf.Round(sprite.bounds.size.x); x++)
            {
                var newSprite = Object.Instantiate(cloneGO);
                newSprite.transform.position = transform.position - new Vector3(spriteSize.x * x, spriteSize.y * y, 0);
                newSprite.transform.localScale = scale;
                newSprite.transform.parent = transform;
            }
        }

        Destroy(cloneGO);
        // Only the tiled children stay visible after this.
        sprite.enabled = false;
    }

    public static SpriteAlignment GetSpriteAlignment(GameObject SpriteObject)
    {
        // A BoxCollider2D added beside a SpriteRenderer fits the sprite, so its offset points from
        // the pivot to the sprite's centre; a negative x and a negative y put the centre left of
        // and below the pivot, which means a top-right pivot.
        BoxCollider2D col = SpriteObject.AddComponent<BoxCollider2D>();
        float OffsetX = col.offset.x;
        float OffsetY = col.offset.y;
        Destroy(col);
        if (OffsetX > 0 && OffsetY < 0)
            return SpriteAlignment.TopLeft;
        else if (OffsetX < 0 && OffsetY < 0)
            return SpriteAlignment.TopRight;
        else if (OffsetX == 0 && OffsetY < 0)
            return SpriteAlignment.TopCenter;
        else if (OffsetX > 0 && OffsetY == 0)
            return SpriteAlignment.LeftCenter;
        else if (OffsetX < 0 && OffsetY == 0)
            return SpriteAlignment.RightCenter;
        else if (OffsetX > 0 && OffsetY > 0)
            return SpriteAlignment.BottomLeft;
        else if (OffsetX < 0 && OffsetY > 0)
            return SpriteAlignment.BottomRight;
        else if (OffsetX == 0 && OffsetY > 0)
            return SpriteAlignment.BottomCenter;
        else if (OffsetX == 0 && OffsetY == 0)
            return SpriteAlignment.Center;
        return SpriteAlignment.Custom;
    }
}
