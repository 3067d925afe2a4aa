/*
 * Drives the player character: path-following movement, footstep and water sounds, needs
 * (nutrition, hydration, health), sleeping, hunting readiness and inventory searches. setGoal
 * builds a MovePath, and checkNextPathGoal turns its first node into a pixel goal and a walk
 * speed. updateMovement advances toward that goal, pops nodes as each is reached, and refreshes
 * the map, UI and crafting list when the tile changes. passTime is driven by game time and applies
 * hunger and starvation ticks. sleepCoroutine fast-forwards eight game hours while healing. Much
 * of the behaviour reads and writes shared state on InGame.instance and its UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCharacter : LivingThing
{
    /// <summary>
    /// Base walking speed in pixels per time unit; energetic walking is 1.5 times this, and ripple
    /// spacing and speed scaling are measured against it.
    /// </summary>
    public const float FULLWALKSPEED = 4f;
    /// <summary>
    /// Base number of game-time units between hunger ticks, stretched by the avatar's appetite in
    /// passTime.
    /// </summary>
    const int HUNGER_TICK_FREQUENCY = 12;
    /// <summary>
    /// Game-time units between starvation checks; two checks at zero nutrition cost one health.
    /// </summary>
    const int STARVE_TICK_FREQUENCY = 30;
    const int HOURS_TO_SLEEP = 8;
    const float WATER_RIPPLE_FREQUENCY = 0.2f;
    
	public ThoughtBubble thoughtBubble;
    public SpriteRenderer energyIndicator;
    public WorldLight torchLight;
    public GameObject waterRipplePrefab;
    
    /// <summary>
    /// The need values below are runtime-only and kept out of Unity serialization; init fills them
    /// for new games.
    /// </summary>
    [System.NonSerialized]
    public int nutrition;
    
    [System.NonSerialized]
    public int hydration;
    
    [System.NonSerialized]
    public int health;
    
    [System.NonSerialized]
    public int starveCount;
    
    [System.NonSerialized]
    public int bowSkill;
    
    [System.NonSerialized]
    public bool canHunt;
    
	[System.NonSerialized]
    public Item facingItem;
    
    public bool isSleeping { get; private set; }
    
    public override bool isPlayer
    {
        get { return true; }
    }
    
    protected override float animSpeedMultiplier
    {
        get { return avatarType.animSpeedMultiplier; }
    }
    
    private Vector3 startPoint;
    private Vector3 destinationPoint;
    private float totalDistance;
    private float lastRippleTime;
    
    /// <summary>
    /// Setting the target animal re-evaluates canHunt, which also updates the bow UI.
    /// </summary>
    public Animal selectedAnimal
    {
        get { return _selectedAnimal; }
        set
        {
            _selectedAnimal = value;
            updateCanHunt();
        }
    }
    
    /// <summary>
    /// Changing the avatar re-skins every walking flipbook, on land and in water, with the avatar's
    /// sprite indexer.
    /// </summary>
    public AvatarType avatarType
    {
        get { return _avatarType; }
        set
        {
            _avatarType = value;
            foreach (FlipBook fb in walkingFlipBook)
            {
                fb.spriteIndexer = _avatarType.frameSpriteIndexer;
            }
        
            foreach (FlipBook fb in walkingWaterFlipBook)
            {
                fb.spriteIndexer = _avatarType.frameSpriteIndexer;
            }
        }
    }
    
    private Animal _selectedAnimal;
    private AvatarType _avatarType;
	
    /// <summary>
    /// In load mode the stat fields are left as they were already assigned; only new games reset
    /// them to full with bow skill 5. It then places the player, refreshes the surrounding tiles,
    /// the minimap dot and the UI, and hides the torch light.
    /// </summary>
    public void init(Vector2int initialTilePosition, bool isLoadMode)
    {
        facingItem = null;
        
        if (!isLoadMode)
        {
            nutrition = 100;
            hydration = 100;
            health = 100;
            starveCount = 0;
            bowSkill = 5;
        }
        
        tilePosition = initialTilePosition;
        
        bool didTravel = false;
        // Only the tile-refresh side effects matter on init; whether the player travelled is
        // ignored.
        updateTiles(ref didTravel);
        Map.optimizeTiles(tile);
        
        energyIndicator.gameObject.SetActive(isEnergetic);
        
        InGame.instance.ui.setPlayerLocationDot(tile);
        InGame.instance.ui.updateBowSkillLabel();
        thoughtBubble.init();
        lastRippleTime = 0f;
        torchLight.gameObject.SetActive(false);
        
        if (lookTile.hasObstacle)
        {
            InGame.instance.setDestinationSprite(lookTile);
        }
    }
    
    /// <summary>
    /// Always returns true. It skips everything while the game is not in progress.
    /// </summary>
    public override bool update()
    {
        if (!InGame.instance.isInProgress)
        {
            return true;
        }
        
        base.update();
        
        if (selectedAnimal != null && canHunt)
        {
            // After the base update picks the animation frame, this replaces it with the
            // flipbook's special frame whenever an animal is targeted and hunting is possible.
            spriteRenderer.sprite = currentFlipBook.spriteIndexer.getSprite(currentFlipBook.specialFrame);
        }
        
        updateMovement();
        updateMovementSound();
        
        thoughtBubble.determineThoughtBubble();
        
        if (energyIndicator.gameObject.activeSelf)
        {
            // Pulses the energy indicator's scale between 0.75 and 1.0 while it is visible.
            energyIndicator.transform.localScale = Vector3.one * Common.pulsateBetween(0.75f, 1.0f, 5f, 0f);
        }
        
        return true;
    }
    
    protected override void updateMovement()
    {
        // Hides the indicator once the energy effect expires; init is the only shown place that
        // turns it on.
        if (energyIndicator.gameObject.activeSelf && !isEnergetic)
        {
            energyIndicator.gameObject.SetActive(false);
        }
        
        // While the pixel position differs from the goal, the base class moves toward it. Once
        // they match, the next path node is taken or walking stops.
        if (position.x != goal.x || position.y != goal.y)
        {
            base.updateMovement();
            
            if (!tile.isDry)
            {
                // Ripples are spaced in real time and inversely to speed. At walkSpeed 2 the gap
                // is 0.2 × 4 / 2 = 0.4 seconds; at full speed 4 it is 0.2 seconds.
                float rippleFrequency = WATER_RIPPLE_FREQUENCY * (FULLWALKSPEED / walkSpeed);
                
                if (Time.realtimeSinceStartup - lastRippleTime >= rippleFrequency)
                {
                    GameObject ripple = Instantiate(waterRipplePrefab, Game.instance.inGame.scrollingParent);
                    ripple.transform.localPosition = new Vector3(position.x, position.y, tile.spriteDepth) + (Vector3.up * 40f);
                    lastRippleTime = Time.realtimeSinceStartup;
                }
            }
        }
        else
        {
            bool hasNextGoal = false;
            
            if (isWalking && movePath != null)
            {
                if (movePath.nodes.Count > 0)
                {
                    // The node just reached is removed so that checkNextPathGoal sees the
                    // following node at index 0.
                    movePath.nodes.RemoveAt(0);
                }
            
                hasNextGoal = checkNextPathGoal();
            }
            
            if (!hasNextGoal)
            {
                // Arrival work runs only on the frame walking ends: stop the animation, rebuild
                // possible crafts, show the walking UI again, and mark the destination obstacle if
                // one is faced.
                if (isWalking)
                {
                    stopAnimation(moveDir);
                    
                    InGame.instance.createList.makePossibleBOMList();
                    Game.instance.StartCoroutine(InGame.instance.ui.setWalkingVisibility(true));
                    
                    if (lookTile.hasObstacle)
                    {
                        InGame.instance.setDestinationSprite(lookTile);
                        addLookTileObstacleToMap();
                    }
                    else
                    {
                        InGame.instance.setDestinationSprite(null);
                    }
                }

                isWalking = false;
            }
        }
        
        bool didTravel = false;
        
        // updateTiles reports whether the occupied or facing tiles changed, and sets didTravel
        // when the player moved onto a new tile.
        if (updateTiles(ref didTravel))
        {
            if (didTravel)
            {
                Map.optimizeTiles(tile);
                InGame.instance.ui.setPlayerLocationDot(tile);

                // Jellyfish attack!
                if (tile.isMainOcean && Common.random(0, 99) < 3)
                {
                    injury("Jellyfish Sting", -10);
                }
            }
            else if (!isWalking)
            {
                InGame.instance.createList.makePossibleBOMList();
                if (lookTile.hasObstacle)
                {
                    InGame.instance.setDestinationSprite(lookTile);
                }
                else
                {
                    InGame.instance.setDestinationSprite(null);
                }
            }
            
            addLookTileObstacleToMap();
            InGame.instance.ui.refreshGroundIcons();
        }
    }
    
    bool lastIsWalking = false;
    Tile lastTile;
    
    /// <summary>
    /// Starts a footstep loop when walking begins or the terrain changes, and plays a stop sound
    /// when walking ends. lastIsWalking and lastTile hold the previous frame's state for these
    /// comparisons.
    /// </summary>
    void updateMovementSound()
    {
        if (isWalking)
        {
            if (!lastIsWalking || tile.terrain != lastTile.terrain)
            {
                if (tile.terrain != lastTile.terrain && lastTile.terrain == TileTerrain.SHALLOW_WATER)
                {
                    Sound.play("Water Exit");
                }
            
                string soundName = string.Empty;
                
                switch (tile.terrain)
                {
                    case TileTerrain.GRASS:
                    case TileTerrain.THICK_GRASS:
                    case TileTerrain.SAND:
                    case TileTerrain.DIRT:
                        // Picks the land footstep by speed. For example, a 100% walk-speed avatar
                        // at health 50 walks 4 × 50/75 ≈ 2.67, which falls in the "Land Walk
                        // Slower" band.
                        if (walkSpeed >= 3.4f)
                        {
                            soundName = "Land Walk";
                        }
                        else if (walkSpeed >= 2.6f)
                        {
                            soundName = "Land Walk Slower";
                        }
                        else if (walkSpeed >= 1.8f)
                        {
                            soundName = "Land Walk Slowest";
                        }
                        else
                        {
                            soundName = "Land Walk Slowestest";
                        }
                    break;
                    case TileTerrain.SHALLOW_WATER:
                        soundName = "Water Walk";
                        Sound.play("Water Enter");
                        
                    break;
                    // Deep water leaves soundName empty, so the play call below gets an empty
                    // name.
                    case TileTerrain.DEEP_WATER: //Swimming
                    break;
                }
                
                Sound.play(soundName);
            }
        }
        else if (!isWalking && lastIsWalking)
        {
            if (tile.terrain == TileTerrain.SHALLOW_WATER)
            {
                Sound.play("Water Exit");
            }
            else
            {
                Sound.play("Land Walk Stop");
            }
        }
        
        lastIsWalking = isWalking;
        lastTile = tile;
    }
    
    public void addLookTileObstacleToMap()
    {
        if (lookTile.hasObstacle && !lookTile.obstacle.isDiscovered)
        {
            lookTile.obstacle.isDiscovered = true;
            lookTile.obstacle.addToMiniMap();
        }
    }
    
    public void adjustThirst(int amount)
    {
        // Hydration and nutrition stay within 0–100.
        hydration = Mathf.Clamp(hydration + amount, 0, 100);
    }

    public void adjustHunger(int amount)
    {
        nutrition = Mathf.Clamp(nutrition + amount, 0, 100);
    }

    public void adjustHealth(int amount)
    {
        // Health is clamped to a minimum of 1, so these adjustments never reduce it to zero.
        health = Mathf.Clamp(health + amount, 1, 100);
        InGame.instance.ui.checkForLowHealthNotice();
    }

    public void injury(string text, int amount)
    {
        // Scales the damage by the avatar's injury percentage. With injuryEffects 150 and amount
        // -10, the result is round(0.01 × 150 × -10) = -15.
        amount = Mathf.RoundToInt(0.01f * avatarType.injuryEffects * amount);
        string message = Localize.text("Injury! {0}", Localize.text(text));
        Message.show(message);
        adjustHealth(amount);
        Sound.play(avatarType.injurySound);
        ServerLog.log(message, false);
    }
    
    public void adjustBowSkill(int amount)
    {
        bowSkill += amount;
        InGame.instance.ui.updateBowSkillLabel();
    }
    
	public void passTime()
	{
        if (Game.isCustomerService)
        {
            return;
        }
	    
	    // A lower appetite lengthens the interval. Appetite 100 gives 12, and appetite 50 gives 12
	    // + round(0.5 × 12) = 18 units between hunger ticks.
	    int hungerTickTime = HUNGER_TICK_FREQUENCY + Mathf.RoundToInt(0.01f * (100 - avatarType.appetite) * HUNGER_TICK_FREQUENCY);

	    // Ticks fire only when gameTime lands exactly on a multiple, so this has to be called once
	    // for every game-time unit.
	    if (InGame.instance.gameTime % hungerTickTime == 0)
	    {
	        tickHunger();
	    }
	    
	    if (InGame.instance.gameTime % STARVE_TICK_FREQUENCY == 0)
	    {
	        tickStarve();
	    }
	}
	
	public void tickHunger()
	{
	    adjustHunger(-1);
	    
	    // Only a storm at exactly full level raises hydration (+5); at any other level it drops by
	    // 1.
	    if (InGame.instance.storm.level == 1f)
        {
            adjustThirst(5);
        }
        else
        {
            adjustThirst(-1);
        }
	}
	
	public void tickStarve()
	{
       // Hydration at zero costs 1 health on every check. Zero nutrition costs 1 health every
       // second check, because starveCount resets at 2.
       if (nutrition == 0)
       {
           starveCount += 1;
       }
       
       if (starveCount == 2)
       {
           adjustHealth(-1);
           starveCount = 0;
       }
        if (hydration == 0)
        {
            adjustHealth(-1);
        }
	}
	
	public void sleep(bool isInHut = false)
	{
	    Game.instance.StartCoroutine(sleepCoroutine(isInHut));
	}
	
	/// <summary>
	/// Sleeps for eight game hours paced in real time. The meter length is the real-time equivalent
	/// of 480 minutes, and each unpaused frame advances game time until it matches the fraction of
	/// the meter elapsed. The fire and shelter bonuses are captured once at the start.
	/// </summary>
	IEnumerator sleepCoroutine(bool isInHut)
	{
	    isSleeping = true;
	    int day = InGame.instance.day;
	    SleepDialog.showDialog(isInHut);
	    // Waits one frame after opening the dialog before changing the time throttle and
	    // cancelling animal move timers.
	    yield return null;
	    InGame.instance.timeThrottle = 0.010416667f;
        Animal.cancelMoveTimers();
	    float minutesToSleep = HOURS_TO_SLEEP * 60f;
	    float meterTime = InGame.instance.getRealtimeSecondsFromGameTime(minutesToSleep);
	    bool nearFire = isNearFire;
        bool nearShelter = isNearShelter;
	    float elapsed = 0f;
	    float percentDone = 0f;
	    int passedGameTime = 0;
	    
	    do
	    {
	        yield return null;
	        
	        if (!Game.instance.isPaused)
	        {
    	        elapsed += Time.deltaTime;
    	        percentDone = Mathf.Clamp01(elapsed / meterTime);
    	        // For example, at 25% of meterTime newGameTime is 120, so the inner loop catches
    	        // up by incrementing game time minute by minute until 120 minutes have passed.
    	        int newGameTime = Mathf.RoundToInt(percentDone * minutesToSleep);
    	        
                while (passedGameTime < newGameTime)
                {
                    InGame.instance.incrementGameTime();

                    // Fires on minutes 60, 120, … 480, so there are eight chances to heal, and
                    // only while nutrition is above zero. In a hut each one heals 4. Outdoors next
                    // to both a fire and a shelter each heals 3, or 24 over the whole sleep.
                    if ((passedGameTime + 1) % 60 == 0 && nutrition > 0)
                    {
                        adjustHealth(1);
                        
                        if (isInHut)
                        {
                            adjustHealth(3);
                        }
                        else
                        {
                            if (nearFire)
                            {
                                adjustHealth(1);
                            }
                        
                            if (nearShelter)
                            {
                                adjustHealth(1);
                            }
                        }
                    }
                    
                    passedGameTime += 1;
                }
	        }
	    }
	    while (elapsed < meterTime);

        Stat.adjust(StatType.HOURS_SLEPT, HOURS_TO_SLEEP);
	    Dialogs.instance.close();
	    isSleeping = false;
        
        // Restores the time throttle to 0.5 rather than to whatever value was in effect before
        // sleeping.
        InGame.instance.timeThrottle = 0.5f;
	    
	    // The day captured before sleeping decides whether the day-count banner is shown.
	    if (day != InGame.instance.day)
        {
            StartCoroutine(InGame.instance.showDayCount(false));
        }
	}

    /// <summary>
    /// Checks the tiles adjacent to the player for an obstacle whose type is a fire; isNearShelter
    /// below does the same for shelters.
    /// </summary>
    public bool isNearFire
    {
        get
        {
            foreach (Tile adjacent in tile.allAdjacentTiles())
            {
                if (adjacent.hasObstacle && adjacent.obstacle.type.isFire)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
    
    public bool isNearShelter
    {
        get
        {
            foreach (Tile adjacent in tile.allAdjacentTiles())
            {
               if (adjacent.hasObstacle && adjacent.obstacle.type.isShelter)
               {
                    return true;
                }
            }
            
            return false;
        }
    }
    
    public void updateCanHunt()
    {
        // Hunting is impossible while the player stands in shallow or deep water. On land it needs
        // both a bow and an arrow anywhere in the inventory, including inside containers.
        if (tile.terrain == TileTerrain.SHALLOW_WATER || tile.terrain == TileTerrain.DEEP_WATER)
        {
            canHunt = false;
        }
        else
        {
            bool hasBow = hasItemOfType(InGame.instance.ui.inventory.containerItems, ItemType.find("Bow"));
            bool hasArrow = hasItemOfType(InGame.instance.ui.inventory.containerItems, ItemType.find("Arrow"));
            canHunt = hasBow && hasArrow;
        }
        
        // The bow UI is shown only when an animal is targeted as well.
        InGame.instance.ui.updateBowVisibility(selectedAnimal != null && canHunt);
    }
    
    public void updateTorchLight()
    {
        torchLight.gameObject.SetActive(hasItemOfType(InGame.instance.ui.inventory.containerItems, ItemType.find("Torch")));
    }
    
    /// <summary>
    /// Depth-first search that recurses into every item's contents, whatever its containerSpace,
    /// and returns true on the first match.
    /// </summary>
    public bool hasItemOfType(List<Item> itemList, ItemType type)
    {
        foreach (Item item in itemList)
        {
            if (item.type == type)
            {
                return true;
            }
            
            if (hasItemOfType(item.containerItems, type))
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Turns the first remaining path node into the next pixel goal. It returns false and clears
    /// movePath when no nodes remain or the node's terrain does not allow movement. A direction of
    /// NONE, for the node on the player's own tile, falls back to north.
    /// </summary>
    bool checkNextPathGoal()
    {
        if (movePath.nodes.Count > 0)
        {
            PathNode node = movePath.nodes[0];
            stopAnimation(moveDir);
            moveDir = tile.directionTo(node.tile);
            if (moveDir == (int)Direction.NONE) moveDir = (int)Direction.NORTH;

            if (node.tile.getTerrainMovement(false, false) > 0f)
            {
                goal = node.tile.pixelCoord;
                
                if (isEnergetic)
                {
                    walkSpeed = FULLWALKSPEED * 1.5f;
                }
                else
                {
                    // Avatar speed is a percentage divided by the terrain's speed factor. Below 75
                    // health the speed is scaled further by health/75, with a floor of 0.35. At
                    // health 30 a 100% avatar on a factor-1 tile walks 4 × 0.4 = 1.6; at health 15
                    // the factor is raised from 0.2 to 0.35, giving 1.4.
                    walkSpeed = FULLWALKSPEED * (0.01f * avatarType.walkSpeed) / node.tile.getTerrainMovementSpeed();
                    
                    if (health < 75)
                    {
                        float percentHealth = health / 75f;
                        
                        if (percentHealth < 0.35f)
                        {
                            percentHealth = 0.35f;
                        }
                        
                        walkSpeed *= percentHealth;
                    }
                }
                
                startAnimation();
            }
            else
            {
                movePath = null;
                return false;
            }
            
            return true;
        }
        
        movePath = null;
        return false;
    }
    
    public bool isEnergetic
    {
        // Energetic for one full day of game time after energyBarTime, and only when energyBarTime
        // has been set above zero.
        get { return InGame.instance.energyBarTime > 0 && InGame.instance.gameTime - InGame.instance.energyBarTime < InGame.TIME_UNITS_PER_DAY; }
    }
    
    /// <summary>
    /// Starts a walk to goalTile, or targets an animal instead. An animal in normal mood near the
    /// tile becomes the selection unless doIgnoreAnimal is set, and the path then goes to the
    /// player's own tile so the player stays put. Returns true when the player will move or an
    /// animal was selected, and false for a null or current tile.
    /// </summary>
    public bool setGoal(Tile goalTile, bool doIgnoreAnimal)
    {
        if (goalTile == null)
        {
           return false;
        }
        
        Animal animal = goalTile.animalNearTile;
        
        if (animal != null && animal.mood == Animal.Mood.NORMAL && !doIgnoreAnimal)
        {
            selectedAnimal = animal;
           goalTile = tile;
        }
        else
        {
            selectedAnimal = null;
        }
        
        //This should come after we set the anim for selectedAnimal so that it overrides this anim if so
        int nodeCount = 0;
        movePath = MovePath.find(tile, goalTile, false);
        
        if (movePath != null)
        {
            nodeCount = movePath.nodes.Count;
            checkNextPathGoal();
        }
        
        if (tile != goalTile)
        {
            // The walking UI is hidden unless the walk is a single step toward an obstacle.
            if (nodeCount > 1 || !goalTile.hasObstacle)
            {
                Game.instance.StartCoroutine(InGame.instance.ui.setWalkingVisibility(false));
            }
            
            return true;
        }
        
        return (selectedAnimal != null);
    }
    
    /// <summary>
    /// Counts matches recursively, but only descends into items whose type has container space;
    /// getItem below searches in the same order and returns the first match or null.
    /// </summary>
    public int itemTypeCount(ItemType type, List<Item> itemList)
    {
        int foundItems = 0;
        
        foreach (Item item in itemList)
        {
            if (item.type == type)
            {
                foundItems += 1;
            }
            
            if (item.type.containerSpace > 0)
            {
                foundItems += itemTypeCount(type, item.containerItems);
            }
        }
        
        return foundItems;
    }
    
    public Item getItem(ItemType type, List<Item> itemList)
    {
        foreach (Item item in itemList)
        {
            if (item.type == type)
            {
                return item;
            }
            
            if (item.type.containerSpace > 0)
            {
                Item foundItem = getItem(type, item.containerItems);
                
                if (foundItem != null)
                {
                    return foundItem;
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Stops footstep sounds, frees the inventory items, turns off the torch and clears the facing
    /// tile.
    /// </summary>
    public void cleanup()
    {
        Sound.play("Land Walk Stop");
        
        InGame.instance.ui.inventory.freeItems();
        
        torchLight.gameObject.SetActive(false);
        
        lookTile = null;
    }
    
    /// <summary>
    /// Serializable appearance data for an avatar: a display name, the sprite indexer for its
    /// animation frames, a portrait and a product id.
    /// </summary>
    [System.Serializable]
    public class AvatarAppearance
    {
        public string name;
        public SpriteIndexer frameSpriteIndexer;
        public Sprite portrait;
        public string productId;
    }
}
