/*
 * Moves a sprite-animated character across hex tiles toward a pixel goal and keeps its tile,
 * facing tile and animation in step. The position setter derives the tile from the pixel
 * coordinate, while the tilePosition setter snaps position and goal to the tile's coordinate.
 * Subclasses call updateMovement each frame until position equals goal, then call updateTiles to
 * refresh tile, lookTile and depth. moveDir, from 1 to 6, picks the flipbook index and the
 * adjacent look tile.
 */
using System.Linq;
using UnityEngine;

public abstract class LivingThing : MonoBehaviour
{
    private const float GLOBAL_MOVE_SPEED = 70f;
    public SpriteRenderer spriteRenderer;
    public FlipBook[] walkingFlipBook;
    public FlipBook[] walkingWaterFlipBook;
    [HideInInspector] public Vector2int goal = Vector2int.zero;
    [HideInInspector] public int moveDir = 4;
    [HideInInspector] public int animatingDir;

    [HideInInspector] public Tile tile;
    [HideInInspector] public Tile lookTile;
    [HideInInspector] public bool isWalking;
    [HideInInspector] public float walkSpeed;
    protected MovePath movePath;

    protected virtual float animSpeedMultiplier
    {
        get
        {
            return 1;
        }
    }

    public virtual bool isPlayer
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Kept in step with _position by whichever of the two setters is used.
    /// </summary>
    private Vector2int _tilePosition;
    private Vector3 _position = Vector3.zero;

    public Vector3 position
    {
        get
        {
            return _position;
        }
        set
        {
            this._position = value;
            this._tilePosition = Tile.tileFromCoord(this._position);

            this.setTransformLocation();
        }
    }

    public virtual Vector2int tilePosition
    {
        get
        {
            return _tilePosition;
        }
        set
        {
            this._tilePosition = value;
            var coord = Tile.coordFromTile(this._tilePosition);
            this._position.x = coord.x;
            this._position.y = coord.y;
            // Setting goal equal to position means updateMovement sees no distance left, so the
            // thing stays put until a new goal is set.
            this.goal = Tile.coordFromTile(this._tilePosition);

            this.setTransformLocation();
        }
    }

    private void setTransformLocation()
    {
        // The player's transform is not moved here.
        if (!this.isPlayer)
        {
            this.transform.localPosition = new Vector3(this.position.x, this.position.y, this.transform.localPosition.z);
        }
    }

    protected FlipBook currentFlipBook
    {
        get
        {
            if (this.moveDir < 1 || this.moveDir > 6)
            {
                Debug.LogWarning("moveDir: " + this.moveDir);
            }

            // moveDir values 1 to 6 map to flipbook indices 0 to 5.
            int index = this.moveDir - 1;

            // If the tile is water, we may use the walking in water flipbook instead.
            if (this.tile != null && 
                this.tile.terrain == TileTerrain.SHALLOW_WATER &&
                index < this.walkingWaterFlipBook.Length)
            {
                return this.walkingWaterFlipBook[index];
            }
            
            return this.walkingFlipBook[index];
        }
    }

    public void startAnimation()
    {
        
        // Stops the flipbook of the previously animated direction so that only one direction plays
        // after a turn; animatingDir 0 means nothing has been animated yet.
        if (this.animatingDir != this.moveDir && this.animatingDir > 0) { this.stopAnimation(animatingDir); }

        int index = this.moveDir - 1;
        // The value passed is 0.12 divided by walkSpeed and animSpeedMultiplier, so walkSpeed 1
        // gives 0.12 and walkSpeed 10 gives 0.012.
        this.walkingFlipBook[index].startAnimation(0.12f / this.walkSpeed / this.animSpeedMultiplier);

        if (index < this.walkingWaterFlipBook.Length && this.walkingWaterFlipBook[index] != null)
        {
            this.walkingWaterFlipBook[index].startAnimation(0.12f / this.walkSpeed / this.animSpeedMultiplier);
        }

        this.animatingDir = this.moveDir;
    }

    public void stopAnimation(int dir)
    {
        int index = dir - 1;
        this.walkingFlipBook[index].stopAnimation();
        if (index < this.walkingWaterFlipBook.Length && this.walkingWaterFlipBook[index] != null)
        {
            this.walkingWaterFlipBook[index].stopAnimation();
        }
    }

    public virtual bool update()
    {
        // Without a tile the sprite is left unchanged; the result is true in both cases.
        if (this.tile == null) {
            return true;
        }

        this.spriteRenderer.sprite = this.currentFlipBook.currentFrameSprite;

        return true;
    }

    protected virtual void updateMovement()
    {
        if (!this.isWalking) { this.startAnimation(); }
        this.isWalking = true;

        float newY;
        float newX;

        // Calculate newX.
        if (this.position.x == this.goal.x)
        {
            newX = this.position.x;
        }
        else
        {
            // With walkSpeed 1, a frame time of 0.02 and speedMultiplier 1, the x step is 1 × 1.1
            // × 0.02 × 70 = 1.54.
            newX = this.walkSpeed * 1.1f * Time.deltaTime * LivingThing.GLOBAL_MOVE_SPEED * InGame.instance.speedMultiplier;
            // Clamping to the remaining distance lands exactly on goal, which the exact equality
            // checks need in order to end a step.
            newX = Mathf.Min(Mathf.Abs(this.position.x - this.goal.x), newX);
            if (this.position.x > this.goal.x)
            {
                newX = -newX;
            }
            newX = this.position.x + newX;
        }

        // Calculate newY.
        if (this.position.y == this.goal.y)
        {
            newY = this.position.y;
        }
        else
        {
            // If x is already set, then move faster in y.
            float stepY;
            if (this.position.x == this.goal.x)
            {
                stepY = this.walkSpeed;
            }
            else
            {
                // While x is still moving, y moves at 0.35 of walkSpeed (0.49 per frame in the
                // example above), and at full walkSpeed (1.4) once x has arrived.
                stepY = this.walkSpeed * 0.35f;
            }

            // Do the work.
            stepY = stepY * Time.deltaTime * GLOBAL_MOVE_SPEED * InGame.instance.speedMultiplier;
            stepY = Mathf.Min(Mathf.Abs(this.position.y - this.goal.y), stepY);
            // Get relative direction in y.
            if (this.position.y > this.goal.y)
            {
                stepY = -stepY;
            }
            newY = this.position.y + stepY;
        }

        // Assigning through the property also recomputes tilePosition and moves the transform.
        this.position = new Vector2(newX, newY);
    }

    // Determines what tile the animal is on. Also updates the layer so we can overlap animals and have nice looking results.
    protected virtual bool updateTiles(ref bool didTileChange)
    {
        Tile prevLookTile = this.lookTile;
        Tile prevTile = this.tile;

        this.tile = Tile.getAt(tilePosition);
        if (this.tile != null)
        {
            this.lookTile = this.tile.adjacentTile(this.moveDir);
            if (prevTile != this.tile)
            {
                // Depth is only reset when the tile changes, so things on lower tiles draw in
                // front.
                Common.setZ(this.transform, this.tile.spriteDepth, Space.Self);
            }
        }

        didTileChange = (prevTile != this.tile);
        // The return value is also true when only the facing tile changed, whereas didTileChange
        // reports only a change of tile.
        return prevTile != this.tile || prevLookTile != this.lookTile;
    }
}
