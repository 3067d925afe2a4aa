using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

/// <summary>
/// The map is a 64 by 64 grid of tiles.
/// </summary>
public static class Map
{
    public const int MAPWIDTH = 64;
    public const int MAPHEIGHT = 64;

    public const int WATER_BORDER = 10;
    private const int MINI_MAP_SIZE = 256;

    #region Optimize Tiles
    static int OPTIMIZE_TILES_LEFT = 8;
    static int OPTIMIZE_TILES_RIGHT = 8;
    static int OPTIMIZE_TILES_ABOVE = 11;
    static int OPTIMIZE_TILES_BELOW = 13;

    public static List<Tile> visibleTiles = new List<Tile>();

    static bool didInitialize = false;
    public static bool didOptimize = false;
    public static void optimizeTiles(Tile center)
    {
        // Get tile optimization offsets depending on the device.
        if (!didInitialize)
        {
            // Offsets are settled on the first call only. The widescreen adjustment adds on top of
            // any reduced small-device values.
            if (MobileDevice.isCrappy && MobileDevice.isSmall)
            {
                OPTIMIZE_TILES_LEFT = 4;
                OPTIMIZE_TILES_RIGHT = 3;
                OPTIMIZE_TILES_ABOVE = 5;
                OPTIMIZE_TILES_BELOW = 7;
            }

            if (MobileDevice.isWidescreen)
            {
                // For example, aspect 2.0 gives (2.0 - 1.59) / 0.35 ≈ 1.17, which ceils to 2 on
                // small screens, or 3.51 (ceils to 4) otherwise.
                float adjust = (MobileDevice.aspectRatio - 1.59f) / (0.35f);
                if (!MobileDevice.isSmall) 
                {
                    adjust *= 3;
                }
                int horizAdjust = Mathf.CeilToInt(adjust);

                OPTIMIZE_TILES_LEFT += horizAdjust;
                OPTIMIZE_TILES_RIGHT += horizAdjust;
            }

            didInitialize = true;
        }

        // Later calls only recheck bands three tiles wide at each edge of the window. These catch
        // tiles entering or leaving when the center moves by one tile.
        if (didOptimize)
        {
            // Taxicab method, from outside inward.
            int startX = center.tileCoord.x - OPTIMIZE_TILES_LEFT - 1;
            int startY = center.tileCoord.y - OPTIMIZE_TILES_BELOW + 2;
            int horizWidth = OPTIMIZE_TILES_LEFT + OPTIMIZE_TILES_RIGHT + 3;
            int verticalHeight = OPTIMIZE_TILES_ABOVE + OPTIMIZE_TILES_BELOW + 3;

            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y + OPTIMIZE_TILES_ABOVE + 1);
            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y + OPTIMIZE_TILES_ABOVE);
            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y + OPTIMIZE_TILES_ABOVE - 1);
            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y - OPTIMIZE_TILES_BELOW + 1);
            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y - OPTIMIZE_TILES_BELOW);
            checkTileOptimizeRow(center, startX, horizWidth, center.tileCoord.y - OPTIMIZE_TILES_BELOW - 1);

            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x - OPTIMIZE_TILES_LEFT - 1);
            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x - OPTIMIZE_TILES_LEFT);
            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x - OPTIMIZE_TILES_LEFT + 1);
            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x + OPTIMIZE_TILES_RIGHT - 1);
            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x + OPTIMIZE_TILES_RIGHT);
            checkTileOptimizeColumn(center, startY, verticalHeight, center.tileCoord.x + OPTIMIZE_TILES_RIGHT + 1);
        }
        // This is the first time around, so run it all.
        else
        {
            for (int y = 0; y < MAPHEIGHT; y++)
            {
                for (int x = 0; x < MAPWIDTH; x++)
                {
                    checkTileOptimize(x, y, center);
                }
            }

            didOptimize = true;
        }
    }

    static void checkTileOptimizeRow(Tile center, int startX, int width, int y)
    {
        // Inclusive at both ends, so a row covers width + 1 tiles.
        for (int x = startX; x <= (startX + width); x++)
        {
            checkTileOptimize(x, y, center);
        }
    }

    static void checkTileOptimizeColumn(Tile center, int startY, int height, int x)
    {
        for (int y = startY; y <= (startY + height); y++)
        {
            checkTileOptimize(x, y, center);
        }
    }

    static void checkTileOptimize(int x, int y, Tile center)
    {
        Tile tile = Tile.getAt(x, y);
        
        // Coordinates off the map are skipped.
        if (tile == null) 
        {
            return;
        }

        // Check all 4 parameters separately so we can jump out.
        if (tile.tileCoord.x < center.tileCoord.x - OPTIMIZE_TILES_LEFT || tile.tileCoord.x > center.tileCoord.x + OPTIMIZE_TILES_RIGHT || tile.tileCoord.y < center.tileCoord.y - OPTIMIZE_TILES_BELOW || tile.tileCoord.y > center.tileCoord.y + OPTIMIZE_TILES_ABOVE)
        {
            if (tile.gameObject.activeSelf)
            {
                tile.gameObject.SetActive(false);
            }
            // visibleTiles mirrors the active tiles. It is the list updateTileTerrain iterates.
            visibleTiles.Remove(tile);
        }
        else
        {
            if (!tile.gameObject.activeSelf)
            {
                tile.gameObject.SetActive(true);
            }

            if (visibleTiles.IndexOf(tile) == -1)
            {
                visibleTiles.Add(tile);
            }
        }
    }

    #endregion

    #region Update Tiles
    public static void updateTileTerrain()
    {
        foreach (Tile tile in visibleTiles)
        {
            if (tile.terrainScript != null)
            {
                tile.terrainScript.update();
            }
            if (tile.hasObstacle)
            {
                tile.obstacle.tileObject.update();
            }
        }
    }

    const int MIN_GROW_CHANCE = 75;
    const int MAX_GROW_CHANCE = 200; 
    const int MAIN_GROW_CHANCE = 150;
    const int SECONDARY_GROW_CHANCE = 100;
    const int BEACH_DEPTH = 1;

    static List<int> getGrowChances(int chanceCount)
    {
        int totalGrowChance = 0;
        List<int> growChances = new List<int>();

        // The cast happens before the multiply: Lerp(75, 200, 0.35) = 118.75 becomes 118, times 5
        // chances = 590.
        int minTotalGrowChance = (int)Mathf.Lerp(MIN_GROW_CHANCE, MAX_GROW_CHANCE, 0.35f) * chanceCount;

        // The whole set is rerolled until its total reaches the minimum.
        do
        {
            growChances.Clear();
            totalGrowChance = 0;
            for (int i = 0; i < chanceCount; i++)
            {
                int growChance = Common.random(MIN_GROW_CHANCE, MAX_GROW_CHANCE);
                growChances.Add(growChance);
                totalGrowChance += growChance;
            }
        } while (totalGrowChance < minTotalGrowChance);

        return growChances;
    }

    static int getRandomGrowPosition(float center)
    {
        // Center fraction ±0.08 of 64 tiles: 0.35 yields tiles 17 to 28, and 0.65 yields 36 to 47.
        return Mathf.RoundToInt(Random.Range(center - 0.08f, center + 0.08f) * 64);        
    }

    public static void createMap(RenderTexture miniMapRenderTexture, RawImage miniMap)
    {
        // The map generation is a bit unreliable, so lets do it a few times until we can verify it's good.
        int i;
        // Up to three tries. i ends as the try that passed, or 3.
        for (i = 1; i < 4; i++)
        {
            Random.InitState(Random.Range(0, 1000000));

            // Get our grow chances.
            List<int> growChances = getGrowChances(5);

            // Grow our map.
            mapGrowPoint(new Vector2int(32, 32), growChances[0]);

            // Now lets grow a few more main points to ensure more land.
            mapGrowPoint(new Vector2int(getRandomGrowPosition(0.35f), getRandomGrowPosition(0.35f)), growChances[1]);
            mapGrowPoint(new Vector2int(getRandomGrowPosition(0.65f), getRandomGrowPosition(0.35f)), growChances[2]);
            mapGrowPoint(new Vector2int(getRandomGrowPosition(0.35f), getRandomGrowPosition(0.65f)), growChances[3]);
            mapGrowPoint(new Vector2int(getRandomGrowPosition(0.65f), getRandomGrowPosition(0.65f)), growChances[4]);

            // Now lets go through the map and replace all but the main terrain with random terrain.
            makeTerrain(TileTerrain.SAND, 5, 60);
            makeTerrain(TileTerrain.THICK_GRASS, 5, 80);
            makeTerrain(TileTerrain.DIRT, 5, 80);

            // Now set our coastline and sandy beaches.
            makeCoastLine();

            // Now lets verify there is only one landmass.
            int landmassCount = 0;
            // Each walkable tile still without a cluster number starts a new cluster. A count of 1
            // means a single connected landmass.
            foreach (Tile tile in Tile.all)
            {
                // Does this tile need to be grown?
                if (tile.isWalkable && tile.clusterNo == -1)
                {
                    tile.setClusterId(landmassCount++);
                }
            }

            if (landmassCount == 1)
            {
                break;
            }

            Debug.LogWarningFormat("Detected {0} clusters on the map.", landmassCount);


            // Otherwise reset the map and try again; the last try's map is kept.
            if (i == 3)
            {
                break;
            }
            // Every tile returns to deep water with no cluster before the next try.
            foreach (Tile tile in Tile.all)
            {
                tile.terrain = TileTerrain.DEEP_WATER;
                tile.clusterNo = -1;
            }            
        }

        Debug.LogFormat("Did {0} tries at making a map.", i);

        // Now lets create our random items and save our map.
        Dictionary<string, object> mapTable = new Dictionary<string, object>();
        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        for (int y = 0; y < MAPHEIGHT; y++)
        {
            StringBuilder terrainDigits = new StringBuilder();
            for (int x = 0; x < MAPWIDTH; x++)
            {
                Tile tile = Tile.getAt(x, y);

                // Leave the area near the center free of items.
                if (x > 27 && x < 31 && y > 27 && y < 31)
                {
                }
                // Else, add a random item to our map.
                else
                {
                    tile.createRandomItem();    
                }

                // One character per tile, which load parses as a single digit. TileTerrain values
                // must therefore stay within 0 to 9.
                terrainDigits.Append(string.Format("{0}",(int)tile.terrain));
            }

            Dictionary<string, object> row = new Dictionary<string, object>();
            row.Add("RowNo", y);
            row.Add("MapRow", terrainDigits.ToString());
            rows.Add(row);
        }

        mapTable.Add("rows", rows);
        SaveDB.saveTable("Map", InGame.instance.saveSlot, mapTable);

        // Make sure the beach and ocean are recorded.
        setMainOceanAndBeach();

        // Add our lemon trees to the map.
        ItemType lemonTree = ItemType.find("Lemon Tree");
        for (int planted = 0; planted < 3; planted++)
        {
            Item.createItemOnRandomTile(lemonTree);
        }
        
        // Add our berry bushes to the map.
        Item.createItemOnRandomTile(ItemType.find("Ripe Berry Bush"));
    }

    public static void load()
    {
        List<JSON> rows = SaveDB.getTable("Map", InGame.instance.saveSlot);
        foreach (JSON row in rows)
        {
            string mapRow = row.getString("MapRow", string.Empty, true);
            int rowNo = row.getInt("RowNo", -1);

            for (int i = 0; i < mapRow.Length; i++)
            {
                // The character index is the x coordinate. A row missing RowNo is created at y =
                // -1.
                int terrain = int.Parse(mapRow.Substring(i, 1));

                Tile.create(i, rowNo, (TileTerrain) terrain);
            }
        }

        // Ensure our two sand areas are persistent in case of item timings.
        setMainOceanAndBeach();
    }

    /// <summary>
    /// This function exists because of terrain effects. Oddly for things we see & do with our eyes, we've got to run a function at app runtime to determine this even though we're going to save it.
    /// </summary>
    public static void setMainOceanAndBeach()
    {
        // Two full passes: every tile's main-beach flag is set before any main-ocean flag.
        foreach (Tile tile in Tile.all)
        {
            tile.setIsMainBeach();
        }

        foreach (Tile tile in Tile.all)
        {
            tile.setIsMainOcean();
        }
    }

    static bool isValidLandTile(Vector2int point)
    {
        // Don't let the landmass be near the map edges.
        if (point.y <= WATER_BORDER || point.y > MAPHEIGHT - WATER_BORDER   
            ||
            point.x <= WATER_BORDER || point.x > MAPWIDTH - WATER_BORDER)
        {
            return false;
        }
        return true;
    }

    static void makeCoastLine()
    {
        // First, get all ocean areas and replace them with shallow water if they're within 2 tiles of land.
        for (int y = 0; y < MAPHEIGHT; y++)
        {
            for (int x = 0; x < MAPWIDTH; x++)
            {
                Tile tile = Tile.getAt(x, y);
                // The shallow-water pass runs first. The beach pass then reads the terrain it
                // left.
                if (tile.isWaterWithinRangeOfLand(2, false))
                {
                    tile.terrain = TileTerrain.SHALLOW_WATER;
                    
                    // Store our water tile in the rendered tiles so it shows.
                    if (visibleTiles.IndexOf(tile) == -1)
                    {
                        visibleTiles.Add(tile);
                    }
                }
            }
        }

        // Now add a smalll beach by setting water within 1 tile of land to sand.
        for (int y = 0; y < MAPHEIGHT; y++)
        {
            for (int x = 0; x < MAPWIDTH; x++)
            {
                Tile tile = Tile.getAt(x, y);
                if (tile.isWaterWithinRangeOfLand(1, true))
                {
                    tile.terrain = TileTerrain.SAND;
                }
            }
        }
    }

    static void makeTerrain(TileTerrain terrain, int frequency, int growChance)
    {
        for (int i = 0; i < frequency; i++)
        {
            Tile tile = Tile.randomEmptyTile(TileTerrain.GRASS);
            terrainGrowPoint(terrain, tile.tileCoord, growChance);
        }
    }

    /// <summary>
    /// Each recursion lowers the chance by WATER_BORDER (10). A neighbour grows when
    /// Random.Range(0, 100) &lt; chance, so 150 spreads with certainty for six steps. Depth is at
    /// most 20, since the maximum chance is 200.
    /// </summary>
    static void mapGrowPoint(Vector2int point, int growChance)
    {
        Tile tile = Tile.getAt(point);
        tile.terrain = TileTerrain.GRASS;

        Vector2int tempPoint;
        for (int y = point.y - 1; y < point.y + 2; y++)
        {
            for (int x = point.x - 1; x < point.x + 2; x++)
            {
                tempPoint = new Vector2int(x, y);
                // Check if we've declared a land tile yet and also our chance.
                if (Tile.getAt(x, y).terrain != TileTerrain.GRASS && Random.Range(0, SECONDARY_GROW_CHANCE) < growChance && isValidLandTile(tempPoint) && Tile.hexDistanceBetweenPoints(point, new Vector2int(x, y), false) == 1)
                {
                    mapGrowPoint(tempPoint, growChance - WATER_BORDER);
                }
            }
        }
    }

    static void terrainGrowPoint(TileTerrain terrain, Vector2int point, int growChance)
    {
        Tile tile = Tile.getAt(point);
        tile.terrain = terrain;

        // Check all tiles around the current point.
        Vector2int tempPoint;
        for (int y = point.y - 1; y < point.y + 2; y++)
        {
            for (int x = point.x - 1; x < point.x + 2; x++)
            {
                tempPoint = new Vector2int(x, y);
                
                tile = Tile.getAt(x, y);

                // Ignore it if its an invalid tile.
                if (tile.isDry && tile.terrain != terrain && Random.Range(0, SECONDARY_GROW_CHANCE) < growChance && isValidLandTile(tempPoint) && Tile.hexDistanceBetweenPoints(point, new Vector2int(x, y), false) == 1)
                {
                    terrainGrowPoint(terrain, tempPoint, growChance - WATER_BORDER);
                }
            }
        }
    }
    #endregion

    public static void cleanup()
    {
        // The next optimizeTiles does a full pass. The device offsets are not recomputed.
        didOptimize = false;
        visibleTiles.Clear();     
    }
}
