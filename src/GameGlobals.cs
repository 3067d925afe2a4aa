/*
 * Reads the saved global game state for one save slot from the first row of the "Globals" table
 * and turns it into typed fields. Missing columns fall back to defaults. A zero tile coordinate is
 * treated as a new game and gets starting position and full stats. Saves older than version 2.5
 * store timings as floats that are scaled by ten into integer time units.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameGlobals
{
    public long timestamp;
    public float saveVersion;
    public AvatarType avatarType;
    public int difficulty;
    public int rescuedDay;
    public int gameTime;
    public int day;
    public int hunger;
    public int thirst;
    public int health;
    public int starveCount;
    public Vector2int tile;
    public int moveDir;
    public int bowSkill;
    public int stormTime;
    public float stormLevel;
    public bool isStormReceding;
    public int nextStormTime;
    public int energyBarTime;
    
    public int creatingItemId;
    public int creatingItemBOM;
    public Vector2int creatingTile;
    public int creatingItemTime;
    
    public int animalsKilled;
    
    public JSON[] tasks;
    public bool isTutorialsEnabled;
    public string[] seenTutorials;
    
    /// <summary>
    /// Private, so load() is the only way to build one. Each column read supplies its own default
    /// when the value is absent.
    /// </summary>
    GameGlobals(JSON row)
    {
        timestamp = row.getLong("Timestamp", 0);
        avatarType = AvatarType.find(row.getInt("AvatarId", -1));
        saveVersion = row.getFloat("SaveVersion", 0f);
        difficulty = row.getInt("Difficulty", 0);
        rescuedDay = row.getInt("RescuedDay", 0);
        hunger = row.getInt("Hunger", 0);
        thirst = row.getInt("Thirst", 0);
        health = row.getInt("Health", 0);
        starveCount = row.getInt("StarveCount", 0);
        tile = new Vector2int(row.getInt("TileX", 0), row.getInt("TileY", 0));
        moveDir = row.getInt("MoveDir", 0);
        bowSkill = row.getInt("BowSkill", 0);
        stormLevel = row.getFloat("StormLevel", 0f);
        isStormReceding = row.getBool("StormReceding", false);
        animalsKilled = row.getInt("AnimalsKilled", 0);
        
        // A zero on either axis counts as an unset position. That also overwrites any hunger,
        // thirst and health read above with 100.
        if (tile.x == 0 || tile.y == 0) //Default for new games
        {
            tile = new Vector2int(30, 30);
            moveDir = 1;
            hunger = 100; //Starving early is dumb...
            thirst = 100;
            health = 100;
        }

        // Old saves stored these timings as floats, so GameTime 1.5 becomes 15 units here. From
        // version 2.5 on they are read as integers unchanged.
        if (saveVersion < 2.5f) //Time is now in minutes
        {
            gameTime = (int)(row.getFloat("GameTime", 0f) * 10f);
            stormTime = (int)(row.getFloat("StormTime", 0f) * 10f);
            nextStormTime = (int)(row.getFloat("NextStormTime", 0f) * 10f);
            energyBarTime = (int)(row.getFloat("EnergyBarTime", 0f) * 10f);
        }
        else
        {
            gameTime = row.getInt("GameTime", 0);
            stormTime = row.getInt("StormTime", 0);
            nextStormTime = row.getInt("NextStormTime", 0);
            energyBarTime = row.getInt("EnergyBarTime", 0);
        }
        
        // Rounds up, so gameTime 0 gives day 0, and any time from one unit up to exactly one day's
        // worth gives day 1.
        day = Mathf.CeilToInt(gameTime / (float)InGame.TIME_UNITS_PER_DAY);
        
        // -1 for the item id and the tile coordinates is the default meaning that nothing is being
        // created.
        creatingItemId = row.getInt("CreatingItemId", -1);
        creatingItemBOM = row.getInt("CreatingItemBOM", 0);
        creatingItemTime = row.getInt("CreatingItemTime", 0);
        creatingTile = new Vector2int(row.getInt("CreatingItemTileX", -1), row.getInt("CreatingItemTileY", -1));
        
        tasks = row.getJsonArray("Tasks");
        isTutorialsEnabled = row.getBool("IsTutorialsEnabled", false);
        seenTutorials = row.getStringArray("SeenTutorials");
    }
    
    /// <summary>
    /// Returns null when the slot has no Globals row, so callers must handle an empty slot. Only
    /// the first row is used when there are several.
    /// </summary>
    public static GameGlobals load(int slotNo)
    {
        List<JSON> rows = SaveDB.getTable("Globals", slotNo);
        
        if (rows.Count == 0)
        {
            return null;
        }
    
        return new GameGlobals(rows[0]);
    }
}
