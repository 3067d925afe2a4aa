/*
 * A hex map tile on an offset grid where each odd column sits half a row higher in pixels. Static
 * lookups index the tiles. The grid is filled by the tileCoord setter. all is filled by create.
 * allByTerrain is kept current by the terrain setter. mainBeaches is filled by setIsMainBeach.
 * cleanup frees every tile and clears these lookups. A tile holds at most one obstacle plus other
 * items, which sit on anchors or, when they have no tile prefab, share one sparkles object. Static
 * helpers convert between pixel and tile coordinates, measure distances and walk neighbour rings.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Tile : ItemLocation
{
    public Transform[] itemAnchors;

    public const float TILESPACINGY = 92;       // pixels between tiles vertically
    public const float TILESPACINGX = 152;      // pixels between tiles horizontally

    [NonSerialized]
    public Vector2int pixelCoord;

    /// <summary>
    /// Filled by the tileCoord setter and read through getAt, which returns null outside the map.
    /// </summary>
    private static Tile[,] grid = new Tile[IslandGenerator.NUM_ROWS, IslandGenerator.NUM_COLUMNS];

    public GameObject[] terrainPrefabs;
    [NonSerialized]
    public Item obstacle;
    [NonSerialized]
    public Animal animal;
    [NonSerialized]
    public TerrainScript terrainScript;
    public GameObject sparklesTemplate;
    [NonSerialized]
    public int clusterNo = -1;

    private GameObject sparkles;

    /// <summary>
    /// Number of items on this tile with no tile prefab; the sparkles object lives while this is
    /// above zero.
    /// </summary>
    private int sparklyItemCount;
    /// <summary>
    /// Maps each item anchor index to the items attached there. init fills it once per anchor.
    /// </summary>
    private Dictionary<int, List<Item>> anchorItems = new Dictionary<int, List<Item>>();

    private TileTerrain _terrain;
    public bool isMainBeach { get; private set; }
    public bool isMainOcean { get; private set; }
    public bool isWalkable  =>  terrain != TileTerrain.DEEP_WATER;

    public static List<Tile> all = new List<Tile>();
    private static Dictionary<TileTerrain, List<Tile>> allByTerrain = new Dictionary<TileTerrain, List<Tile>>();
    private static List<Tile> mainBeaches = new List<Tile>();

    /// <summary>
    /// Builds a tile under the terrain parent, places and registers it through init, and adds it to
    /// all.
    /// </summary>
    public static GameObject create(int x, int y, TileTerrain initialTerrain=TileTerrain.DEEP_WATER)
    {
        var go = Instantiate(InGame.instance.tilePrefab);
        go.transform.SetParent(InGame.instance.terrainParent);
        go.transform.localScale = Vector3.one;
        go.name = string.Format("Tile {0}, {1}", x, y);
        var tile = go.GetComponent<Tile>();
        tile.init(x, y, initialTerrain);
        all.Add(tile);
        return go;
    }

    /// <summary>
    /// Setting tileCoord positions the tile and records it in the grid. Setting terrain attaches
    /// the terrain visual. Adding the anchor keys again would throw, so init runs once per tile.
    /// </summary>
    public void init(int x, int y, TileTerrain initialTerrain)
    {
        tileCoord = new Vector2int(x, y);
        terrain = initialTerrain;
        for (var a = 0; a < itemAnchors.Length; a++)
        {
            anchorItems.Add(a, new List<Item>());
        }
        locationType = ItemLocationType.GROUND;
    }

    /// <summary>
    /// Each free also removes the tile from all, so the grid sweep empties that list as well.
    /// </summary>
    public static void cleanup()
    {
        for (var y = 0; y < IslandGenerator.NUM_ROWS; y++)
        {
            for (var x = 0; x < IslandGenerator.NUM_COLUMNS; x++)
            {
                if (grid[x, y] != null)
                {
                    grid[x, y].free();
                    grid[x, y] = null;
                }
            }
        }
        mainBeaches.Clear();
        allByTerrain.Clear();
    }

    private void free()
    {
        // Items and the obstacle are freed before the GameObject is destroyed.
        freeItems();
        if (obstacle != null)
            obstacle.free();

        all.Remove(this);

        Destroy(gameObject);
    }

#region terrain properties
    public TileTerrain terrain
    {
        get { return _terrain; }
        set
        {
            // On the first assignment _terrain still holds the enum's default value, so this
            // Remove may find nothing to take out.
            if (allByTerrain.ContainsKey(_terrain))
                allByTerrain[_terrain].Remove(this);

            _terrain = value;
            if (terrainScript != null)
                Destroy(terrainScript.gameObject);

            // terrainPrefabs is indexed by the TileTerrain value, so the array order must follow
            // the enum. The visual goes on anchor 0.
            var terrainGo = attachGameObject(terrainPrefabs[(int)_terrain]);
            terrainScript = terrainGo.GetComponent<TerrainScript>();
            // Depth is taken from the pixel row, so changing terrain keeps the tile's z in step
            // with its position.
            Common.setZ(transform, spriteDepth);

            if (!allByTerrain.ContainsKey(_terrain))
                allByTerrain.Add(_terrain, new List<Tile>());

            allByTerrain[_terrain].Add(this);
        }
    }
#endregion

#region coordinate properties
    /// <summary>
    /// Tenth of the pixel y, truncated. A tile at pixel y 230 gets depth 23.
    /// </summary>
    public int spriteDepth { get { return (int)(pixelCoord.y * 0.1f); } }

    public GameObject attachGameObject(GameObject prefab, int anchorIndex=0)
    {
        GameObject itemObject = Instantiate(prefab);
        itemObject.transform.SetParent(itemAnchors[anchorIndex]);
        itemObject.transform.localPosition = Vector3.zero;
        itemObject.transform.localScale = Vector3.one;
        return itemObject;
    }

    public static Tile getAt(Vector2int point)
    {
        return getAt(point.x, point.y);
    }

    /// <summary>
    /// Returns null for coordinates outside the map, so callers can pass neighbours of edge tiles.
    /// </summary>
    public static Tile getAt(int x, int y)
    {
        if (x < 0 || x >= IslandGenerator.NUM_COLUMNS
                  || y < 0 || y >= IslandGenerator.NUM_ROWS)
            return null;

        return grid[x, y];
    }

    public static Tile getTileAtWorldPoint(Vector3 point)
    {
        return getTileAtWorldPoint(point.x, point.y);
    }

    public static Tile getTileAtWorldPoint(float x, float y)
    {
        // World coordinates are rounded to whole pixels before tileFromCoord converts them to a
        // tile.
        return getTileAtWorldPoint(new Vector2int(Mathf.RoundToInt(x), Mathf.RoundToInt(y)));
    }

    public static Tile getTileAtWorldPoint(Vector2int point)
    {
        var tilePoint = Tile.tileFromCoord(point);
        return getAt(tilePoint);
    }

    public Vector2int tileCoord
    {
        get { return _tileCoord; }
        set
        {
            _tileCoord = value;
            pixelCoord = Tile.coordFromTile(_tileCoord);
            transform.localPosition = new Vector3(pixelCoord.x, pixelCoord.y);
            // Overwrites any tile already registered at this coordinate.
            grid[_tileCoord.x, _tileCoord.y] = this;
        }
    }
    private Vector2int _tileCoord;
#endregion

#region terrain conversions
    public float getTerrainMovementSpeed()
    {
        // Shallow water gets its own value of 2 here, in place of the 6 or 3.5 that
        // getTerrainMovement gives it.
        if (terrain == TileTerrain.SHALLOW_WATER)
            return 2;

        return getTerrainMovement(false, false);
    }

    public float getTerrainMovement(bool isWaterOnly, bool isForAnimal)
    {
        // The animal rule ignores terrain type: it returns 1 only on a dry tile with no obstacle
        // and no animal, and 0 otherwise.
        if (isForAnimal)
        {
            if (isDry && !hasObstacle && animal == null)
                return 1;
            else
                return 0;
        }

        // In water-only mode, either depth of water gives 1 and any land gives 0, whatever stands
        // on the tile.
        if (isWaterOnly)
        {
            switch (terrain)
            {
                case TileTerrain.DEEP_WATER:
                case TileTerrain.SHALLOW_WATER:     return 1;
                default:                            return 0;
            }
        }

        // An obstacle outranks everything below, so a tile with an obstacle and an eating animal
        // returns -1, not 0.
        if (hasObstacle)
            return -1;

        if (animal != null && animal.mood == Animal.Mood.EATING)
            return 0;

        switch(terrain)
        {
            case TileTerrain.GRASS:         return 1;
            case TileTerrain.THICK_GRASS:   return 1.25f;
            case TileTerrain.SAND:          return 1.5f;
            case TileTerrain.DIRT:          return 1.25f;
            case TileTerrain.DEEP_WATER:    return 0;
            // Shallow water flagged by setIsMainOcean returns 6 and other shallow water returns
            // 3.5.
            case TileTerrain.SHALLOW_WATER: return isMainOcean ? 6 : 3.5f;
        }

        return 0;
    }
#endregion

#region distance calculations

    public static Vector2int tileFromCoord(Vector2int coord)
    {
        // Both axes come from the pixel x. tileY needs the column to undo the half-row shift.
        return new Vector2int(tileX(coord.x), tileY(coord));
    }

    public static Vector2int tileFromCoord(Vector2 coord)
    {
        return new Vector2int(tileX((int)coord.x), tileY(coord));
    }

    public static Vector2 tileFromCoordExact(Vector3 coord)
    {
        return new Vector2(tileXexact(coord.x), tileYexact(coord.y));
    }

    public static Vector2int coordFromTile(Vector2int tilePoint)
    {
        // Tile (3,2) maps to pixel x 152 * 3 = 456 and pixel y 92 * 2 + 46 = 230, because column 3
        // is odd.
        return new Vector2int(Tile.coordX(tilePoint.x), Tile.coordY(tilePoint));
    }

    public static int coordX(float tileX)
    {
        return Common.roundToInt(Tile.TILESPACINGX * tileX);
    }

    public static int coordY(Vector2 tilePoint)
    {
        return Tile.coordY((int)tilePoint.x, (int)tilePoint.y);
    }

    public static int coordY(Vector2int tilePoint)
    {
        return Tile.coordY(tilePoint.x, tilePoint.y);
    }

    public static int coordY(int x, int y)
    {
        float tileY = Tile.TILESPACINGY * y;
        // Odd columns sit half a row higher, which is 46 pixels.
        if (x % 2 == 1)
            tileY += Tile.TILESPACINGY * 0.5f;

        return Common.roundToInt(tileY);
    }

    public static int tileX(float coordX)
    {
        // The column is clamped into the map, so far-off points map to an edge column, not to
        // null.
        return Mathf.Clamp(Common.roundToInt(coordX / Tile.TILESPACINGX), 0, IslandGenerator.NUM_COLUMNS - 1);
    }

    public static float tileXexact(float coordX)
    {
        return Mathf.Clamp(coordX / Tile.TILESPACINGX, 0, IslandGenerator.NUM_COLUMNS - 1);
    }

    public static int tileY(Vector2int coordInt)
    {
        return tileY(coordInt.x, coordInt.y);
    }

    public static int tileY(Vector2 coord)
    {
        return tileY(coord.x, coord.y);
    }

    public static int tileY(float x, float y)
    {
        Vector2 coord = new Vector2(x, y);
        // Removes the odd-column shift before dividing. Pixel (456, 230) is in column 3, so y
        // becomes 184, giving row 2.
        if (tileX(coord.x) % 2 == 1)
            coord.y -= Tile.TILESPACINGY * 0.5f;

        return Mathf.Clamp(Common.roundToInt(coord.y / Tile.TILESPACINGY), 0, IslandGenerator.NUM_ROWS);
    }

    public static float tileYexact(float y)
    {
        return Mathf.Clamp(y / Tile.TILESPACINGY, 0, IslandGenerator.NUM_ROWS);
    }

    public static int distanceBetweenPoints(Vector2int a, Vector2int b)
    {
        // Straight-line distance in tile indices, rounded. (0,0) to (3,4) gives 5.
        return Common.roundToInt(Common.distance(a.x, a.y, b.x, b.y));
    }

    public static int hexDistanceBetweenPoints(Vector2int a, Vector2int b, bool inPixels=false)
    {
        // In pixel mode this measures the distance between the two tile centres in pixels, not in
        // steps.
        if (inPixels)
        {
            float aX = Tile.coordX(a.x);
            float aY = Tile.coordY(a);
            float bX = Tile.coordX(b.x);
            float bY = Tile.coordY(b);

            return Common.roundToInt(Common.distance(aX, aY, bX, bY));
        }

        float distance = 0;
        var xa = a.x;
        var ya = a.y;
        var xb = b.x;
        var yb = b.y;

        // Walks one hex step at a time and counts the steps. It moves diagonally while both axes
        // differ and straight once one axis matches. Whether a diagonal step also changes y
        // depends on the column's parity. (0,0) to (2,2) goes to (1,0), then (2,1), then (2,2),
        // which gives 3.
        while (xa != xb || ya != yb)
        {
            if (ya < yb && xa < xb)
            {
                if (xa % 2 == 1)
                {
                    xa++;
                    ya++;
                }
                else
                {
                    xa++;
                }
            }
            else if (ya < yb && xa > xb)
            {
                if (xa % 2 == 1)
                {
                    xa--;
                    ya++;
                }
                else
                {
                    xa--;
                }
            }
            else if (ya > yb && xa > xb)
            {
                if (xa % 2 == 1)
                {
                    xa--;
                }
                else
                {
                    xa--;
                    ya--;
                }
            }
            else if (ya > yb && xa < xb)
            {
                if (xa % 2 == 1)
                {
                    xa++;
                }
                else
                {
                    xa++;
                    ya--;
                }
            }
            else if (xa < xb)
            {
                xa++;
            }
            else if (xa > xb)
            {
                xa--;
            }
            else if (ya < yb)
            {
                ya++;
            }
            else if (ya > yb)
            {
                ya--;
            }

            distance++;
        }

        return Common.roundToInt(distance);
    }

    public int distanceToTile(Tile otherTile)
    {
        return Tile.distanceBetweenPoints(tileCoord, otherTile.tileCoord);
    }

    public int hexDistanceToTile(Tile otherTile)
    {
        return Tile.hexDistanceBetweenPoints(tileCoord, otherTile.tileCoord);
    }

    public int directionTo(Tile otherTile)
    {
        return directionBetweenPoints(pixelCoord, otherTile.pixelCoord);
    }
    
    public static int directionBetweenPoints(Vector2 pointA, Vector2 pointB)
    {
        return directionBetweenPoints(pointA.x, pointA.y, pointB.x, pointB.y);
    }

    public static int directionBetweenPoints(Vector2 pointA, Vector2int pointB)
    {
        return directionBetweenPoints(pointA.x, pointA.y, pointB.x, pointB.y);
    }

    public static int directionBetweenPoints(Vector2int pointA, Vector2int pointB)
    {
        return directionBetweenPoints(pointA.x, pointA.y, pointB.x, pointB.y);
    }

    public static int directionBetweenPoints(float pointAx, float pointAy, float pointBx, float pointBy)
    {
        var angle = Common.angleFromPoint(pointAx, pointAy, pointBx, pointBy);

        // Six sectors of the angle returned by Common.angleFromPoint, with boundaries at ±53 and
        // ±127. An angle outside every sector gives NONE.
        if (angle > 53 && angle <= 127)
            return (int)Direction.NORTH;
        else if (angle > 0 && angle <= 53)
            return (int)Direction.NORTHEAST;
        else if (angle > -53 && angle <= 0)
            return (int)Direction.SOUTHEAST;
        else if (angle > -127 && angle <= -53)
            return (int)Direction.SOUTH;
        else if (angle >= -180 && angle <= -127)
            return (int)Direction.SOUTHWEST;
        else if (angle > 127 && angle <= 180)
            return (int)Direction.NORTHWEST;
        
        return (int)Direction.NONE;
    }
#endregion

#region tile properties
    public WetDry wetDry
    {
        get
        {
            switch (terrain)
            {
                case TileTerrain.DEEP_WATER:    return WetDry.DEEP_WATER;
                case TileTerrain.SHALLOW_WATER: return WetDry.SHALLOW_WATER;
                default:                        return WetDry.DRY;
            }
        }
    }

    public bool isDry { get { return wetDry == WetDry.DRY; } }

    public bool isEmptyAndDry { get { return isEmpty && isDry; } }

    public Animal animalNearTile
    {
        get {
            if (animal != null)
                return animal;

            // Returns the animal on this tile first, otherwise the first adjacent tile's animal in
            // direction order 1 to 6.
            var adjacentTiles = allAdjacentTiles();
            foreach (Tile t in adjacentTiles)
            {
                if (t.animal != null)
                    return t.animal;
            }

            return null;
        }
    }

    public bool isSafeForAnimal
    {
        get
        {
            if (hasObstacle || animal != null || !isDry)
                return false;

            return true;
        }
    }

    public Tile findNearbyEmptyTile(ItemType itemType)
    {
        Tile result = null;
        int distance = 1;

        // Searches outward ring by ring from distance 1, so the tile itself is never returned.
        // Within the nearest ring that has a match, the first clear tile in surroundingTiles order
        // wins.
        while(true)
        {
            var nearbyTiles = surroundingTiles(distance);
            foreach(Tile t in nearbyTiles)
            {
                if (t.isClearToBuild(itemType))
                {
                    result = t;
                    break;
                }
            }

            if (result != null)
                break;
            else
                distance++;
        }

        return result;
    }

    public Tile findNearbyInlandTile()
    {
        // Unlike findNearbyEmptyTile, the tile itself is tried before the rings.
        if (isEmptyAndDry && isSurroundedByDry)
            return this;

        Tile result = null;
        int distance = 1;

        while(true)
        {
            var nearbyTiles = surroundingTiles(distance);
            foreach(Tile t in nearbyTiles)
            {
                if (t.isEmptyAndDry && t.isSurroundedByDry)
                {
                    result = t;
                    break;
                }
            }

            if (result != null)
                break;
            else
                distance++;
        }

        return result;
    }

    bool isSurroundedByDry
    {
        get
        {
            // Only neighbours on the map are checked, so map edges do not count as wet.
            var adjacent = allAdjacentTiles();
            foreach(Tile t in adjacent)
            {
                if (!t.isDry)
                    return false;
            }

            return true;
        }
    }

    public bool isClearToBuild(ItemType itemType)
    {
        // A land item type needs an empty dry tile. Any other type needs an empty tile of either
        // water depth.
        if (isEmpty)
        {
            if (itemType.createOnLand && isDry)
                return true;
            
            if (!itemType.createOnLand && !isDry)
                return true;
        }

        return false;
    }

    public bool isEmpty
    {
        // The player's tile also counts as occupied.
        get { return !hasObstacle && itemCount == 0 && animal == null && InGame.instance.player.tile != this; }
    }

    Tile findNearestDeepWater(int radius)
    {
        float minDist = float.MaxValue;
        Tile targetTile = null;
        var tilesInRadius = surroundingTilesInclusive(radius);
        foreach (var dwTile in tilesInRadius)
        {
            if (dwTile.terrain == TileTerrain.DEEP_WATER)
            {
                var dist = distanceToTile(dwTile);
                // Uses straight-line tile distance. The strict < keeps the first tile found among
                // equal distances.
                if (dist < minDist || targetTile == null)
                {
                    targetTile = dwTile;
                    minDist    = dist;
                }
            }
        }

        return targetTile;
    }

    public void setIsMainOcean()
    {
        // Only shallow water can be main ocean.
        if (isDry || terrain == TileTerrain.DEEP_WATER)
            return;
        var otherAdjacentIsDry = true;
        var adjacentTiles = allAdjacentTiles();
        foreach (var otherAdjacentTile in adjacentTiles)
        {
            otherAdjacentIsDry &= otherAdjacentTile.isDry;
            // Reads neighbours' isMainBeach, so setIsMainBeach must already have run on the sand
            // for this check to see those beaches.
            if (otherAdjacentTile.isMainBeach || otherAdjacentTile.terrain == TileTerrain.DEEP_WATER)
                isMainOcean = true;
        }
        // A shallow tile whose every neighbour is dry is never main ocean, even next to a main
        // beach.
        if (otherAdjacentIsDry)
            isMainOcean = false;
    }

    public void setIsMainBeach()
    {
        if (terrain != TileTerrain.SAND)
            return;
        // Looks for deep water within 6 rings, then requires MovePath.find to return a path with
        // at least one node.
        var dWTile = findNearestDeepWater(6);
        if (dWTile != null)
        {
            var path = MovePath.find(this, dWTile, true); 
            isMainBeach = path != null && path.nodes.Count > 0;
            if (isMainBeach)
                mainBeaches.Add(this);
        }
    }
#endregion

    public void createRandomItem()
    {
        // An existing obstacle is dropped before the roll, even when the roll places nothing.
        if (hasObstacle)
            obstacle.free();

        // Rolls 0 to 99. Grass gives a tree on 0 to 9 and a boulder on 10 to 14. Thick grass gives
        // a tree on 0 to 49. Shallow water gives an amphibious item on 0 to 4. Sand gives an
        // amphibious item on 0 to 4 and a boulder on 5 to 9.
        int random = UnityEngine.Random.Range(0, 100);
        switch(terrain)
        {
            case TileTerrain.GRASS:
                if (random < 10)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.TREE);
                }
                else if (random < 15)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.BOULDER);
                }

                break;

            case TileTerrain.THICK_GRASS:
                if (random < 50)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.TREE);
                }

                break;

            case TileTerrain.SHALLOW_WATER:
                if (random < 5)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.AMPHIBIOUS);
                }
                break;

            case TileTerrain.SAND:
                if (random < 5)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.AMPHIBIOUS);
                }
                else if (random < 10)
                {
                    removeAllItems();
                    addItemOfClass(ItemClass.BOULDER);
                }
                break;

            default:

                break;
        }
    }

    public void addItemOfClass(ItemClass itemClass)
    {
        var types = ItemType.getItemTypes();
        if (types.Count == 0)
            return;
        
        ItemType itemType;
        int steps = 0;
        int typeIdx = 0;
        int skippedOfClass = 0;
        // Picks the (timesToSkip+1)-th type of the class, cycling through the list. With three
        // matching types A, B and C and timesToSkip 4, the matches run A, B, C, A, B, and B is
        // created.
        int timesToSkip = UnityEngine.Random.Range(0, 10);

        // The 1000-step cap stops the loop when no type belongs to the class.
        while (steps < 1000)
        {   
            itemType = types[typeIdx];
            if (itemType.itemClass == itemClass)
            {
                if (skippedOfClass == timesToSkip)
                {
                    Item.create(itemType, this);
                    break;
                }
                else
                {
                    skippedOfClass++;
                }
            }

            steps++;
            typeIdx++;
            if (typeIdx == types.Count)
                typeIdx = 0;
        }
    }

    public Item addItemOfType(ItemType type)
    {
        if (type == null)
            return null;

        return Item.create(type, this);
    }

    public override void addItem(Item item)
    {
        var objectToAttach = item.getTilePrefab();
        
        if (item.type.isObstacle)
        {
            // An obstacle clears the tile. This loop relies on each free taking the item out of
            // containerItems.
            while(itemCount > 0)
                containerItems[0].free();

            // The previous obstacle is detached from this tile, not freed.
            if (obstacle != null)
                obstacle.setLocation(null);

            obstacle = item;
        }
        else if (objectToAttach == null)
        {
            sparklyItemCount++;
            if (sparkles == null)
            {
                sparkles = Instantiate(sparklesTemplate);
                sparkles.transform.SetParent(transform);
                sparkles.transform.localScale = Vector3.one;
                sparkles.transform.localPosition = Vector3.zero;
            }
        }
        
        if (objectToAttach != null)
        {
            GameObject itemObject = null;
            if (item.type.isCenteredOnTile)
            {
                // A centred item goes on anchor 0 without an entry in anchorItems, so it does not
                // affect anchor choice.
                itemObject = attachGameObject(objectToAttach);
            }
            else
            {
                var anchorIndex = getAnchorIndexForItem(item);
                if (anchorIndex > -1)
                {
                    itemObject = attachGameObject(objectToAttach, anchorIndex);
                    anchorItems[anchorIndex].Add(item);
                }
            }

            if (itemObject != null)
            {
                item.tileObject = itemObject.GetComponent<TileItemScript>();
                item.tileObject.init(this);
            }
        }
    }

    public override void removeItem(Item item)
    {
        // Clearing the obstacle only resets the field; its tile object is left alone here.
        if (item == obstacle)
            obstacle = null;
        else
        {
            if (item.tileObject != null)
            {
                // The item's anchor is not stored, so it is removed from every anchor list.
                foreach(var itemList in anchorItems.Values)
                {
                    itemList.Remove(item);
                }
                Destroy(item.tileObject.gameObject);
            }

            // Mirrors the count raised in addItem for items without a tile prefab.
            if (item.getTilePrefab() == null)
                sparklyItemCount--;
            if (sparklyItemCount == 0 && sparkles != null)
            {
                Destroy(sparkles);
                sparkles = null;
            }
        }
    }

    private int getAnchorIndexForItem(Item item)
    {
        var freeAnchors = new List<int>();
        var freeInnerAnchors = new List<int>();
        // An anchor that already holds the same item type is reused at once. Otherwise a random
        // free anchor among indices 0 to 6 is preferred, then any free anchor. If all anchors are
        // taken, a random one is shared.
        for (var a = 0; a < anchorItems.Count; a++)
        {
            if (anchorItems[a].Count == 0)
            {
                if (a < 7)
                    freeInnerAnchors.Add(a);

                freeAnchors.Add(a);
            }
            else if (anchorItems[a][0].type == item.type)
            {
                return a;
            }
        }
        if (freeInnerAnchors.Count > 0)
            return freeInnerAnchors[UnityEngine.Random.Range(0, freeInnerAnchors.Count)];
        if (freeAnchors.Count > 0)
            return freeAnchors[UnityEngine.Random.Range(0, freeAnchors.Count)];
        return UnityEngine.Random.Range(0, itemAnchors.Length);
    }

#region get adjacent tiles
    public bool hasObstacle { get { return obstacle != null; } }

    public Tile adjacentTile(int dir)
    {
        var rowShift = 0;
        Vector2int adjCoord = new Vector2int(0, 0);
        
        // Even columns sit lower, so their side neighbours are one row down. Tile (2,5) has
        // direction 2 at (3,5) and direction 3 at (3,4).
        if (tileCoord.x % 2 == 0)
            rowShift = -1;

        switch (dir)
        {
            case 1: adjCoord = new Vector2int(tileCoord.x, tileCoord.y + 1);             break;
            case 2: adjCoord = new Vector2int(tileCoord.x + 1, tileCoord.y + rowShift + 1); break;
            case 3: adjCoord = new Vector2int(tileCoord.x + 1, tileCoord.y + rowShift); break;
            case 4: adjCoord = new Vector2int(tileCoord.x, tileCoord.y - 1);             break;
            case 5: adjCoord = new Vector2int(tileCoord.x - 1, tileCoord.y + rowShift); break;
            case 6: adjCoord = new Vector2int(tileCoord.x - 1, tileCoord.y + rowShift + 1); break;
        }

        // Takes the neighbours on the map and leaves out off-map coordinates.
        if (adjCoord.x < IslandGenerator.NUM_COLUMNS && adjCoord.y < IslandGenerator.NUM_ROWS && adjCoord.x >= 0 && adjCoord.y >= 0)
            return getAt(adjCoord);
        
        return null;
    }

    public List<Tile> allAdjacentTiles()
    {
        var result = new List<Tile>();
        // Directions 1 to 6; off-map neighbours are left out, so edge tiles return fewer than six.
        for(int a = 1; a < 7; a++)
        {
            var t = adjacentTile(a);
            if (t != null)
                result.Add(t);
        }
        return result;
    }

    public bool hasFood()
    {
        foreach(Item item in containerItems)
        {
            if (item.type.filling != 0)
                return true;
        }
        return false;
    }

    public static Vector2int adjacentTileCoord(Vector2int tileCoord, int dir)
    {
        var rowShift = 0;
        Vector2int adjCoord = Vector2int.zero;
        // Uses the opposite vertical sense to adjacentTile: here direction 1 lowers y. Its
        // direction numbers do not match adjacentTile's.
        if (tileCoord.x % 2 != 0)
            rowShift = 1;

        switch (dir)
        {
            case 1: adjCoord = new Vector2int(tileCoord.x, tileCoord.y - 1);             break;
            case 2: adjCoord = new Vector2int(tileCoord.x + 1, tileCoord.y + rowShift - 1); break;
            case 3: adjCoord = new Vector2int(tileCoord.x + 1, tileCoord.y + rowShift); break;
            case 4: adjCoord = new Vector2int(tileCoord.x, tileCoord.y + 1);             break;
            case 5: adjCoord = new Vector2int(tileCoord.x - 1, tileCoord.y + rowShift); break;
            case 6: adjCoord = new Vector2int(tileCoord.x - 1, tileCoord.y + rowShift - 1); break;
        }

        return adjCoord;
    }

    public List<Tile> surroundingTilesInclusive(int radius)
    {
        var result = new List<Tile>();
        // Radius 0 contributes the tile itself, followed by every ring out to the radius.
        for(int a = 0; a <= radius; a++)
        {
            result.AddRange(surroundingTiles(a));
        }
        return result;
    }

    public List<Tile> surroundingTiles(int radius)
    {
        var result = new List<Tile>();
        if (radius == 0)
        {
            result.Add(this);
            return result;
        }

        // Starts radius steps along direction 1, then walks radius steps along each of directions
        // 3, 4, 5, 6, 1 and 2. That visits 6 * radius ring coordinates and ends back at the start.
        // From (2,5) with radius 1 it yields (3,4), (3,5), (2,6), (1,5), (1,4), (2,4). Off-map
        // coordinates are skipped.
        int direction = 3;
        var adjCoord = new Vector2int(tileCoord.x, tileCoord.y - radius);

        do
        {
            for(int a = 0; a < radius; a++)
            {
                adjCoord = adjacentTileCoord(adjCoord, direction);
                var tile = Tile.getAt(adjCoord);
                if (tile != null)
                    result.Add(tile);
            }
    
            direction++;
            if(direction == 7)
                direction = 1;

        } while(direction != 3);

        return result;
    }

    public static Tile randomEmptyTile(TileTerrain terrain)
    {
        Tile t = null;
        int tries = 0;
        if (!allByTerrain.ContainsKey(terrain))
        {
            Debug.LogWarningFormat("Tile.randomEmptyTile: allByTerrain doesn't contain key {0}", terrain);
            return null;
        }
        if (allByTerrain[terrain].Count == 0)
        {
            Debug.LogWarningFormat("Tile.randomEmptyTile: allByTerrain[{0}].Count is 0", terrain);
            return null;
        }
        // Up to 100 random picks, rejecting the player's tile and tiles with an animal or
        // obstacle. Other items are allowed. Returns null if every pick is rejected.
        do
        {
            t = allByTerrain[terrain][UnityEngine.Random.Range(0, allByTerrain[terrain].Count)];
            if (t == InGame.instance.player.tile || t.animal != null || t.obstacle != null)
                t = null;
            tries++;
        } while (t == null && tries < 100);

        return t;
    }

    public static Tile randomEmptyMainBeachTile()
    {
        Tile t = null;
        int tries = 0;
        if (mainBeaches.Count == 0)
        {
            Debug.LogWarning("mainBeaches.Count is 0");
            return null;
        }
        do
        {
            t = mainBeaches[UnityEngine.Random.Range(0, mainBeaches.Count)];
            if (t == InGame.instance.player.tile || t.animal != null || t.obstacle != null)
                t = null;
            tries++;
        } while (t == null && tries < 100);

        return t;
    }
#endregion

    public bool isWaterWithinRangeOfLand(int range, bool findDry)
    {
        // Only runs when this tile's dryness matches findDry. It then looks for a tile of the
        // opposite dryness within range hex steps. For example, findDry true with range 2 finds a
        // shallow tile two steps away.
        if (isDry != findDry)
            return false;

        // The square around the tile bounds the scan; hex distance then filters it down to the
        // true range.
        for (int y = tileCoord.y - range; y < tileCoord.y + range + 1; y++)
        {
            for (int x = tileCoord.x - range; x < tileCoord.x + range + 1; x++)
            {
                if (x >= 0 && x < IslandGenerator.NUM_COLUMNS && y >= 0 && y < IslandGenerator.NUM_ROWS)
                {
                    var other = Tile.getAt(x, y);
                    if (other != null && other.isDry != findDry)
                    {
                        if (hexDistanceToTile(other) <= range)
                            return true;
                    }
                }
            }
        }

        return false;
    }

    public Vector3 getMiniMapPosition(UnityEngine.UI.RawImage miniMapImage)
    {
        Vector2 size = miniMapImage.rectTransform.sizeDelta;
        // Both axes use the x scale. For a 300-wide image and 100 columns, tile (10,20) sits at x
        // = -150 + 30 and y = -height/2 + 60.
        float adjust = size.x / IslandGenerator.NUM_COLUMNS;
        float xPos = -size.x / 2 + (tileCoord.x * adjust);
        float yPos = -size.y / 2 + (tileCoord.y * adjust);

        return new Vector3(xPos, yPos, 0);
    }

    public void setClusterId(int clusterNo)
    {
        // Recursive flood fill. The starting tile is set whatever its terrain, and it then spreads
        // only into walkable neighbours still at -1.
        this.clusterNo = clusterNo;
        foreach (var adjTile in allAdjacentTiles())
        {
            if (adjTile.isWalkable && adjTile.clusterNo == -1)
                adjTile.setClusterId(clusterNo);
        }
    }

    void OnDestroy()
    {
        // The terrain visual is destroyed here too.
        if (terrainScript != null)
            Destroy(terrainScript.gameObject);
    }

    public override string ToString()
    {
        return string.Format("[Tile {0}]", tileCoord);
    }
}
