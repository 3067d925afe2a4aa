using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Analytics;

public class Animal : LivingThing
{
    public const int MAX_BOARS = 3;
    private const int BOAR_BITE_BASE_CHANCE = 5; // boar-bite chance is (x% + number of animals killed by the player) (not a great formula, I know)
    private const int MOVE_DELAY = 5;            // how many seconds after the boar is done with one path before looking for a new one (this is on top of the move duration, which is itself semi-random)
    private const float NORMAL_SPEED = 1f;
    private const float SCARED_SPEED = 10f;

    public Type type;
    public AudioSource idleSound;   // a sound made periodically when the boar is standing still (pretty rare)
    public DieSound dieSound;
    public AudioSource scareSound;  // sound made when the boar gets spooked

    [HideInInspector] public Mood mood;
    [HideInInspector] public Tile adjacentTrapTile;     // set if this animal is immediately next to a trap (i.e. it should die soon)

    private GameTimer moveTimer;

    // create a new animal instance at a random grass tile
    public static void populateAnimals(GameObject template)
    {
        // Iterates the respawn queue by index because due entries are removed in place; the i--
        // keeps the next entry from being skipped. Entries whose day has not come stay queued for
        // a later call.
        for (int i=0; i < spawnDays.Count; i++)
        {
            Type type = spawnDays[i].Key;
            int day = spawnDays[i].Value;
            if (InGame.instance.day >= day)
            {
                populateAnimal(type, template);
                // Removed only after a spawn attempt, so a boar that finds no grass tile is still
                // dropped from the queue and will not be retried.
                spawnDays.RemoveAt(i);
                i--;
            }
        }
    }

    public static void populateAnimal(Type type, GameObject template)
    {
        // Gives up after 101 attempts rather than looping forever when no empty grass tile lies at
        // least 6 tiles from the player.
        int tries = 0;
        Tile randomTile = null;
        do
        {
            if (tries > 100)
            {
                Debug.LogWarning("Couldn't find a grass tile for an animal at least 6 away from the player after 100 tries.");
                return;
            }

            tries++;
            randomTile = Tile.randomEmptyTile(TileTerrain.GRASS);
        } while (randomTile == null || randomTile.distanceToTile(InGame.instance.player.tile) < 6);

        create(template, randomTile.tileCoord.x, randomTile.tileCoord.y, type);
    }

    /// <summary>
    /// Passing instanceId -1 assigns the lowest id not already used; load passes the saved id so
    /// saved rows keep their identity.
    /// </summary>
    public static void create(GameObject template, int tileX, int tileY, Type type, int instanceId = -1)
    {
        if (instanceId == -1)
        {
            instanceId = nextInstanceId;
        }

        GameObject instance = Instantiate(template);
        instance.transform.SetParent(InGame.instance.scrollingParent);
        instance.transform.localScale = Vector3.one;
        instance.SetActive(true);

        Animal animal = instance.GetComponent<Animal>();
        animal.instanceId = instanceId;
        animal.type = type;
        // Direction 3 is only a starting facing; the first path step overwrites it.
        animal.moveDir = (int)Direction.SOUTHEAST;
        animal.walkSpeed = NORMAL_SPEED;
        animal.mood = Mood.NORMAL;
        animal.tilePosition = new Vector2int(tileX, tileY);

        // Registers the new boar on its tile so tile.animal points back to it before it is added
        // to the list.
        bool didTileChange = false;
        animal.updateTiles(ref didTileChange);

        Animal.all.Add(animal);
    }

    private PlayerCharacter player
    {
        get
        {
            return InGame.instance.player;
        }
    }

    /// <summary>
    /// Linear search for the smallest unused id, so ids freed by dead boars are reused. Cost grows
    /// with ids in use times boars, small at MAX_BOARS.
    /// </summary>
    static int nextInstanceId
    {
        get
        {
            for (int i = 0; i < 1000000; i++)
            {
                bool found = false;
                foreach (Animal anAnimal in all)
                {
                    if (anAnimal.instanceId == i) { found = true; break; }
                }

                if (!found)
                {
                    return i;
                }
            }

            Debug.LogError("Could not find an available Animal instanceID after 1,000,000 tries!!!!");
            return 0;
        }
    }

    public static void cancelMoveTimers()
    {
        foreach (Animal animal in all)
        {
            animal.resetMoveTimer();
        }
    }

    public static void updateAll()
    {
        // deliberately using a for-loop instead of a foreach since updating the item can cause the item to be deleted (and removed from the collection)
        for (int i = 0; i < all.Count; i++)
        {
            if (!all[i].update())
            {
                i--;    // decrement i since the animal was removed
            }
        }
    }

    void Awake()
    {
        resetMoveTimer();
    }

    /// <summary>
    /// Returns false only when the boar removed itself from Animal.all this frame; updateAll relies
    /// on that to adjust its index.
    /// </summary>
    public override bool update()
    {
        // Inactive boars, or customer-service mode, skip all movement and AI but still count as
        // alive.
        if (!gameObject.activeInHierarchy || Game.isCustomerService) { return true; }

        base.update();
        updateMovement();

        return updateAI();
    }

    bool updateAI()
    {
        Tile destinationTile = null;

        int tries = 0;

        int distanceToPlayer = tile.hexDistanceToTile(player.tile);

        // While the player has this boar selected, the player keeps facing it; selection is
        // dropped once the boar gets more than 6 tiles away.
        if (this == player.selectedAnimal) // pathfind to player and follow
        {
            player.moveDir = player.tile.directionTo(tile);

            if (distanceToPlayer > 6)
            {
                player.selectedAnimal = null;
                InGame.instance.setDestinationSprite(null);

                Message.show(Localize.text("Boar is out of range."));
            }
        }

        switch (mood)
        {
            case Mood.NORMAL:
                // Distance 0 means the boar stepped onto the player's tile and always bites for
                // -25; at distance 1 it reacts without biting here, and scare may still turn it
                // angry.
                if (tile != null && distanceToPlayer <= 1)
                {
                    if (distanceToPlayer == 0)
                    {
                        player.injury("Boar Bite", -25);
                        Sound.play("Boar Bite");
                    }

                    scare(distanceToPlayer > 0);
                    break;
                }

                // Look for adjacent traps. If found, die.
                Tile adjacentTrap = adjacentTrapTile;
                if (adjacentTrap != null)
                {
                    // Uses up the trap and removes the boar; returning false tells updateAll the
                    // boar is gone from the list.
                    adjacentTrap.obstacle.deplete(100);

                    kill(true);

                    if (adjacentTrap == player.lookTile)
                    {
                        InGame.instance.ui.refreshGroundIcons();
                    }

                    return false;
                }

                // A new path is chosen only when the boar is standing still and its move delay has
                // run out.
                if (isWalking || !moveTimer.isExpired)
                {
                    break;
                }

                // Look for a food tile (not water) within 6 tiles.
                var tilesInRange = tile.surroundingTilesInclusive(6);
                // Stops at the first food tile in iteration order, even if no path to it exists;
                // the walk then falls back to a random neighbour.
                foreach (var nearbyTile in tilesInRange)
                {
                    if (nearbyTile.hasFood() && nearbyTile.isSafeForAnimal)
                    {
                        var path = MovePath.find(tile, nearbyTile);
                        if (path != null)
                        {
                            destinationTile = path.nodes[0].tile;
                        }

                        break;
                    }
                }

                if (destinationTile == null)
                {
                    // Up to 20 random neighbours (directions 1 to 6) are tried; if none is safe
                    // the boar stays put until the next tick.
                    while (destinationTile == null && tries < 20)
                    {
                        int randomMove = Common.random(1, 6);
                        destinationTile = tile.adjacentTile(randomMove);
                        if (!destinationTile.isSafeForAnimal)
                        {
                            destinationTile = null;
                        }

                        tries++;
                    }
                }

                if (destinationTile != null)
                {
                    setNextMove(destinationTile);
                }

                break;

            case Mood.SCARED:
                break;

            case Mood.ANGRY:
                // Repaths whenever the player has moved off the path's destination tile, so the
                // charge keeps tracking the player.
                if (movePath == null || movePath.destTile != player.tile)
                {
                    findPathToPlayer();

                    if (movePath != null)
                    {
                        checkNextPathGoal();
                    }
                }
                break;
        }

        // About a 1 in 200 chance per update to play the idle sound, whatever the mood.
        if (UnityEngine.Random.Range(0, 200) == 0) { this.idleSound.Play(); }

        return true;
    }

    private void findPathToPlayer()
    {
        this.movePath = MovePath.find(this.tile, this.player.tile);
    }

    /// <summary>
    /// Chance to charge is BOAR_BITE_BASE_CHANCE plus total kills, in percent: after 10 kills, 5 +
    /// 10 = 15%. It reaches 100% at 95 kills.
    /// </summary>
    public void scare(bool canBite=true)
    {
        this.movePath = null;

        if (canBite && UnityEngine.Random.Range(0, 100) < BOAR_BITE_BASE_CHANCE + animalsKilled)
        {
            this.findPathToPlayer();

            if (movePath != null)
            {
                // Mood becomes ANGRY only if a path to the player exists; otherwise it stays as
                // before and no flight path is set.
                this.mood = Mood.ANGRY;
            }
        }
        else
        {
            // Flight picks a random safe tile, trying the farthest rings (radius 20) down to
            // radius 2, repeated up to 20 rounds, until one has a path.
            for (int round = 0; movePath == null && round < 20; round++ )
            {
                for (int radius = 20; radius > 1; radius--)
                {
                    List<Tile> safeTiles = this.tile.surroundingTiles(radius).Where(ringTile => ringTile.isSafeForAnimal).ToList();

                    if (safeTiles.Count == 0) { continue; }

                    Tile destinationTile = safeTiles[UnityEngine.Random.Range(0, safeTiles.Count)];
                    this.movePath = MovePath.find(this.tile, destinationTile, false, true);

                    if (movePath != null)
                    {
                        break;
                    }
                }
            }

            this.mood = Mood.SCARED;
        }

        Debug.LogFormat("Boar is {0}", this.mood);

        // Speed, sound and deselection apply only when a path was found.
        if (movePath != null)
        {
            this.walkSpeed = SCARED_SPEED;
            this.checkNextPathGoal();
            this.scareSound.Play();

            this.player.selectedAnimal = null;
            InGame.instance.setDestinationSprite(null);
        }

        // Only arrival calms a scared boar, so one that has no path and is not mid-step calms at
        // once.
        if (this.mood == Mood.SCARED && movePath == null && !isWalking)
        {
            this.mood = Mood.NORMAL;
        }
    }

    /// <summary>
    /// Only a bow kill drops a Dead Boar item; a trap kill leaves nothing.
    /// </summary>
    public void kill(bool isInTrap)
    {
        switch (type)
        {
            case Type.BOAR:
                if (!isInTrap) { Item.create(ItemType.find("Dead Boar"), this.tile); }
                break;
        }

        Debug.LogFormat("killed animal and set selected animal to null at tile {0}", this.tile.tileCoord);
        this.tile.animal = null;
        this.tile = null;
        this.player.selectedAnimal = null;
        InGame.instance.setDestinationSprite(null);
        // Removes the object from Animal.all; the fields below are still read afterwards within
        // this call.
        this.free();

        this.dieSound.play();

        animalsKilled += 1;

        string how = isInTrap ? "trap" : "bow";
        var customEvent = new Dictionary<string, object>();
        customEvent.Add("type", type.ToString());
        customEvent.Add("how", how);
        customEvent.Add("day", InGame.instance.day);
        customEvent.Add("totalKilled", animalsKilled);
        Analytics.CustomEvent("animalKilled", customEvent);

        // Respawn delay grows with total kills: the fifth kill on day 12 respawns on day 17.
        int respawnDay = InGame.instance.day + animalsKilled;
        UnityEngine.Debug.LogFormat("{0} died on day {1}. Will respawn on day {2}.", type, InGame.instance.day, respawnDay);
        spawnDays.Add(new KeyValuePair<Type, int>(this.type, respawnDay));
    }

    private void resetMoveTimer()
    {
        // At timeThrottle 0.5 the delay is exactly MOVE_DELAY; at 1.0 it doubles to 10.
        float gameSpeed = InGame.instance.timeThrottle / 0.5f;    // longer moveDelay if the game speed is lowered
        float moveDelay = gameSpeed * Animal.MOVE_DELAY;
        this.moveTimer = new GameTimer(moveDelay);
    }

    protected override void updateMovement()
    {
        // Still between tiles: keep stepping toward goal. Otherwise the boar has arrived and the
        // arrival logic below runs.
        if (position.x != goal.x || position.y != goal.y)
        {
            base.updateMovement();
        }
        else
        {
            bool moveAgain = false;

            // Animal has stepped onto a tile.

            if (isWalking)
            {
                // Drops the node just reached so nodes[0] is always the next tile to walk to.
                if (movePath != null && movePath.nodes.Count > 0)
                {
                    movePath.nodes.RemoveAt(0);
                }

                // Start next segment is there is one.
                moveAgain = checkNextPathGoal();
            }

            if (!moveAgain && isWalking)
            {
                stopAnimation(moveDir);
                isWalking = false;

                // If it's in a normal mood, then it hasn't stepped on these terrains, so it can eat the food on there.
                if (mood == Mood.NORMAL)
                {
                    eatTileFood();
                }

                this.mood = Mood.NORMAL;
                this.walkSpeed = NORMAL_SPEED;

                updateAdjacentTrapTile();

                resetMoveTimer();
            }
        }

        bool didTileChange = false;
        updateTiles(ref didTileChange);
    }

    /// <summary>
    /// Checks the next node in the path to determine if the animal can move ther (i.e. it's not out of the viewing area). Can set isWalking to false if we hit a snag.
    /// </summary>
    private bool checkNextPathGoal()
    {
        // Returns true only if a walk toward the next node started; an empty path or a tile with
        // no terrain movement clears movePath.
        if (movePath != null && movePath.nodes.Count > 0)
        {
            PathNode node = movePath.nodes[0];

            stopAnimation(moveDir);

            moveDir = tile.directionTo(node.tile);
            // directionTo returns 0 for the same tile; 0 would index flipbook -1.
            if (moveDir == (int)Direction.NONE) { moveDir = (int)Direction.NORTH; }  // Animal walks in direction 1 as default when it's idle and acts w/o moving. Can cause weirdness if it's suddenly told to move

            if (node.tile.getTerrainMovement(false, true) > 0f)
            {
                goal = node.tile.pixelCoord;
                startAnimation();
            }
            else
            {
                movePath = null;
                return false;
            }

            return true;
        }
        else
        {
            movePath = null;
        }

        return false;
    }

    protected override bool updateTiles(ref bool didTileChange)
    {
        Tile oldTile = tile;

        // Keeps tile.animal in step with the boar's tile: the old tile is cleared before the new
        // one is claimed.
        if (base.updateTiles(ref didTileChange))
        {
            // Update occupied tile.
            if (oldTile != null)
            {
                oldTile.animal = null;
            }
            tile.animal = this;
            return true;
        }

        return false;
    }

    private void updateAdjacentTrapTile()
    {
        ItemType obstacleType = null;
        Tile adjacentTile = null;

        switch (this.type)
        {
            case Type.BOAR:
                obstacleType = ItemType.find("Boar Trap");
                break;
        }

        // Checks directions 1 to 6; only the first trap matching this boar type is kept.
        for (int i = 1; i < 7; i++)
        {
            adjacentTile = tile.adjacentTile(i);
            if (adjacentTile.hasObstacle && adjacentTile.obstacle.type == obstacleType)
            {
                adjacentTrapTile = adjacentTile;
                // Found a trap adjacent to the animal, so it should die soon.
                return;
            }
        }

        adjacentTrapTile = null;
    }

    private void eatTileFood()
    {
        // Eaten items are removed from the container, so i-- re-reads the index that shifted down.
        for (int i = 0; i < tile.itemCount; i++)
        {
            Item item = tile.containerItems[i];

            // Has filling and isn't a product.
            if (item.type.filling != 0 && item.type.product == null)
            {
                item.free();
                i--;    // we removed the item, so to keep indexing correct, we need to decrement it.
            }
        }
    }

    private void setNextMove(Tile moveTile)
    {
        movePath = MovePath.find(tile, moveTile, false, false);
        if (movePath != null)
        {
            checkNextPathGoal();
        }

        resetMoveTimer();
    }

    public void free()
    {
        Destroy(this.gameObject);
        all.Remove(this);
    }

    public static void save()
    {
        Dictionary<string, object> json = new Dictionary<string, object>();

        var rows = new List<Dictionary<string, object>>();

        foreach (Animal anAnimal in Animal.all)
        {
            Dictionary<string, object> row;

            row = new Dictionary<string, object>();
            row.Add("InstanceId", anAnimal.instanceId);
            row.Add("Type", (int)anAnimal.type);
            row.Add("TileX", anAnimal.tilePosition.x);
            row.Add("TileY", anAnimal.tilePosition.y);
            rows.Add(row);
        }

        // Pending respawns go in the same rows with a SpawnDay field; live boar rows have none, so
        // load tells them apart by SpawnDay > 0.
        foreach (KeyValuePair<Type, int> pair in spawnDays)
        {
            Dictionary<string, object> row;

            row = new Dictionary<string, object>();
            row.Add("Type", (int)pair.Key);
            row.Add("SpawnDay", pair.Value);
            rows.Add(row);
        }

        json.Add("rows", rows);
        SaveDB.saveTable("Animal", InGame.instance.saveSlot, json);
    }

    public static void load()
    {
        var rows = SaveDB.getTable("Animal", InGame.instance.saveSlot);

        foreach (JSON row in rows)
        {
            Type animalType = (Type)row.getInt("Type");
            int spawnDay = row.getInt("SpawnDay");

            // these animals either weren't alive when the game was saved, or they were out of the camera's range. Either way,
            //  put the animal back on the list of animals to respawn
            if (spawnDay > 0)
            {
                spawnDays.Add(new KeyValuePair<Type, int>(animalType, spawnDay));
                continue;
            }

            int instanceId = row.getInt("InstanceId");
            int tileX = row.getInt("TileX");
            int tileY = row.getInt("TileY");

            // A coordinate of 0 is taken as a failed position; such a boar is queued for respawn
            // on day 0, which is due on the next populate.
            if (tileX == 0 || tileY == 0)   // tile couldn't be found when animals were loaded; this unfortunately means the animal isn't loaded (it'll respawn)
            {
                spawnDays.Add(new KeyValuePair<Type, int>(animalType, 0));
                continue;
            }

            GameObject animalTemplate = null;
            switch (animalType)
            {
                case Type.BOAR:
                    animalTemplate = InGame.instance.boarTemplate;
                    break;
            }

            if (animalTemplate != null)
            {
                create(animalTemplate, tileX, tileY, animalType, instanceId);
            }
        }
    }

    public static void cleanup()
    {
        // Frees from the front until empty because free removes from all.
        while (Animal.all.Count > 0)
        {
            Animal.all[0].free();
        }

        spawnDays.Clear();
        Animal.animalsKilled = 0;
    }

    public static int animalsKilled = 0;    // # of animals killed in game (all instances). Affects the crazy boar algorithm.
    public static List<Animal> all = new List<Animal>();
    public static List<KeyValuePair<Type, int>> spawnDays = new List<KeyValuePair<Type, int>>();  // animals that were killed (respawn the day this animal is on)


    [HideInInspector] public int instanceId = -1;

    public enum Type
    {
        BOAR,
    }

    public enum Mood
    {
        NORMAL,
        SCARED,
        ANGRY,
        EATING,
    }
}
