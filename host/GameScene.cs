/*
 * Builds the whole game scene in code, with no scene file, and returns its root. Build first
 * restores the game's static fields from a snapshot taken on the first call. It then sets fixed
 * screen and device values and seeds Random. Next it registers localization, sounds, avatars, item
 * prefabs and dialog prefabs with Resources. Last it builds the scene tree under an inactive root,
 * activates it and runs frames. fill and make use reflection to create a child for every
 * serialized field left null. The shared prefabs, blank and frames fields must be set before any
 * resource or scene object is made, because fill and make hand them out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	/// <summary>
	/// The main scene that Unity loaded, built in code: the settings, the resources and prefabs, and every object
	/// that the scripts' serialized fields name, under one inactive root that is then activated so that Awake runs.
	/// </summary>
	public static class GameScene
	{
		// Lengths of the arrays that the code indexes, by field name; other arrays of scene objects start empty.
		static readonly Dictionary<string, int> lengths = new Dictionary<string, int>
		{
			{ "inventorySlots", 6 }, { "openedItemSlots", 8 }, { "openedItemTabs", 6 }, { "itemAnchors", 7 }, { "walkingFlipBook", 6 },
			{ "avatarImages", 1 }, { "hutBackgrounds", 1 },
		};

		/// <summary>
		/// Each name becomes a clip at "Sounds/&lt;name&gt;". It is merged with the CreateSound
		/// names found in items.json, and Distinct drops names that appear in both.
		/// </summary>
		static readonly string[] soundNames =
		{
			"Boar Bite", "Bow Shoot", "Button", "Close Menu", "Create Item Generic", "Create Item Silent Term", "Create Item Term",
			"Day Reminder", "Drop Ground", "Drop Hut", "Drop Inventory", "Land Walk", "Land Walk Slower", "Land Walk Slowest",
			"Land Walk Slowestest", "Land Walk Stop", "Open Menu", "Rating Click", "Task Start", "Thunder", "Trash", "Tutorial Show",
			"Water Enter", "Water Exit", "Water Walk", "Win Music",
		};

		/// <summary>
		/// Inactive parent of every template and registered prefab, so the objects under it are
		/// never active in the hierarchy.
		/// </summary>
		static Transform prefabs;
		/// <summary>
		/// One 64x64 sprite shared by every Sprite field that make fills and by every avatar
		/// portrait.
		/// </summary>
		static Sprite blank;
		/// <summary>
		/// One SpriteIndexer shared by avatars, walking flip books, water flip books and item
		/// icons. Flip books look up its sprites by name.
		/// </summary>
		static SpriteIndexer frames;
		/// <summary>
		/// Filled once, on the first Build. Each entry holds a static field, its value at that
		/// moment (arrays cloned) and whether it was an empty non-array collection.
		/// </summary>
		static List<(FieldInfo field, object value, bool emptyCollection)> statics;

		/// <summary>
		/// Settings, resources, the scene under an inactive root, then activation and two seconds of frames. With
		/// saveFolder null the PlayerPrefs and the server stand-in live in memory only. A fixed seed makes the same typed
		/// commands (or test) meet the same island.
		/// </summary>
		public static GameObject Build(string saveFolder, int seed = 1)
		{
			// Runs before anything else so that a second Build in the same process starts from the
			// statics of the first.
			resetStatics();
			if (saveFolder != null)
			{
				Directory.CreateDirectory(saveFolder);
			}
			// GetFullPath fixes the file against the working directory at build time, so a later
			// change of directory does not move it.
			PlayerPrefs.filePath = saveFolder == null ? null : Path.GetFullPath(Path.Combine(saveFolder, "PlayerPrefs.json"));
			// Web requests are answered by ApiServer, which keeps its own file beside the
			// PlayerPrefs file.
			WWW.messageHandler = new ApiServer(saveFolder == null ? null : Path.GetFullPath(Path.Combine(saveFolder, "server.json")));
			Application.version = "2.6";
			// A 1920x1080 screen puts the centre that a pinch presses around at (960, 540).
			Screen.width = 1920;
			Screen.height = 1080;
			Screen.dpi = 420;
			SystemInfo.operatingSystem = "Android OS 10 / API-29";
			SystemInfo.deviceModel = "Phone";
			SystemInfo.systemMemorySize = 3072;
			SystemInfo.graphicsMemorySize = 1024;
			SystemInfo.processorCount = 8;
			// Seeded before the scene is activated, so every random draw made by Awake and Start
			// follows the seed.
			UnityEngine.Random.InitState(seed);

			prefabs = add(null, "Prefabs").transform;
			// Everything made under this parent stays inactive, so templates do not run Awake.
			prefabs.gameObject.SetActive(false);
			blank = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
			frames = ScriptableObject.CreateInstance<SpriteIndexer>();
			// flipBooks and tilePrefab ask for frames by these exact names ("walk 0", "aim",
			// "water 0"…), so renaming one here breaks them.
			frames.sprites = new[] { "walk 0", "walk 1", "aim", "water 0", "water 1" }.Select(n => sprite(n)).ToList();
			// Needs prefabs, blank and frames to be set already.
			registerResources();

			GameObject root = add(null, "Scene");
			// Built while inactive, so no script awakes on a half-wired object. Activation at the
			// next step wakes them only after every field is set.
			root.SetActive(false);
			buildScene(root.transform);
			root.SetActive(true);
			// Two seconds of frames let Start and the first coroutines run before the root is
			// returned.
			EngineLoop.RunFor(2f);
			return root;
		}

		static string data(string file)
		{
			// The data files are read from a Data folder beside the running program.
			return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file));
		}

		static void registerResources()
		{
			Resources.Register("Localization/strings", new TextAsset(data("strings.json")) { name = "strings" });
			string items = data("items.json");
			// The pattern takes the string value of each "CreateSound" or "CreateSoundTerm" key in
			// the raw JSON text. For example, "CreateSoundTerm" : "X" yields X.
			foreach (string name in soundNames.Concat(Regex.Matches(items, "\"CreateSound(?:Term)?\"\\s*:\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value)).Distinct())
			{
				Resources.Register("Sounds/" + name, clip(name));
			}
			// Registered only for its path under "Sound Data/"; the return value is not needed.
			soundData("Seagull");
			// Sam has an empty productId and speed 100, while Alex has a productId and speed 120.
			// sortOrder is the numeric id, so the avatars sort in id order.
			avatar(AvatarTypeId.SAM, "Sam", "", 100);
			avatar(AvatarTypeId.ALEX, "Alex", "swap_avatar_alex", 120);

			// One world sprite prefab per item type, under the obstacle folder for obstacles.
			foreach (JSON item in new JSON(items).getJsonArray("items"))
			{
				string name = item.getString("Name", "", true);
				// Each item prefab carries TileItemScript and one "Sprite" child showing the blank
				// sprite.
				GameObject go = add(prefabs, name, typeof(TileItemScript));
				add(go.transform, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = blank;
				// IsObstacle defaults to false, so an item without it goes under "Prefabs/Tile
				// Items/".
				Resources.Register((item.getBool("IsObstacle", false) ? "Prefabs/Obstacle Tile Items/" : "Prefabs/Tile Items/") + name, go);
			}

			dialogs();
		}

		static void avatar(AvatarTypeId id, string name, string productId, int walkSpeed)
		{
			AvatarType a = ScriptableObject.CreateInstance<AvatarType>();
			a.typeId = id;
			a.name = name;
			((Object)a).name = name;
			a.sortOrder = (int)id;
			a.walkSpeed = walkSpeed;
			a.frameSpriteIndexer = frames;
			a.portrait = blank;
			a.productId = productId;
			// The injury and heal sounds are registered as "Sound Data/<name> Injury" and "Sound
			// Data/<name> Heal" as well as being linked here.
			a.injurySound = soundData(name + " Injury");
			a.healSound = soundData(name + " Heal");
			Resources.Register("Avatar Types/" + name, a);
		}

		static SoundData soundData(string name)
		{
			SoundData d = ScriptableObject.CreateInstance<SoundData>();
			d.name = name;
			// One SoundClip whose clip carries the same name as the sound data.
			d.clips = new[] { new SoundClip { clip = clip(name) } };
			Resources.Register("Sound Data/" + name, d);
			return d;
		}

		// One prefab per dialog name that the code shows, each carrying its Dialog class, with its buttons wired.
		static void dialogs()
		{
			GenericDialog generic = dialog<GenericDialog>("Generic");
			// The 0 and 1 arguments reach buttonClicked, so both buttons share one handler and are
			// told apart by index.
			Transform button0 = button(generic.transform, "Button 0", generic, "buttonClicked", 0).transform;
			generic.button0BG = add<Image>(button0, "Background");
			generic.button0Label = add<TextMeshProUGUI>(button0, "Label");
			Transform button1 = button(generic.transform, "Button 1", generic, "buttonClicked", 1).transform;
			generic.button1BG = add<Image>(button1, "Background");
			generic.button1Label = add<TextMeshProUGUI>(button1, "Label");
			generic.closeButton = button(generic.transform, "Close Button", generic, "closeClicked");
			// fill runs after the explicit assignments, so it only creates the fields still null.
			fill(generic);

			fill(dialog<PleaseWaitDialog>("Please Wait"));

			AboutScreenDialog about = dialog<AboutScreenDialog>("About Screen");
			button(about.transform, "Close Button", about, "closeClicked");
			button(about.transform, "Load From Server Button", about, "loadFromServerClicked");
			fill(about);

			RatingDialog rating = dialog<RatingDialog>("Rating");
			// Must come before the stars: fill creates mainContent, badRatingContent and
			// submitButton, which the next lines use as parents or wire.
			fill(rating);
			for (int i = 1; i <= 5; i++)
			{
				// Each star passes its number, 1 to 5, to ratingClicked.
				button(rating.mainContent.transform, "Star " + i, rating, "ratingClicked", i);
			}
			wire(rating.submitButton, rating, "submitClicked");
			button(rating.badRatingContent.transform, "Facebook Button", rating, "visitFacebook");
			button(rating.transform, "Close Button", rating, "closeClicked");

			MOTDDialog motd = dialog<MOTDDialog>("MOTD");
			fill(motd);
			wire(motd.button, motd, "buttonClicked");
			button(motd.transform, "Close Button", motd, "closeClicked");

			// This dialog is not filled; only its three buttons are made.
			FBConnectChoiceDialog choice = dialog<FBConnectChoiceDialog>("FB Connect Choice");
			button(choice.transform, "Cancel Button", choice, "chooseCancel");
			button(choice.transform, "Device Button", choice, "chooseDevice");
			button(choice.transform, "Facebook Button", choice, "chooseFacebook");

			HutDialog hut = dialog<HutDialog>("Hut");
			// fill first creates mainContent and storageContent, which the buttons below hang
			// under.
			fill(hut);
			button(hut.mainContent.transform, "Sleep Button", hut, "sleepClicked");
			button(hut.mainContent.transform, "Storage Button", hut, "storageClicked");
			button(hut.mainContent.transform, "Deconstruct Button", hut, "deconstructClicked");
			button(hut.mainContent.transform, "Close Button", hut, "closeClicked");
			button(hut.storageContent.transform, "Storage Close Button", hut, "storageCloseClicked");
			button(hut.storageContent.transform, "Move To Hut Button", hut, "moveContainerToHut");
			wire(hut.containerCloseButton, hut, "closeContainer");
			// The storage panel starts hidden, so the hut opens on its main content.
			hut.storageContent.SetActive(false);

			MiniMapLarge map = dialog<MiniMapLarge>("Mini Map Large");
			// Both templates are made before fill, so fill leaves them; they start inactive.
			map.iconTemplate = add(map.transform, "Icon Template", typeof(Image));
			map.legendTemplate = add(map.transform, "Legend Template", typeof(Image));
			add(map.legendTemplate.transform, "Label", typeof(TextMeshProUGUI));
			map.iconTemplate.SetActive(false);
			map.legendTemplate.SetActive(false);
			fill(map);
			button(map.transform, "Close Button", map, "hide");
			button(map.transform, "Main Menu Button", map, "mainMenuButtonClicked");
			button(map.transform, "Sleep Button", map, "sleepButtonClicked");
			wire(map.walkToHutButton, map, "walkToHutButtonClicked");
			wire(map.walkToCampButton, map, "walkToCampButtonClicked");

			SleepDialog sleep = dialog<SleepDialog>("Sleep");
			fill(sleep);
			button(sleep.tutorialBox.transform, "Tutorial Close Button", sleep, "closeTutorial");
			// fill made the label as a child of the dialog. Moving it under the box makes hiding
			// the box hide the label too; false keeps its local values.
			sleep.tutorialLabel.transform.SetParent(sleep.tutorialBox.transform, false);
			sleep.tutorialBox.SetActive(false);

			WinScreenDialog win = dialog<WinScreenDialog>("Win Screen");
			fill(win);
			button(win.transform, "Close Button", win, "closeClicked");

			JournalDialog journal = dialog<JournalDialog>("Journal");
			fill(journal);
			button(journal.transform, "Close Button", journal, "closeClicked");
		}

		static T dialog<T>(string name) where T : Dialog
		{
			T d = add<T>(prefabs, name);
			Resources.Register("Dialog Prefabs/" + name, d.gameObject);
			return d;
		}

		// The scene: the singletons that others expect awake first, the canvas with its screens, the world, then Game.
		static void buildScene(Transform root)
		{
			add(root, "API Manager", typeof(APIManager));
			Dialogs dialogs = add<Dialogs>(root, "Dialogs");
			fill(dialogs);
			fill(add<AmbientSound>(root, "Ambient Sound"));
			add(root, "IAP", typeof(IAP));

			Tutorial tutorial = add<Tutorial>(root, "Tutorial");
			tutorial.tutorialData = new TextAsset(data("tutorials.json")) { name = "tutorials" };
			tutorial.display = add(tutorial.transform, "Tutorial Display");
			// The mask object gets both the Button that closes the tutorial and the Image it is
			// exposed as.
			tutorial.mask = button(tutorial.display.transform, "Tutorial Mask", tutorial, "closeTutorial").AddComponent<Image>();
			// The cast holds because add gives every object a RectTransform.
			tutorial.boxRect = (RectTransform)add(tutorial.display.transform, "Tutorial Box").transform;
			tutorial.label = add<TextMeshProUGUI>(tutorial.boxRect, "Tutorial Label");
			tutorial.uiAnchor = add(tutorial.display.transform, "Tutorial UI Anchor").transform;
			tutorial.arrow = add(tutorial.display.transform, "Tutorial Arrow").transform;

			Message message = add<Message>(root, "Message");
			message.edgeSlider = add<EdgeSlider>(message.transform, "Message Slider");
			message.edgeSlider.hiddenOffset = new Vector2(0, 200);
			message.label = add<TextMeshProUGUI>(message.edgeSlider.transform, "Message Label");

			GameObject canvas = add(root, "Canvas", typeof(CanvasScaler));
			Game game = add<Game>(root, "Game");
			game.canvasScaler = canvas.GetComponent<CanvasScaler>();
			game.itemData = new TextAsset(data("items.json")) { name = "items" };
			game.uiCamera = add<Camera>(canvas.transform, "UI Camera");
			game.loading = add<Loading>(canvas.transform, "Loading");
			game.loading.fader = add<AlphaFader>(game.loading.transform, "Loading Fader");
			game.loading.fader.label = add<TextMeshProUGUI>(game.loading.fader.transform, "Loading Label");
			// With this text set, the screen command prints a loading line while the loader shows.
			game.loading.fader.label.text = "Loading...";
			game.mainMenu = mainMenu(canvas.transform);
			game.saveSlotScreen = saveSlotScreen(canvas.transform);
			game.avatarScreen = avatarScreen(canvas.transform);
			game.inGame = inGame(canvas.transform, root);
			game.devPanel = add<DevPanel>(canvas.transform, "Dev Panel");
			fill(game.devPanel);
			button(game.devPanel.transform, "Close Button", game.devPanel, "hide");
			button(game.devPanel.transform, "Journal Button", game.devPanel, "journalClicked");
			// This button targets the InGame object, not the panel, and passes 60 to
			// jumpAheadTime.
			button(game.devPanel.transform, "Jump Ahead Button", game.inGame, "jumpAheadTime", 60);

			// world() has since added "World Contents" to the root, so this moves Game back behind
			// it. The two FB objects added next still come after Game.
			game.transform.SetAsLastSibling();
			add(root, "FB Functions", typeof(FBFunctions));
			// The SDK's two example menus (internal to the game's assembly), pressed with call ... Press "<label>".
			add(root, "FB Example Menus", new[] { "AccessTokenMenu", "AppEvents" }.Select(n => typeof(Game).Assembly.GetType("Facebook.Unity.Example." + n)).ToArray());
		}

		static MainMenu mainMenu(Transform canvas)
		{
			MainMenu menu = add<MainMenu>(canvas, "Main Menu");
			Transform test = add(menu.transform, "Test Environment").transform;
			// Both labels share one name, so find tells them apart as "Test Environment Label" and
			// "Test Environment Label#1".
			menu.testEnvironmentLabels = new[] { add<TextMeshProUGUI>(test, "Test Environment Label"), add<TextMeshProUGUI>(test, "Test Environment Label") };
			menu.fbButton = button(menu.transform, "Facebook Connect Button", menu, "fbConnectClicked");
			menu.fbPlayerPic = button(menu.transform, "Facebook Player Pic", menu, "fbProfileIconClicked").AddComponent<RawImage>();
			menu.restoreButton = button(menu.transform, "Restore Button", menu, "restoreClicked");
			button(menu.transform, "New Game Button", menu, "newGameClicked");
			button(menu.transform, "Resume Button", menu, "resumeClicked");
			button(menu.transform, "About Button", menu, "aboutClicked");
			button(menu.transform, "Facebook Page Button", menu, "facebookPageClicked");
			fill(menu);
			return menu;
		}

		static SaveSlotScreen saveSlotScreen(Transform canvas)
		{
			SaveSlotScreen screen = add<SaveSlotScreen>(canvas, "Save Slot Screen");
			// The list is filled here with four slots, so fill, which only fills null or empty
			// collections, leaves it as is.
			screen.saveSlots = new List<SaveSlot>();
			for (int i = 0; i < 4; i++)
			{
				SaveSlot slot = add<SaveSlot>(screen.transform, "Save Slot " + i);
				// A null name wires the Button onto the slot object itself, and GetComponent
				// returns that Button.
				slot.button = button(slot.transform, null, slot, "slotClicked").GetComponent<Button>();
				slot.unusedLabel = add<TextMeshProUGUI>(slot.transform, "Unused Label").gameObject;
				slot.unusedLabel.GetComponent<TextMeshProUGUI>().text = "Unused";
				fill(slot);
				screen.saveSlots.Add(slot);
			}
			button(screen.transform, "Done Button", screen, "doneClicked");
			fill(screen);
			// Hidden until the game shows it; the same holds for the avatar screen below.
			screen.gameObject.SetActive(false);
			return screen;
		}

		static AvatarScreen avatarScreen(Transform canvas)
		{
			AvatarScreen screen = add<AvatarScreen>(canvas, "Avatar Screen");
			screen.characterChoice = add(screen.transform, "Character Choice");
			screen.difficultyChoice = add(screen.transform, "Difficulty Choice");
			screen.scrollRect = add<ScrollRect>(screen.characterChoice.transform, "Scroll Rect");
			screen.scrollRect.content = (RectTransform)add(screen.scrollRect.transform, "Avatar Buttons").transform;
			screen.avatarButtonTemplate = add<AvatarButton>(screen.scrollRect.content, "Avatar Button");
			// The Button goes on the template object itself, so copies of the template carry their
			// own wiring.
			screen.avatarButtonTemplate.button = button(screen.avatarButtonTemplate.transform, null, screen.avatarButtonTemplate, "buttonClicked").GetComponent<Button>();
			fill(screen.avatarButtonTemplate);
			GameObject choose = add(screen.characterChoice.transform, "Choose Button");
			wire(choose, screen, "chooseButtonClicked");
			screen.chooseButtonLabel = add<TextMeshProUGUI>(choose.transform, "Choose Button Label");
			screen.difficultyLocks = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				// Each difficulty button passes its index, 0 to 3, to chooseDifficulty. Its "Lock"
				// child is what difficultyLocks[i] holds.
				screen.difficultyLocks[i] = add(button(screen.difficultyChoice.transform, "Difficulty " + i, screen, "chooseDifficulty", i).transform, "Lock");
			}
			button(screen.transform, "Done Button", screen, "doneClicked");
			screen.lockIcon = add(screen.transform, "Lock Icon");
			screen.lockPriceLabel = add<TextMeshProUGUI>(screen.lockIcon.transform, "Lock Price Label");
			fill(screen);
			screen.gameObject.SetActive(false);
			return screen;
		}

		static InGame inGame(Transform canvas, Transform root)
		{
			InGame game = add<InGame>(canvas, "In Game");
			IngameUI ui = add<IngameUI>(game.transform, "Ingame UI");
			// Starts inactive, like the screens; the switcher uses the same object for both device
			// kinds.
			ui.gameObject.SetActive(false);
			game.uiSwitcher = add<DeviceUISwitcher>(game.transform, "UI Switcher");
			game.uiSwitcher.smallDeviceUI = game.uiSwitcher.tabletUI = ui;

			// The opened container's slots and background sit under its parent, which the inventory toggles.
			Inventory inventory = ui.inventory = add<Inventory>(ui.transform, "Inventory");
			inventory.locationType = ItemLocationType.INVENTORY;
			inventory.background = add(inventory.transform, "Inventory Background", typeof(DropTarget));
			inventory.openedItemParent = add(inventory.transform, "Opened Item Parent");
			inventory.openedItemBG = add(inventory.openedItemParent.transform, "Opened Item BG", typeof(DropTarget));
			// Made here rather than by fill so that the eight slots sit under openedItemParent,
			// not under the inventory itself.
			inventory.openedItemSlots = Enumerable.Range(0, lengths["openedItemSlots"]).Select(i => add(inventory.openedItemParent.transform, "Opened Item Slot " + i)).ToArray();
			fill(inventory);
			// ui.inventory is already set, so fill only adds the UI's other fields.
			fill(ui);
			// fill named it after its field; the new name makes it findable by that name for drag.
			ui.statusMeters.glow.name = "Status Meters Glow";
			// Adding DropTarget lets a dragged item be dropped on the meters' glow and on the
			// trash button.
			ui.statusMeters.glow.AddComponent<DropTarget>();
			ui.trashButton.AddComponent<DropTarget>();
			ui.shootBowButton.SetActive(false);
			ui.lowHealthNotice.SetActive(false);
			wire(ui.tasks.taskTemplate.gameObject, ui.tasks.taskTemplate, "click");
			wire(ui.inventoryButton, inventory, "toggle");
			wire(ui.shootBowButton, game, "shootBow");
			wire(ui.miniMap.gameObject, ui, "miniMapClicked");
			wire(ui.lowHealthNotice, ui, "lowHealthClicked");
			wire(ui.dayNightClock.gameObject, game, "toggleTimeDisplay");

			game.dayCountFader = add<AlphaFader>(game.transform, "Day Count");
			// One label serves both the fader and InGame's dayCountLabel.
			game.dayCountFader.label = game.dayCountLabel = add<TextMeshProUGUI>(game.dayCountFader.transform, "Day Count Label");
			game.hut = add<ItemLocation>(game.transform, "Hut");
			game.hut.locationType = ItemLocationType.HUT;
			game.unseenItemIconsParent = add(game.transform, "Unseen Item Icons").transform;
			game.unseenItemIconsParent.gameObject.SetActive(false);
			game.createList = createList(game.transform);
			wire(ui.createButton.gameObject, game.createList, "show");
			game.canvasRectTransform = (RectTransform)canvas;
			game.canvasScaler = canvas.GetComponent<CanvasScaler>();
			game.itemIconSpriteIndexer = frames;
			// Made before world() runs, because the mini map camera there renders into it.
			game.miniMapRenderTexture = new RenderTexture(256, 256, 0);
			game.itemTemplate = itemTemplate();
			game.tilePrefab = tilePrefab();
			game.boarTemplate = boarTemplate();
			game.seagullTemplate = add(prefabs, "Seagull", typeof(Seagull));
			fill(game.seagullTemplate.GetComponent<Seagull>());
			// world sets the world fields first, so the fill that follows only creates InGame's
			// remaining fields, such as createMeter.
			world(game, root);
			fill(game);

			// The meter's parts sit under the meter object that it toggles; it stays on the InGame object for its coroutine.
			CreateMeter meter = game.createMeter;
			// The six components are moved under meterParent. timeTikiTip and cancelButton are
			// GameObjects, so they are moved on their own below.
			foreach (Component part in new Component[] { meter.background, meter.dayNightClock, meter.meterRadial, meter.label, meter.icon, meter.iconRadial })
			{
				part.transform.SetParent(meter.meterParent.transform, false);
			}
			meter.timeTikiTip.transform.SetParent(meter.meterParent.transform, false);
			meter.cancelButton.transform.SetParent(meter.meterParent.transform, false);
			// Hiding meterParent hides every part moved under it.
			meter.meterParent.SetActive(false);
			wire(meter.timeTikiTip, meter, "timeTikiTipTouched");
			wire(meter.cancelButton, meter, "cancelCreateItem");
			return game;
		}

		// The create list: its rows and the deconstruct button share the scroll content; inactive at load.
		static CreateList createList(Transform parent)
		{
			CreateList list = add<CreateList>(parent, "Create List");
			list.gameObject.SetActive(false);
			list.scroller = add<ScrollRect>(list.transform, "Scroller");
			list.scroller.content = (RectTransform)add(list.scroller.transform, "Content").transform;
			list.listParent = list.scroller.content;
			// The row template lives under the scroll content, with a Craft button labelled
			// "Craft".
			list.listItemPrefab = add<PossibleItemScript>(list.scroller.content, "List Item");
			list.listItemPrefab.createButton = add<Button>(list.listItemPrefab.transform, "Craft Button");
			add<TextMeshProUGUI>(list.listItemPrefab.createButton.transform, "Label").text = "Craft";
			fill(list.listItemPrefab);
			list.deconstructButton = add(list.scroller.content, "Deconstruct Button");
			wire(list.deconstructButton, list, "deconstructItem");
			list.deconstructLabel = add<TextMeshProUGUI>(list.deconstructButton.transform, "Deconstruct Label");
			list.cancelTaskButton = button(list.transform, "Cancel Task Button", list, "cancelTask");
			list.premiumToggle = add<Toggle>(list.transform, "Premium Toggle");
			// The toggle reports value changes to togglePremiumItems as a persistent listener.
			list.premiumToggle.onValueChanged.AddPersistentListener(list, "togglePremiumItems");
			button(list.transform, "Close Button", list, "hide");
			fill(list);
			return list;
		}

		static void world(InGame game, Transform root)
		{
			// The world hangs from the scene root, not from the canvas.
			GameObject contents = game.worldContents = add(root, "World Contents");
			game.scrollingParent = add(contents.transform, "Scrolling Parent").transform;
			game.terrainParent = add(game.scrollingParent, "Terrain").transform;
			// The tap and pinch commands send their touches to this object and refuse while it is
			// not active in the hierarchy.
			game.worldCollider = add<BoxCollider2D>(game.scrollingParent, "World Collider");
			game.worldCollider.gameObject.AddComponent<WorldCollider>();
			game.destinationSprite = add<SpriteRenderer>(game.scrollingParent, "Destination");
			game.arrow = add(game.scrollingParent, "Arrow", typeof(SpriteRenderer));
			game.seagullParent = add(game.scrollingParent, "Seagulls").transform;
			game.fireflies = add<ParticleSystem>(game.scrollingParent, "Fireflies");
			game.storm = add<RainStorm>(contents.transform, "Storm");
			fill(game.storm);
			game.worldCamera = add<Camera>(contents.transform, "World Camera");
			game.miniMapCamera = add<Camera>(contents.transform, "Mini Map Camera");
			game.miniMapCamera.targetTexture = game.miniMapRenderTexture;
			game.lightingCamera = add<Camera>(contents.transform, "Lighting Camera");
			game.lightingQuad = add(contents.transform, "Lighting Quad", typeof(SpriteRenderer)).transform;
			game.lightsParent = add(contents.transform, "Lights").transform;
			// The lights parent is scaled by the tile spacing in x and y.
			game.lightsParent.localScale = new Vector3(Tile.TILESPACINGX, Tile.TILESPACINGY, 1);

			// The player stays at the centre while the world scrolls under it; its torch follows the scrolled root.
			PlayerCharacter player = game.player = add<PlayerCharacter>(contents.transform, "Player");
			// The player starts inactive.
			player.gameObject.SetActive(false);
			// The ripple template lives under prefabs and carries ParticleSystemAutoDestroy.
			player.waterRipplePrefab = add(prefabs, "Water Ripple", typeof(ParticleSystem), typeof(ParticleSystemAutoDestroy));
			player.torchLight = add<WorldLight>(player.transform, "Torch Light");
			player.torchLight.isPlayerCharacter = true;
			player.torchLight.worldPositionTransform = game.scrollingParent;
			fill(player.torchLight);
			// The bubble shows and hides its own object.
			player.thoughtBubble = add<ThoughtBubble>(player.transform, "Thought Bubble");
			// iconParent is the bubble's own object.
			player.thoughtBubble.iconParent = player.thoughtBubble.gameObject;
			fill(player.thoughtBubble);
			fill(player);
			// fill(player) has already made the six walkingFlipBook entries that lengths asks for;
			// flipBooks only sets their frames.
			flipBooks(player);
		}

		static void flipBooks(LivingThing thing)
		{
			foreach (FlipBook book in thing.walkingFlipBook)
			{
				book.spriteIndexer = frames;
				// These must match the sprite names put into frames in Build.
				book.frames = new[] { "walk 0", "walk 1" };
				book.specialFrame = "aim";
			}
		}

		// The item icon: EventTrigger entries and a Button to the Item's handlers, tagged "Item Icon", a drop target.
		static GameObject itemTemplate()
		{
			Item item = add<Item>(prefabs, "Item");
			item.tag = "Item Icon";
			item.locationType = ItemLocationType.ITEM;
			item.canvasGroup = item.gameObject.AddComponent<CanvasGroup>();
			item.eventTrigger = item.gameObject.AddComponent<EventTrigger>();
			item.button = item.gameObject.AddComponent<Button>();
			item.gameObject.AddComponent<DropTarget>();
			// Five pointer events are each routed through the EventTrigger to an Item method; the
			// click goes through the Button instead.
			var entries = new (EventTriggerType type, string method)[]
			{
				(EventTriggerType.PointerEnter, "onPointerEnter"), (EventTriggerType.PointerExit, "onPointerExit"),
				(EventTriggerType.PointerDown, "onPress"), (EventTriggerType.PointerUp, "onRelease"), (EventTriggerType.Drag, "onDrag"),
			};
			foreach (var (type, method) in entries)
			{
				EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
				entry.callback.AddPersistentListener(item, method);
				item.eventTrigger.triggers.Add(entry);
			}
			item.button.onClick.AddPersistentListener(item, "onClick");
			fill(item);
			return item.gameObject;
		}

		// The tile: its item anchors and one terrain prefab per TileTerrain (water ones with WaterScript).
		static GameObject tilePrefab()
		{
			Tile tile = add<Tile>(prefabs, "Tile");
			tile.sparklesTemplate = add(prefabs, "Sparkles", typeof(ParticleSystem));
			// The terrain prefabs are in ascending numeric order of TileTerrain. For example,
			// values 2, 0, 1 become 0, 1, 2.
			tile.terrainPrefabs = Enum.GetValues(typeof(TileTerrain)).Cast<TileTerrain>().OrderBy(t => (int)t).Select(t =>
			{
				bool water = t == TileTerrain.DEEP_WATER || t == TileTerrain.SHALLOW_WATER;
				// Water terrains get WaterScript, which GetComponent(typeof(TerrainScript)) also
				// finds because it is a TerrainScript.
				TerrainScript terrain = (TerrainScript)add(prefabs, t.ToString(), water ? typeof(WaterScript) : typeof(TerrainScript)).GetComponent(typeof(TerrainScript));
				fill(terrain);
				if (terrain is WaterScript waterScript)
				{
					// The flipBook was created by the fill above; only its sprites and frame names
					// are set here.
					waterScript.flipBook.spriteIndexer = frames;
					waterScript.flipBook.frames = new[] { "water 0", "water 1" };
				}
				return terrain.gameObject;
			}).ToArray();
			fill(tile);
			return tile.gameObject;
		}

		static GameObject boarTemplate()
		{
			Animal boar = add<Animal>(prefabs, "Boar");
			boar.type = Animal.Type.BOAR;
			fill(boar);
			flipBooks(boar);
			// fill gave dieSound a source whose clip came from make; here its length is set to
			// half a second.
			boar.dieSound.source.clip.length = 0.5f;
			return boar.gameObject;
		}

		// Fills each null serialized field of a component with a new child named after the field (an array gets the
		// length that the code indexes), and fills the new child's components the same way.
		static void fill(Component c)
		{
			// Walks the class and its bases, stopping at the first base outside the game's
			// assembly, such as the engine's own classes.
			for (Type t = c.GetType(); t.Assembly == typeof(Game).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only public or [SerializeField] fields are handled; readonly,
					// [NonSerialized] and [HideInInspector] fields are skipped.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector)))
					{
						continue;
					}
					object value = f.GetValue(c);
					Type type = f.FieldType;
					// For an array or List<T> this is the element type; for any other type it is
					// null.
					Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
					// Only collections of Unity objects that are null or empty are filled; the
					// ICollection cast works for both arrays and lists.
					if (element != null && typeof(Object).IsAssignableFrom(element) && (value == null || ((ICollection)value).Count == 0))
					{
						// A field absent from lengths gets length 0, an empty array. itemAnchors
						// gets seven children, "Item Anchors 0" to "Item Anchors 6".
						lengths.TryGetValue(f.Name, out int length);
						Array array = Array.CreateInstance(element, length);
						for (int i = 0; i < length; i++)
						{
							array.SetValue(make(element, c.transform, title(f.Name) + " " + i), i);
						}
						// A List<T> is built from the array through its collection constructor.
						f.SetValue(c, type.IsArray ? array : Activator.CreateInstance(type, array));
					}
					else if (element == null && (value == null || value is Object o && o == null))
					{
						// make returns null for types it cannot build, so such a field stays null.
						f.SetValue(c, make(type, c.transform, title(f.Name)));
					}
				}
			}
		}

		static object make(Type type, Transform parent, string name)
		{
			if (type == typeof(GameObject))
			{
				return add(parent, name);
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return add(parent, name).transform;
			}
			// An abstract component type cannot be added, so it falls through and gets null.
			if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				Component c = add(parent, name, type).GetComponent(type);
				if (c is AudioSource source)
				{
					// An AudioSource gets a clip named after its own object.
					source.clip = clip(name);
				}
				// Recurses, so a component's own null fields get children of their own.
				fill(c);
				return c;
			}
			return type == typeof(Sprite) ? blank : type == typeof(AudioClip) ? clip(name) : type == typeof(SpriteIndexer) ? frames : (object)null;
		}

		// "openedItemBG" -> "Opened Item BG"
		static string title(string field)
		{
			// A space is inserted wherever a lowercase letter meets a capital. "walkingFlipBook"
			// becomes "Walking Flip Book", while "BG" stays together.
			return Regex.Replace(char.ToUpper(field[0]) + field.Substring(1), "(?<=[a-z])(?=[A-Z])", " ");
		}

		// A new object (with a RectTransform, as under Unity's canvas) under parent, with those components.
		static GameObject add(Transform parent, string name, params Type[] types)
		{
			GameObject go = new GameObject(name ?? "");
			// Added first, so every object's transform is a RectTransform; the RectTransform casts
			// elsewhere in this file rely on it.
			go.AddComponent<RectTransform>();
			// A null parent leaves the object as a root. false keeps its local position rather
			// than its world position.
			go.transform.SetParent(parent, false);
			foreach (Type type in types)
			{
				go.AddComponent(type);
			}
			return go;
		}

		static T add<T>(Transform parent, string name) where T : Component
		{
			return (T)add(parent, name, typeof(T)).GetComponent(typeof(T));
		}

		// A Button on a new object (or on parent itself when name is null) that calls target's method; an object
		// named "... Button" gets a label with the rest of its name.
		static GameObject button(Transform parent, string name, Object target, string method, params object[] args)
		{
			GameObject go = name == null ? parent.gameObject : add(parent, name);
			if (name != null && name.EndsWith(" Button"))
			{
				// "Close Button" gets a "Label" child with the text "Close".
				add<TextMeshProUGUI>(go.transform, "Label").text = name.Substring(0, name.Length - " Button".Length);
			}
			wire(go, target, method, args);
			return go;
		}

		static void wire(GameObject go, Object target, string method, params object[] args)
		{
			// An existing Button is reused, so wiring an object twice adds a second listener
			// rather than a second Button.
			Button b = go.GetComponent<Button>() ?? go.AddComponent<Button>();
			b.onClick.AddPersistentListener(target, method, args);
		}

		static AudioClip clip(string name)
		{
			return new AudioClip { name = name };
		}

		static Sprite sprite(string name)
		{
			Sprite s = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}

		// Puts the game's static fields back to their values at the first build, as a fresh start of the app would:
		// a collection that started empty is emptied (in place, keeping its comparer), an array is copied again.
		static void resetStatics()
		{
			if (statics == null)
			{
				statics = new List<(FieldInfo, object, bool)>();
				// Open generic types are skipped because their static fields cannot be read, and
				// compiler-generated types are skipped as well.
				foreach (Type t in typeof(Game).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.IsDefined(typeof(CompilerGeneratedAttribute))))
				{
					// The class constructor runs before the fields are read, so the snapshot holds
					// the initializer values.
					RuntimeHelpers.RunClassConstructor(t.TypeHandle);
					// Constants are excluded.
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral))
					{
						object value = f.GetValue(null);
						// Only a non-array, non-string, non-Unity-object enumerable with no items
						// counts as empty. An empty Dictionary is true; a list holding three items
						// is false.
						bool empty = value is IEnumerable c && !(value is Array) && !(value is string) && !(value is Object) && !c.GetEnumerator().MoveNext();
						// Arrays are cloned so that later writes into the live array leave the
						// snapshot unchanged.
						statics.Add((f, value is Array a ? a.Clone() : value, empty));
					}
				}
			}
			foreach (var (f, value, emptyCollection) in statics)
			{
				object current = f.GetValue(null);
				if (emptyCollection)
				{
					// The snapshot instance is put back only when the field is now null or holds
					// another type; otherwise the current instance is kept and cleared.
					if (current == null || current.GetType() != value.GetType())
					{
						f.SetValue(null, current = value);
					}
					// Clear is found by reflection, so a type without a parameterless Clear is
					// left as is.
					current.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(current, null);
				}
				else if (!f.IsInitOnly)
				{
					// Arrays get a fresh copy on each build, while every other value is set back
					// by reference.
					f.SetValue(null, value is Array a ? a.Clone() : value);
				}
			}
		}
	}
}
