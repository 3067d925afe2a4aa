/*
 * Simulates a small flock of seagulls that fly between random tiles, steer gradually toward their
 * goal, call out at random intervals, and fly off to a map corner at night or during storms.
 * populate creates the birds and stores them in the shared static list. updateAll steps each one
 * per frame. cleanup destroys them all. Each bird sets itself up lazily on its first update,
 * starting over a random empty deep-water tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class Seagull : MonoBehaviour
{
    const int SEAGULL_COUNT = 5;
    
    public Transform rotator;
    public Transform shadowRotator;
    public AudioSource audioSource;
    
    float angleToGoal;
    float diff;
    const float MAX_TURN_DEGREES = 1f;
    
    const float FLIGHT_SPEED = 100f;
    
    Tile goalTile;
    Vector3 goal;
    
    public static List<Seagull> all = new List<Seagull>();
    
    GameTimer soundTimer;
    SoundData soundData;
    
    /// <summary>
    /// Adds SEAGULL_COUNT new birds on every call without clearing the list, so cleanup should run
    /// before populating again.
    /// </summary>
    public static void populate(GameObject template, Transform parent)
    {
        for (int seagullIndex = 0; seagullIndex < SEAGULL_COUNT; seagullIndex++)
        {
            Seagull newSeagull = Common.instantiateWithComponent<Seagull>(template, parent);
            all.Add(newSeagull);
        }
    }
    
    public static void updateAll()
    {
        foreach (Seagull seagull in all)
        {
            seagull.update();
        }
    }
    
    bool isHideMode;
    
    bool isHideTime
    {
        get { return InGame.instance.isNight || InGame.instance.storm.level > 0; }
    }
    
    public void update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
    
        // First-update setup: place the bird on a random deep-water tile, pick a nearby goal, and
        // set the first call to play after 5 seconds.
        if (goalTile == null)
        {
            setGoalTile(Tile.randomEmptyTile(TileTerrain.DEEP_WATER));
            transform.localPosition = goal;
            chooseNewGoal();
            soundData = SoundData.find("Seagull");
            soundTimer = new GameTimer(5f);
        }
        
        if (isHideTime && !isHideMode)
        {
            Tile currentTile = Tile.getTileAtWorldPoint(transform.localPosition);
            
            if (currentTile == null)
            {
                currentTile = Tile.getAt(Random.Range(0, IslandGenerator.NUM_COLUMNS), Random.Range(0, IslandGenerator.NUM_ROWS));
            }

            // Rounds each coordinate to the nearer map edge, so the goal becomes the closest
            // corner. With N columns, a tile in the left half maps to column 0 and one in the
            // right half to column N-1.
            int safeX = Mathf.RoundToInt(currentTile.tileCoord.x / (float) IslandGenerator.NUM_COLUMNS) * (IslandGenerator.NUM_COLUMNS - 1);
            int safeY = Mathf.RoundToInt(currentTile.tileCoord.y / (float) IslandGenerator.NUM_ROWS) * (IslandGenerator.NUM_ROWS - 1);
            setGoalTile(Tile.getAt(safeX, safeY));
            isHideMode = true;
        }
        else if (!isHideTime && isHideMode)
        {
            // When hiding ends, the new goal is picked near the corner tile the bird was sent to.
            chooseNewGoal();
            isHideMode = false;
        }
        
        if (soundTimer.isExpired)
        {
            audioSource.clip = soundData.getClip().clip;
            audioSource.Play();
            // After the first call, later calls are spaced a random 3–6 seconds apart.
            soundTimer.startTimer(Random.Range(3f, 6f));
        }
        
        float angleY = rotator.localEulerAngles.y;
        angleToGoal = -Common.angleFromPoint(transform.localPosition, goal);
        
        if (angleToGoal < 0)
        {
            angleToGoal += 360f;
        }
        
        // Wraps the heading error into -180…180 so the bird turns the short way, e.g. goal 350°
        // and heading 10° gives -20 rather than 340.
        diff = angleToGoal - angleY;
        
        if (diff > 180)
        {
            diff -= 360;
        }
        else if (diff < -180)
        {
            diff += 360;
        }
        
        // Turns at twice the error per second, capped at 1 degree per frame before the game speed
        // is applied. An error of 90° at a 0.02 s frame gives 3.6, which is capped to 1.
        float turnAmount = diff * Time.deltaTime * 2;
        turnAmount = Mathf.Clamp(turnAmount, -MAX_TURN_DEGREES, MAX_TURN_DEGREES) * InGame.instance.speedMultiplier;
        float newAngleY = angleY + turnAmount;
        
        Common.setYRotation(rotator, newAngleY, Space.Self);
        Common.setYRotation(shadowRotator, newAngleY, Space.Self);
        
        // Moves along the shadow rotator's local right axis, flattened onto the map plane.
        Vector3 heading = shadowRotator.TransformPoint(Vector3.right * 1f) - transform.position;
        Vector3 step = heading.normalized * FLIGHT_SPEED * Time.deltaTime * 2f * InGame.instance.speedMultiplier;
        step.z = 0f;
        transform.Translate(step);
        
        // Within 300 pixels of the goal the bird picks a new one, except while hiding, when it
        // keeps circling the corner.
        if (Common.distance(transform.localPosition, goal) < 300f && !isHideMode)
        {
            chooseNewGoal();
        }
    }
    
    void chooseNewGoal()
    {
        // The next goal is a random tile among those returned within 30 of the current goal tile.
        List<Tile> nearTiles = goalTile.surroundingTiles(30);
        setGoalTile(nearTiles[Random.Range(0, nearTiles.Count)]);
    }
    
    void setGoalTile(Tile tile)
    {
        goalTile = tile;
        goal = new Vector3(goalTile.pixelCoord.x, goalTile.pixelCoord.y, 0f);
    }
    
    public static void cleanup()
    {
        // Destroys each bird's GameObject and empties the shared list.
        while (all.Count > 0)
        {
            Destroy(all[0].gameObject);
            all.RemoveAt(0);
        }
    }
}
