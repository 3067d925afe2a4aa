/*
 * Runs one play session of an island survival game, from setup through the per-frame loop to
 * saving and teardown. init sets camera zoom limits and a day/night colour curve. update then
 * advances game time on a real-time throttle and drives the player, animals, storm and seagulls. A
 * new game fills a deep-water grid, generates the map and boars and saves. A loaded game restores
 * globals, map, animals and items from its save slot, and both paths then run showInGame, which
 * calls startGame and sets isInProgress so update starts working. Game time counts 1440 units per
 * day with unit zero at 07:00, and cleanup resets the shared static tile, item, animal and map
 * state before another session.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class InGame : GameMode
{
    /// <summary>
    /// The MIN sizes apply at MAX_ZOOM and the MAX sizes at MIN_ZOOM, because setZoom interpolates
    /// between them in reverse.
    /// </summary>
    const float SMALL_DEVICE_MIN_CAMERA_SIZE = 250;
    const float SMALL_DEVICE_MAX_CAMERA_SIZE = 600;
    const float TABLET_MIN_CAMERA_SIZE = 400;
    const float TABLET_MAX_CAMERA_SIZE = 800;

    /// <summary>
    /// Zoom is clamped into [0.5, 1]; a higher zoom gives a smaller orthographic size, which is a
    /// closer view.
    /// </summary>
    const float MIN_ZOOM = 0.5f;
    const float MAX_ZOOM = 1;
    const float SMALL_DEVICE_DEFAULT_ZOOM = 0.75f;
    const float TABLET_DEFAULT_ZOOM = 0.75f;

    /// <summary>
    /// Hours on a 24-hour clock; init converts them to fractions of a game day that is measured
    /// from 07:00.
    /// </summary>
    const float NIGHT_SOUNDS_START_TIME = 18.5f;
    const float NIGHT_SOUNDS_STOP_TIME = 5.5f;

    const int FIREFLIES_EMIT_RATE = 30;

    /// <summary>
    /// Game-time unit zero is 07:00, and one unit is one minute of a 24-hour day.
    /// </summary>
    public const float DAY_START_HOUR = 7;
    public const int TIME_UNITS_PER_DAY = 1440;
    /// <summary>
    /// Real seconds between game-time ticks; speedMultiplier is 1 at this value and 2 if
    /// timeThrottle drops to 0.25.
    /// </summary>
    public const float NORMAL_TIME_THROTTLE = 0.5f;
    
    public DeviceUISwitcher uiSwitcher;
    public AlphaFader dayCountFader;
    public TextMeshProUGUI dayCountLabel;
    public ItemLocation hut;
    public Transform unseenItemIconsParent;
    public CreateList createList;
    public CreateMeter createMeter;
    public GameObject tilePrefab;
    public GameObject boarTemplate;
    public GameObject seagullTemplate;
    public GameObject itemTemplate;
    public Transform seagullParent;
    public RectTransform canvasRectTransform;
    public CanvasScaler canvasScaler;
    public PlayerCharacter player;
    public Transform scrollingParent;
    public Transform terrainParent;
    public Camera worldCamera;
    public Camera miniMapCamera;
    public RenderTexture miniMapRenderTexture;
    public GameObject worldContents;
    public BoxCollider2D worldCollider;
    public Camera lightingCamera;
    public Transform lightingQuad;
    public Transform lightsParent;
    public SpriteRenderer destinationSprite;
    public RainStorm storm;
    public SpriteIndexer itemIconSpriteIndexer;
    public GameObject arrow;
    public ParticleSystem fireflies;
    public TextMeshProUGUI timeLabel;

    /// <summary>
    /// update compares this with lastZoom and reapplies setZoom when it has changed without going
    /// through setZoom.
    /// </summary>
    public float zoom = 1;

    public static InGame instance { get; private set; }

    [HideInInspector] public IngameUI ui;
    [HideInInspector] public int energyBarTime;
    [HideInInspector] public int gameTime;
    [HideInInspector] public int timeOfDay;
    [HideInInspector] public int rescuedDay;
    /// <summary>
    /// Stays -1 until startNewGame or loadGame assigns a slot; saveGlobals and the save calls write
    /// to it.
    /// </summary>
    [HideInInspector] public int saveSlot = -1;
    [HideInInspector] public int day;
    [HideInInspector] public int difficulty;
    [HideInInspector] public bool isInProgress;
    /// <summary>
    /// daylightColor is baseDaylightColor after storm tint and lightning, recomputed each update;
    /// baseDaylightColor comes from the colour curve on each tick.
    /// </summary>
    [HideInInspector] public Color daylightColor = Color.white;
    [HideInInspector] public Color baseDaylightColor = Color.white;

    public float timeThrottle { get; set; } = NORMAL_TIME_THROTTLE;
    public float speedMultiplier => NORMAL_TIME_THROTTLE / timeThrottle;

    private float minCameraSize;
    private float maxCameraSize;
    private float lastZoom;
    /// <summary>
    /// Realtime of the last incrementGameTime call, compared against timeThrottle in update.
    /// </summary>
    private float gameTimeTickTime;
    /// <summary>
    /// Tile under the finger when a touch starts; cleared on release and whenever two fingers are
    /// down, so a pinch never ends in a walk.
    /// </summary>
    private Tile touchTile;
    /// <summary>
    /// Zero by default, so handleZoomTouches skips scaling until the first pinch records a start
    /// distance.
    /// </summary>
    private float multiTouchStartDistance;
    private float multiTouchStartZoom;
    private ColorCurve daylightColors;
    private GameGlobals globals;

    private float normalizedStartNightSounds;
    private float normalizedStopNightSounds;
    private ParticleSystem.EmissionModule firefliesEmission;

    /// <summary>
    /// One contiguous range works because both bounds are measured from 07:00: 18:30 becomes
    /// 11.5/24 ≈ 0.479 and 05:30 becomes 22.5/24 = 0.9375.
    /// </summary>
    public bool isNight
    {
        get
        {
            float normalizedTime = timeOfDay / (float)TIME_UNITS_PER_DAY;
            return normalizedTime >= normalizedStartNightSounds && normalizedTime <= normalizedStopNightSounds;
        }
    }

    /// <summary>
    /// Sets up the session object once; it must run before update and before any new or loaded
    /// game, since it creates the colour curve and ends with cleanup.
    /// </summary>
    public void init()
    {
        instance = this;
        Item.saveTimer = new GameTimer(5);

        timeLabel.gameObject.SetActive(false);
        arrow.SetActive(false);

        worldContents.SetActive(false);
        // The camera size limits are set before setZoom because setZoom interpolates between them.
        if (MobileDevice.isCrappy && MobileDevice.isSmall)
        {
            minCameraSize = SMALL_DEVICE_MIN_CAMERA_SIZE;
            maxCameraSize = SMALL_DEVICE_MAX_CAMERA_SIZE;
            setZoom(SMALL_DEVICE_DEFAULT_ZOOM);
        }
        else
        {
            minCameraSize = MobileDevice.isSmall ? SMALL_DEVICE_MIN_CAMERA_SIZE : TABLET_MIN_CAMERA_SIZE;
            maxCameraSize = MobileDevice.isSmall ? SMALL_DEVICE_MAX_CAMERA_SIZE : TABLET_MAX_CAMERA_SIZE;
            setZoom(MobileDevice.isSmall ? SMALL_DEVICE_DEFAULT_ZOOM : TABLET_DEFAULT_ZOOM);
        }
        lastZoom = zoom;

        // The reference height is 640 on small devices and 1080 otherwise; the width is 2048 on
        // both.
        canvasScaler.referenceResolution = new Vector2(2048, MobileDevice.isSmall ? 640 : 1080);
        ui = uiSwitcher.current as IngameUI;
        uiSwitcher.showCurrent();
        // Hiding deactivates this GameObject, so coroutines for starting or loading a game are run
        // on Game.instance.
        hide();
        player.gameObject.SetActive(true);

        normalizedStartNightSounds = getNormalizedTimeOfDay(NIGHT_SOUNDS_START_TIME);
        normalizedStopNightSounds = getNormalizedTimeOfDay(NIGHT_SOUNDS_STOP_TIME);

        firefliesEmission = fireflies.emission;

        // Keyframes are in time units since 07:00: 7h→0, 17h→600, 18h→660, 19h→720, 5h→1320,
        // 6h→1380; the white key at 1440 makes the curve end on day colour again.
        daylightColors = new ColorCurve();
        Color dayColor = Color.white;
        Color sunriseSunsetColor = new Color(0.94f, 0.42f, 0.17f);
        Color nightColor = new Color(0.2f, 0.2f, 0.8f);
        setTimeColor(7, dayColor);
        setTimeColor(17, dayColor);
        setTimeColor(18, sunriseSunsetColor);
        setTimeColor(19, nightColor);
        setTimeColor(5, nightColor);
        setTimeColor(6, sunriseSunsetColor);
        daylightColors.addKeyFrame(TIME_UNITS_PER_DAY, dayColor);

        cleanup();
    }

    /// <summary>
    /// Converts a wall-clock hour to time units since 07:00; hours before 7 wrap to the end of the
    /// day, so 5 becomes 22 hours and then 1320.
    /// </summary>
    void setTimeColor(float hour, Color color)
    {
        hour -= DAY_START_HOUR;
        if (hour < 0) hour += 24;
        daylightColors.addKeyFrame(Mathf.RoundToInt(hour / 24 * TIME_UNITS_PER_DAY), color);
    }

    /// <summary>
    /// Same offset as setTimeColor but returns a 0–1 fraction; 5.5 becomes 22.5/24 = 0.9375.
    /// </summary>
    float getNormalizedTimeOfDay(float timeOfDay)
    {
        timeOfDay -= DAY_START_HOUR;
        if (timeOfDay < 0) timeOfDay += 24;
        return timeOfDay / 24;
    }

    public void toggleTimeDisplay()
    {
        timeLabel.gameObject.SetActive(!timeLabel.gameObject.activeSelf);
    }

    /// <summary>
    /// Per-frame driver called from outside; it does nothing until startGame sets isInProgress, and
    /// nothing while the game is paused.
    /// </summary>
    public void update()
    {
        if (!isInProgress || Game.instance.isPaused)
        {
            return;
        }

        // Globals are written whenever Item.saveAll reports true, keeping them in step with item
        // saves.
        if (Item.saveAll()) saveGlobals();

        handleZoomTouches();
        if (lastZoom != zoom) setZoom(zoom);
        // Moves the world opposite to the player so the point 60 units above the player stays at
        // the scrolling parent's origin.
        scrollingParent.localPosition = (player.position + Vector3.up * 60) * -1;

        // At most one game unit passes per frame, and only once timeThrottle real seconds have
        // elapsed; time stops while the create meter is busy or the player sleeps.
        if (Time.realtimeSinceStartup - gameTimeTickTime > timeThrottle && !createMeter.isBusy && !player.isSleeping)
        {
            incrementGameTime();
        }

        if (timeLabel.gameObject.activeSelf)
        {
            timeLabel.text = getClockText();
        }

        // This uses the colour computed on the previous frame, since daylightColor is recalculated
        // further down.
        lightingCamera.backgroundColor = daylightColor;

        if (!createList.isShowing) Map.updateTileTerrain();

        player.update();

        Animal.updateAll();
        storm.update();
        Seagull.updateAll();

        playAmbientSound();

        if (player.selectedAnimal != null)
        {
            destinationSprite.transform.localPosition = player.selectedAnimal.transform.localPosition;
        }

        // Each channel is the base colour scaled by the storm tint plus the lightning flash,
        // capped at 1; for example base 0.8, tint 0.5 and lightning 0.7 give min(1, 1.1) = 1.
        daylightColor.r = Mathf.Min(1f, baseDaylightColor.r * storm.skyTint + storm.lightningAdd);
        daylightColor.g = Mathf.Min(1f, baseDaylightColor.g * storm.skyTint + storm.lightningAdd);
        daylightColor.b = Mathf.Min(1f, baseDaylightColor.b * storm.skyTint + storm.lightningAdd);

        showTutorials();
    }

    /// <summary>
    /// Runs only on difficulty 0 with tutorials on and no dialog or create list open; every
    /// condition is rechecked each frame, and Tutorial.show is called again for each one that
    /// holds.
    /// </summary>
    void showTutorials()
    {
        if (difficulty == 0 && Tutorial.instance.isEnabled && !Dialogs.instance.isShowing && !createList.isShowing)
        {
            Tutorial.show("welcome");
            Tutorial.show("nutritionHydrationHealthIntro");
            Tutorial.show("touchToWalk");

            if (!player.isWalking)
            {
                if (player.tile.itemCount > 0)
                {
                    Tutorial.show("pickUpItem");
                }

                if (player.lookTile.hasObstacle)
                {
                    Tutorial.show("obstacles1");
                    Tutorial.show("obstacles2");
                }
            }

            if (player.thoughtBubble.isActive)
            {
                Tutorial.show("thoughtBubble");
            }

            Tutorial.show("searchForItems");

            if (ui.inventory.isShowing)
            {
                Tutorial.show("openInventory1");
                Tutorial.show("openInventory2");
            }

            // Requiring a later frame than taskCreatedFrame keeps this tutorial out of the frame
            // in which the task was created.
            if (ui.tasks.activeTaskCount > 0 && Time.frameCount > ui.tasks.taskCreatedFrame)
            {
                Tutorial.show("firstTask");
            }

            if (ui.didPickUpItem)
            {
                Tutorial.show("inventoryButton");
            }

            if (isNight)
            {
                Tutorial.show("night");
            }

            if (day > 1)
            {
                Tutorial.show("newDay1");
                Tutorial.show("newDay2");
            }

            // Shown once a small fire exists but no axe does.
            if (!Item.itemExists(ItemType.axe) && Item.itemExists(ItemType.smallFire))
            {
                Tutorial.show("axe1");
            }

            if (ui.tasks.hasActiveTaskForItem(ItemType.axe))
            {
                Tutorial.show("axe4");
            }

            if (Item.itemExists(ItemType.axe) && !Item.itemExists(ItemType.spear))
            {
                Tutorial.show("spear");
            }

            if (player.selectedAnimal != null && player.selectedAnimal.type == Animal.Type.BOAR)
            {
                Tutorial.show("boar1");
                Tutorial.show("boar2");

                if (player.canHunt)
                {
                    Tutorial.show("boarHunt1");
                }
            }

            if (player.lookTile.hasObstacle && player.lookTile.obstacle.type.itemId == (int)ItemTypeId.HUT)
            {
                Tutorial.show("hut1");
            }
        }
    }

    /// <summary>
    /// Worked example: timeOfDay 690 → (690 + 420) % 1440 = 1110 → 1110/1440 × 24 = 18.5 hours →
    /// "18:30".
    /// </summary>
    public string getClockText()
    {
        int timeInWorldClock = (timeOfDay + Mathf.RoundToInt(DAY_START_HOUR * 60)) % TIME_UNITS_PER_DAY;
        float normalizedTime = timeInWorldClock / (float)TIME_UNITS_PER_DAY;
        float hour = Mathf.Lerp(0, 24, normalizedTime);
        int hourInt = Mathf.FloorToInt(hour);
        float minute = Mathf.Repeat(hour, 1.0f);
        int minuteInt = Mathf.FloorToInt(Mathf.Lerp(0, 60, minute));
        return string.Format("{0:D2}:{1:D2}", hourInt, minuteInt);
    }

    /// <summary>
    /// Coroutine run on Game.instance; the 0.85 s wait gives the please-wait dialog time to show
    /// before the heavy map generation.
    /// </summary>
    public IEnumerator startNewGame(bool isTutorialEnabled = false)
    {
        Tutorial.instance.isEnabled = isTutorialEnabled;
        PleaseWaitDialog.showDialog(Localize.text("Please wait while a random map is created."));
        yield return new WaitForSeconds(0.85f);

        saveSlot = SaveSlotScreen.newGameSlot;
        Analytics.CustomEvent("newGame", new Dictionary<string, object>
        {
            { "avatar", player.avatarType.ToString() },
            { "slotNo", saveSlot },
        });
        ServerLog.logFormat("Starting new game. Avatar: {0}", player.avatarType.ToString());

        // Create map
        for (int y = 0; y < IslandGenerator.NUM_ROWS; y++)
        {
            for (int x = 0; x < IslandGenerator.NUM_COLUMNS; x++)
            {
                // Every tile starts as deep water; Map.createMap assigns the real terrain
                // afterwards.
                Tile.create(x, y, TileTerrain.DEEP_WATER);
            }
        }

        // The player is placed at tile (30, 30) before the map is generated, and health is copied
        // so the status meter starts from the current value.
        player.init(new Vector2int(30, 30), false);
        ui.statusMeters.lastHealth = player.health;
        
        // Small low-end devices keep the zoom set in init, since pinch zoom is disabled there.
        if (!MobileDevice.isCrappy || !MobileDevice.isSmall)
        {
            setZoom(MobileDevice.isSmall ? SMALL_DEVICE_DEFAULT_ZOOM : TABLET_DEFAULT_ZOOM);    
        }

        Map.createMap(miniMapRenderTexture, ui.miniMap);
        createOcean();

        int boarCount = 3;
        for (int i = 0; i < boarCount; i++)
        {
            Animal.populateAnimal(Animal.Type.BOAR, boarTemplate);
        }

        Item.randomCreationCheck();
        ItemType.updateUnseenData();

        // The new slot is saved and synced before play starts, so it exists even if the session
        // ends early.
        save();
        SaveDB.forceSlotSync(saveSlot, true);
        // The first storm is scheduled 2880 units (two game days) plus 0–575 random units after
        // game start.
        storm.nextTime = 2880 + UnityEngine.Random.Range(0, 576);
        
        // This object is still inactive here, so showInGame runs on Game.instance.
        Game.instance.StartCoroutine(showInGame());
    }

    /// <summary>
    /// Called by showInGame after show(), for both new and loaded games; it ends by setting
    /// isInProgress, which lets update start working.
    /// </summary>
    void startGame()
    {
        player.updateCanHunt();
        player.updateTorchLight();

        Seagull.populate(seagullTemplate, seagullParent);

        createMeter.meterParent.SetActive(false);
        createList.hideQuietly();
        ui.inventory.hide();

        // Calculate vision area
        worldCollider.size = new Vector2(10700.8f, 6476.8003f);
        // Moves the collider's centre to 45% of its size on each axis.
        worldCollider.offset = worldCollider.size * 0.45f;

        lightingQuad.localScale = new Vector3(9728f, 5888f, 1f);
        // The lighting quad's lower-left corner sits at the origin; the minimap camera and the
        // fireflies are centred on it, and the fireflies' emission box covers the whole quad.
        lightingQuad.localPosition = new Vector3(lightingQuad.localScale.x * 0.5f, lightingQuad.localScale.y * 0.5f, 0);
        miniMapCamera.transform.localPosition = lightingQuad.localPosition;
        Vector3 firefliesPosition = lightingQuad.localPosition;
        firefliesPosition.z = fireflies.transform.localPosition.z;
        fireflies.transform.localPosition = firefliesPosition;
        ParticleSystem.ShapeModule firefliesShape = fireflies.shape;
        firefliesShape.box = new Vector3(lightingQuad.localScale.x, lightingQuad.localScale.y, 1f);

        isInProgress = true;

        ui.refreshAllIcons();
        createList.makePossibleBOMList();
    }

    /// <summary>
    /// A storm level above 0.35 takes priority over night, so no fireflies appear during heavy rain
    /// at night.
    /// </summary>
    void playAmbientSound()
    {
        if (storm.level > 0.35f)
        {
            AmbientSound.play(AmbientSound.instance.ambienceRain);
            setFireflies(false);
        }
        else if (isNight)
        {
            AmbientSound.play(AmbientSound.instance.ambienceNight);
            setFireflies(true);
        }
        else
        {
            AmbientSound.play(AmbientSound.instance.ambience);
            setFireflies(false);
        }
    }

    void setFireflies(bool isEnabled)
    {
        firefliesEmission.rateOverTime = isEnabled ? FIREFLIES_EMIT_RATE : 0;
    }

    public void shootBow()
    {
        Sound.play("Bow Shoot");
        StartCoroutine(shootBowCoroutine());
    }

    /// <summary>
    /// The target tile is captured at firing time, and a hit counts only if the animal is still on
    /// that tile when the arrow lands.
    /// </summary>
    IEnumerator shootBowCoroutine()
    {
        Animal animal = player.selectedAnimal;
        Tile targetTile = animal.tile;

        Vector3 start = player.transform.position + Vector3.up * 60;
        Vector3 end = targetTile.transform.position;
        float distance = Common.distance(start, end);
        // Flight time is 0.0005 s per unit of distance, so a 1000-unit shot takes 0.5 s.
        float time = distance * 0.0005f;
        float elapsed = 0;

        arrow.transform.position = start;

        float angle = Common.angleFromPoint(start, end);
        Common.setZRotation(arrow.transform, angle, Space.World);

        // The arrow is positioned and rotated first and made visible a frame later.
        yield return null;

        arrow.SetActive(true);

        while (elapsed < time)
        {
            arrow.transform.position = Vector3.Lerp(start, end, Mathf.Clamp01(elapsed / time));
            elapsed += Time.deltaTime;
            yield return null;
        }

        arrow.SetActive(false);

        // A roll below bowSkill hits, so a higher skill hits more often; a miss shows a message
        // and scares the animal.
        if (Common.random(0, 99) < player.bowSkill && animal.tile == targetTile)
        {
            animal.kill(false);
            animal = null;
        }
        else
        {
            Message.show(Localize.text("Missed"));
            animal.scare(true);
        }

        // One arrow from the container items is depleted; when deplete returns false, the arrow
        // item is placed on the target tile instead.
        Item item = player.getItem(ItemType.find("Arrow"), ui.inventory.containerItems);
        if (item != null)
        {
            if (!item.deplete(1))
            {
                item.setLocation(targetTile);
            }
        }
        else
        {
            Debug.LogWarning("Could not find arrow to deplete.");
        }

        player.updateCanHunt();

        // Skill gain shrinks as skill rises: +5 at 40 or below, +3 from 41–60, +1 from 61–74, and
        // nothing at 75 or above.
        if (player.bowSkill < 75)
        {
            if (player.bowSkill > 60)
            {
                player.adjustBowSkill(1);
            }
            else if (player.bowSkill > 40)
            {
                player.adjustBowSkill(3);
            }
            else
            {
                player.adjustBowSkill(5);
            }
        }

        // The player then walks toward the target tile, ignoring the animal.
        tryMoveToTile(targetTile, true);
        Tutorial.show("boarHunt2");
    }

    /// <summary>
    /// Puts lights under lightsParent on layer 8 in tile coordinates; odd columns are raised half a
    /// row, so tile (3, 4) gives (3, 4.5).
    /// </summary>
    public void positionLight(Transform lightTransform, Tile tile)
    {
        lightTransform.SetParent(lightsParent);
        lightTransform.gameObject.setLayerRecursively(8);
        float lightY = tile.tileCoord.y;
        if (tile.tileCoord.x % 2 == 1) lightY += 0.5f;
        lightTransform.localPosition = new Vector3(tile.tileCoord.x, lightY, 0);
    }

    /// <summary>
    /// Full save: all items, then animals, then the globals row.
    /// </summary>
    public void save()
    {
        Item.saveAll(true);
        Animal.save();
        saveGlobals();
    }

    public void saveGlobals()
    {
        string version = Application.version;
        int tileX = player.tilePosition.x;
        int tileY = player.tilePosition.y;

        // If we're running in the customer service app, we need to preserve globals version info
        if (Game.isCustomerService)
        {
            version = globals.saveVersion.ToString();
            tileX = globals.tile.x;
            tileY = globals.tile.y;
        }

        // Returning here writes no Globals row at all for this slot.
        if (tileX == 0 || tileY == 0) // This means we failed to load globals which is a serious error
        {
            return;
        }

        // The -1 defaults mark that nothing is being created; loadGlobals rebuilds the create
        // meter only when the id is above -1.
        int creatingItemId = -1;
        int creatingItemBOM = 0;
        int creatingItemTileX = -1;
        int creatingItemTileY = -1;
        if (createMeter.createMeterPossibleItem != null)
        {
            creatingItemId = createMeter.createMeterPossibleItem.type.itemId;
            creatingItemBOM = createMeter.createMeterPossibleItem.bomSetIndex;

            if (createMeter.createMeterPossibleItem.tile != null)
            {
                creatingItemTileX = createMeter.createMeterPossibleItem.tile.tileCoord.x;
                creatingItemTileY = createMeter.createMeterPossibleItem.tile.tileCoord.y;
            }
        }

        // Server time is preferred; the client clock is used when the server timestamp is 0.
        int timestamp = ServerTime.getTimestamp();
        if (timestamp == 0) timestamp = Common.getClientTimestamp();

        var tasks = ui.tasks.getTasksToSave();

        // The table holds a "rows" list containing only the one globals row.
        var saveData = new Dictionary<string, object>();
        var rows = new List<Dictionary<string, object>>();

        var globalsRow = new Dictionary<string, object>()
        {
            { "Timestamp", timestamp },
            { "SaveVersion", version },
            { "AvatarId", (int)player.avatarType.typeId },
            { "Difficulty", difficulty },
            { "RescuedDay", rescuedDay },
            { "GameTime", gameTime },
            { "Hunger", player.nutrition },
            { "Thirst", player.hydration },
            { "Health", player.health },
            { "StarveCount", player.starveCount },
            { "TileX", tileX },
            { "TileY", tileY },
            { "MoveDir", player.moveDir },
            { "BowSkill", player.bowSkill },
            { "StormTime", storm.time },
            { "StormLevel", storm.level },
            { "StormReceding", storm.isReceding },
            { "NextStormTime", storm.nextTime },
            { "EnergyBarTime", energyBarTime },
            { "CreatingItemId", creatingItemId },
            { "CreatingItemBOM", creatingItemBOM },
            { "CreatingItemTileX", creatingItemTileX },
            { "CreatingItemTileY", creatingItemTileY },
            { "CreatingItemTime", createMeter.createMeterStartTime },
            { "AnimalsKilled", Animal.animalsKilled },
            { "Tasks", tasks },
            { "IsTutorialsEnabled", Tutorial.instance.isEnabled },
            { "SeenTutorials", Tutorial.instance.getSeen() },
        };

        rows.Add(globalsRow);

        saveData.Add("rows", rows);

        SaveDB.saveTable("Globals", saveSlot, saveData);
    }

    /// <summary>
    /// Order matters here: loadGlobals fills globals, which later steps read; items need the loaded
    /// map and the player's saved tile; the player is initialised at that tile after the ocean
    /// exists.
    /// </summary>
    public IEnumerator loadGame(int slotNo)
    {
        PleaseWaitDialog.showDialog(Localize.text("Loading..."));
        yield return new WaitForSeconds(0.85f);

        saveSlot = slotNo;

        loadGlobals();
        ItemType.loadUnseenData();
        Map.load();
        Animal.load();
        Item.loadAll(Tile.getAt(globals.tile));
        createOcean();
        player.init(globals.tile, true);

        // Starts the clock from the restored time of day, which loadGlobals itself does not set.
        ui.dayNightClock.setClockRotation(timeOfDay);

        Tutorial.instance.isEnabled = globals.isTutorialsEnabled;
        Tutorial.instance.setSeen(globals.seenTutorials);

        // Tasks whose item type id no longer resolves are skipped rather than recreated.
        foreach (var task in globals.tasks)
        {
            var itemType = ItemType.find(task.getInt("itemTypeId", -1));
            var bomIndex = task.getInt("bomIndex", 0);

            if (itemType != null)
            {
                ui.tasks.createTask(itemType, bomIndex);
            }
        }

        Analytics.CustomEvent("loadGame", new Dictionary<string, object>
        {
            { "slotNo", saveSlot },
            { "saveVersion", globals.saveVersion },
            { "day", globals.day },
            { "rescuedDay", globals.rescuedDay }
        });
        ServerLog.logFormat("loadGame: slotNo = {0}, saveVersion = {1}, day = {2}", saveSlot, globals.saveVersion, globals.day);

        // Saves older than version 2.5 get one extra random item creation check.
        if (globals.saveVersion < 2.5f)
        {
            Item.randomCreationCheck();
        }

        if (createMeter.createMeterPossibleItem != null)
        {
            // The in-progress item's tile is resolved only now, because tiles exist only after
            // Map.load.
            createMeter.createMeterPossibleItem.tile = Tile.getAt(globals.creatingTile.x, globals.creatingTile.y);
        }

        Game.instance.StartCoroutine(showInGame());
    }

    /// <summary>
    /// Makes a single ocean item with no location, kept in Item.ocean and freed in cleanup.
    /// </summary>
    void createOcean()
    {
        Item.ocean = Item.create(ItemType.find("Ocean"), null);
    }

    void loadGlobals()
    {
        // Copies saved values into the player, storm, create meter and counters; on a null load it
        // logs and returns without copying anything.
        globals = GameGlobals.load(saveSlot);

        if (globals == null)
        {
            Debug.LogErrorFormat("Failed to load GameGlobals in slot {0}", saveSlot);
            return;
        }

        player.avatarType = globals.avatarType;
        difficulty = globals.difficulty;
        rescuedDay = globals.rescuedDay;
        player.nutrition = globals.hunger;
        player.hydration = globals.thirst;
        player.health = globals.health;
        player.starveCount = globals.starveCount;
        player.moveDir = globals.moveDir;
        player.bowSkill = globals.bowSkill;
        storm.level = globals.stormLevel;
        storm.isReceding = globals.isStormReceding;
        storm.time = globals.stormTime;
        storm.nextTime = globals.nextStormTime;
        energyBarTime = globals.energyBarTime;
        gameTime = globals.gameTime;
        Animal.animalsKilled = globals.animalsKilled;
        ui.statusMeters.lastHealth = player.health;

        if (globals.creatingItemId > -1)
        {
            createMeter.createMeterPossibleItem = new PossibleItem(ItemType.find(globals.creatingItemId), globals.creatingItemBOM);
            createMeter.createMeterStartTime = globals.creatingItemTime;
        }

        player.energyIndicator.gameObject.SetActive(player.isEnergetic);

        Debug.LogFormat("Loaded save game version {0}", globals.saveVersion);
    }

    /// <summary>
    /// Blanks the day label behind a fully opaque fader, shows the world, then hides the menu
    /// screens one frame later. It starts the game and resumes any pending creation, builds the
    /// minimap, then closes the please-wait dialog.
    /// </summary>
    IEnumerator showInGame()
    {
        dayCountLabel.text = string.Empty;
        dayCountFader.setAlpha(1);
        yield return null;

        show();
        yield return null;
        Game.instance.saveSlotScreen.hide();
        Game.instance.avatarScreen.hide();

        startGame();

        if (createMeter.createMeterPossibleItem != null)
        {
            // Safe to run here because show() has already activated this object.
            StartCoroutine(createMeter.showMeter(createMeter.createMeterPossibleItem, createMeter.createMeterStartTime));
        }

        yield return StartCoroutine(createMiniMap());

        IAP.fulfillDeferredGrants();

        yield return null;
        Dialogs.instance.close();
    }

    /// <summary>
    /// Switches tiles to their minimap sprites, waits a frame so the minimap camera renders them,
    /// copies the render texture into a point-filtered texture, and then restores the world view.
    /// </summary>
    public IEnumerator createMiniMap()
    {
        prepForMiniMapScreenshot(true);
        yield return null;

        Texture2D tex = new Texture2D(miniMapRenderTexture.width, miniMapRenderTexture.height, TextureFormat.RGB24, false);
        tex.filterMode = FilterMode.Point;
        // ReadPixels reads from the active render texture, so it is set for the copy and cleared
        // afterwards.
        RenderTexture.active = miniMapRenderTexture;
        tex.ReadPixels(new Rect(0, 0, miniMapRenderTexture.width, miniMapRenderTexture.height), 0, 0);
        tex.Apply();
        RenderTexture.active = null;
        ui.miniMap.texture = tex;

        prepForMiniMapScreenshot(false);

        Map.didOptimize = false;
        // didOptimize is reset so optimizeTiles runs again around the player's tile.
        Map.optimizeTiles(player.tile);
    }

    /// <summary>
    /// true hides the player, objects, items, ripples, animals and seagulls and shows the minimap
    /// sprites; false reverses every one of these toggles.
    /// </summary>
    void prepForMiniMapScreenshot(bool isForMiniMap)
    {
        player.gameObject.SetActive(!isForMiniMap);
        foreach (Tile tile in Tile.all)
        {
            tile.gameObject.SetActive(isForMiniMap);
            tile.terrainScript.miniMapSprite.SetActive(isForMiniMap);
            tile.terrainScript.worldSprite.SetActive(!isForMiniMap);
            if (tile.hasObstacle) tile.obstacle.tileObject.gameObject.SetActive(!isForMiniMap);
            foreach (Item item in tile.containerItems)
            {
                if (item.tileObject != null)
                {
                    item.tileObject.gameObject.SetActive(!isForMiniMap);
                }
            }

            WaterScript waterScript = tile.terrainScript as WaterScript;
            if (waterScript != null) waterScript.rippleSpriteRenderer.gameObject.SetActive(!isForMiniMap);
        }

        foreach (Animal animal in Animal.all)
        {
            animal.gameObject.SetActive(!isForMiniMap);
        }

        foreach (Seagull seagull in Seagull.all)
        {
            seagull.gameObject.SetActive(!isForMiniMap);
        }
    }

    /// <summary>
    /// Example: zoom 0.75 gives t = 0.5, so the size is lerp(800, 400, 0.5) = 600 on tablets and
    /// lerp(600, 250, 0.5) = 425 on small devices.
    /// </summary>
    void setZoom(float amount)
    {
        zoom = Mathf.Clamp(amount, MIN_ZOOM, MAX_ZOOM);
        float t = Mathf.InverseLerp(MIN_ZOOM, MAX_ZOOM, zoom);
        worldCamera.orthographicSize = Mathf.Lerp(maxCameraSize, minCameraSize, t);
        lastZoom = zoom;
    }

    public override void show()
    {
        worldContents.SetActive(true);
        gameObject.SetActive(true);
    }

    public override void hide()
    {
        worldContents.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades the "Day N" banner up, holds it for 2 s, then fades it down; the rating dialog appears
    /// on days 4, 14, 24 and so on, but not right after a load.
    /// </summary>
    public IEnumerator showDayCount(bool isFromLoad = false)
    {
        Sound.play("Day Reminder");

        dayCountLabel.text = Localize.text("Day {0}", day);
        yield return null;

        dayCountFader.fadeUp();
        yield return StartCoroutine(dayCountFader.waitForFade());
        yield return new WaitForSeconds(2);

        dayCountFader.fadeDown();
        yield return StartCoroutine(dayCountFader.waitForFade());

        if (!isFromLoad && day % 10 == 4)
        {
            RatingDialog.showDialog();
        }
    }

    /// <summary>
    /// Pinch zoom scales the zoom from the start of the pinch by the ratio of finger distances: at
    /// 0.75, going from 200 px to 300 px apart gives 1.125, which is clamped to 1.
    /// </summary>
    void handleZoomTouches()
    {
        // Don't scale zoom on small low-end devices
        if (MobileDevice.isCrappy && MobileDevice.isSmall) return;

        if (Input.touchCount == 2)
        {
            if (Input.touches[0].phase == TouchPhase.Began || Input.touches[1].phase == TouchPhase.Began)
            {
                multiTouchStartDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                multiTouchStartZoom = zoom;
            }
            else if (multiTouchStartDistance > 0)
            {
                float currentMultitouchDistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
                float change = currentMultitouchDistance / multiTouchStartDistance;
                setZoom(multiTouchStartZoom * change);
            }

            if (touchTile != null) touchTile = null;
        }
    }

    /// <summary>
    /// Game units times timeThrottle: 60 units at 0.5 take 30 real seconds.
    /// </summary>
    public float getRealtimeSecondsFromGameTime(float gameTime)
    {
        return gameTime * timeThrottle;
    }

    /// <summary>
    /// Each unit is a full tick, so day changes, expiry checks and the player's time effects all
    /// happen for skipped time.
    /// </summary>
    public void jumpAheadTime(int minutes)
    {
        for (int i = 0; i < minutes; i++)
        {
            instance.incrementGameTime();
        }
    }

    public void incrementGameTime()
    {
        // In customer service mode gameTime stays fixed, but the rest of the tick still runs.
        if (!Game.isCustomerService) gameTime++;
        timeOfDay = gameTime % TIME_UNITS_PER_DAY;
        player.passTime();
        ui.dayNightClock.setClockRotation(timeOfDay);
        setDayDisplay();
        Item.expirationCheck();
        baseDaylightColor = daylightColors.getColorAtNormalizedTime(timeOfDay / (float)TIME_UNITS_PER_DAY);
        gameTimeTickTime = Time.realtimeSinceStartup;
    }

    void setDayDisplay()
    {
        // Days are numbered by ceiling: gameTime 1–1440 is day 1, 1441 is day 2, and 0 is day 0.
        int gameDay = Mathf.CeilToInt(gameTime / (float)TIME_UNITS_PER_DAY);

        if (gameDay != day)
        {
            // day is 0 after cleanup, so the first tick of a new or loaded game skips chores and
            // saving and shows the banner without a rating prompt.
            bool isFirstDay = day == 0;

            day = gameDay;

            if (!isFirstDay)
            {
                doDailyChores();
                save();

                Analytics.CustomEvent("newDay", Game.instance.getInfoForAnalytics());
            }

            ui.dayLabel.text = Localize.text("Day {0}", day);

            if (!player.isSleeping) StartCoroutine(showDayCount(isFirstDay));
        }
    }

    /// <summary>
    /// Repopulates animals and reruns random item creation once per new day.
    /// </summary>
    void doDailyChores()
    {
        Animal.populateAnimals(boarTemplate);
        Item.randomCreationCheck();
    }

    public void touchTerrain(Vector3 touchPoint)
    {
        // Touches are ignored while the create meter is busy.
        if (createMeter.isBusy) return;
        touchTile = getTileAtTouchPoint(touchPoint);
    }

    public void releaseTerrain(Vector3 touchPoint)
    {
        if (createMeter.isBusy || touchTile == null) return;

        Tile tile = getTileAtTouchPoint(touchPoint);
        // Tapping the same tile, or any release while walking, walks to the touched tile unless it
        // is deep water or is the obstacle the player already faces.
        if (touchTile == tile || player.isWalking)
        {
            if (touchTile.terrain != TileTerrain.DEEP_WATER)
            {
                if (touchTile != player.lookTile || !touchTile.hasObstacle)
                {
                    tryMoveToTile(touchTile);
                }
            }
        }
        else if (player.tile == touchTile)
        {
            player.moveDir = player.tile.directionTo(tile);
        }

        touchTile = null;
    }

    public void tryMoveToTile(Tile tile, bool doIgnoreAnimal = false)
    {
        // The destination marker and ground icons change only when setGoal accepts the tile.
        if (player.setGoal(tile, doIgnoreAnimal))
        {
            setDestinationSprite(tile);
            ui.hideGroundIcons();
        }
    }

    Tile getTileAtTouchPoint(Vector3 touchPoint)
    {
        // The world touch point is converted into the collider's local space and truncated to
        // integers before the tile lookup.
        Vector3 localTouchPoint = worldCollider.transform.InverseTransformPoint(touchPoint);
        return Tile.getTileAtWorldPoint(new Vector2int((int)localTouchPoint.x, (int)localTouchPoint.y));
    }

    public void setDestinationSprite(Tile tile)
    {
        // Red marker on a selected animal; hidden when no tile is given; yellow on a tile with an
        // obstacle; green otherwise.
        if (player.selectedAnimal != null)
        {
            destinationSprite.transform.localPosition = player.selectedAnimal.transform.localPosition;
            destinationSprite.color = Color.red;
            destinationSprite.gameObject.SetActive(true);
        }
        else if (tile == null)
        {
            destinationSprite.gameObject.SetActive(false);
        }
        else
        {
            destinationSprite.transform.localPosition = tile.transform.localPosition;
            destinationSprite.color = tile.hasObstacle ? SWAPColor.yellow : Color.green;
            destinationSprite.gameObject.SetActive(true);
        }
    }

    public void startRain()
    {
        // Sets the next storm time to the current game time and saves.
        storm.nextTime = gameTime;
        save();
    }

    /// <summary>
    /// Records the rescue day and saves before isInProgress is cleared and the view hidden, so the
    /// saved slot includes rescuedDay.
    /// </summary>
    public void winGame()
    {
        ui.inventory.hide();
        rescuedDay = day;
        save();
        isInProgress = false;

        hide();
        WinScreenDialog.showDialog();
    }

    public void returnToMainMenu()
    {
        createList.hide();
        cleanup();

        hide();
        Game.instance.mainMenu.show();
    }

    /// <summary>
    /// Resets session state and frees all shared static collections; the ocean item is freed before
    /// Item.cleanup, and day is reset to 0 so the next first tick counts as a first day.
    /// </summary>
    public void cleanup()
    {
        isInProgress = false;
        gameTime = 0;
        timeOfDay = 0;
        rescuedDay = 0;
        energyBarTime = 0;
        setDestinationSprite(null);
        ui.cleanup();
        storm.cleanup();
        player.cleanup();

        if (Tutorial.instance != null) Tutorial.instance.cleanup();

        if (Item.ocean != null)
        {
            Item.ocean.free();
            Item.ocean = null;
        }

        SaveSlotScreen.newGameSlot = -1;
        ui.inventory.openedItem = null;
        hut.freeItems();

        Animal.cleanup();
        Seagull.cleanup();
        Tile.cleanup();
        Item.cleanup();
        ItemType.cleanup();
        Map.cleanup();

        day = 0;
        createMeter.hasTimeTiki = false;
        createList.cleanup();
        AmbientSound.play(AmbientSound.instance.ambience);
    }
}
