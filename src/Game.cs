/*
 * Root component that starts the app, drives per-frame input and game updates, and tracks focus so
 * play is saved on pause and data is refreshed after long absences. Awake sets the static
 * instance, hooks the log handler and initializes subsystems in a fixed order before showing the
 * main menu. Focus, pause and quit events all go through the isPaused setter. That setter records
 * when focus was lost and saves and syncs a running game. On return it calls refreshGame if
 * isTimeToRefreshData says enough time has passed. grantPurchase applies bought store products,
 * and HandleLog copies logs to the dev panel and sends warnings and errors to the server log.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Both values are seconds and are compared with Time.realtimeSinceStartup.
	/// </summary>
	const int DATA_REFRESH_SECONDS = 30 * 60; // 30 minutes
	const int PAUSE_REFRESH_SECONDS = 5 * 60; // 5 minutes

	public CanvasScaler canvasScaler;
	public TextAsset itemData;
	public Loading loading;
	public Camera uiCamera;
	public InGame inGame;
	public MainMenu mainMenu;
	public SaveSlotScreen saveSlotScreen;
	public AvatarScreen avatarScreen;
	public DevPanel devPanel;


	public static bool isCustomerService
	{
		get { return false; }
	}

	[NonSerialized]
	public VersionNumber thisVersion;
	
	[NonSerialized]
	public VersionNumber latestVersion;
	
	private float lostFocusTime;
	
	[NonSerialized]
	public float lastDataRefreshTime;

	public static Game instance = null;

	public bool isTimeToRefreshData
	{
		get
		{
			float realTime = Time.realtimeSinceStartup;
			// A lostFocusTime of 0 means the app has focus. For example, focus lost at 100s and
			// checked at 450s gives 350 > 300, so a refresh is due.
			bool wasBackgrounded = lostFocusTime > 0f && realTime - lostFocusTime > PAUSE_REFRESH_SECONDS;
			// After refreshGame sets lastDataRefreshTime to float.MinValue this is true until
			// getStartupData stamps a new time.
			bool shouldTimerRefresh = realTime - lastDataRefreshTime > DATA_REFRESH_SECONDS;
			return wasBackgrounded || shouldTimerRefresh;
		}
	}

	private bool _isPaused = false;
	
	public bool isPaused
	{
		get { return _isPaused; }
		set
		{
			if (_isPaused && !value && Tutorial.instance.isShowing)
			{
				// In the tutorial, paused will unpause when you close the options screen, but we need it to stay paused until the tutorial end screen is closed.
				return;
			}
			
			_isPaused = value;

			if (_isPaused)
			{
				// Focus loss and OS pause can both arrive. Checking for zero means a game is saved
				// and synced only once per absence.
				if (Mathf.Approximately(lostFocusTime, 0f))
				{
					if (isQuitting)
					{
						ServerLog.log("Quit App");
					}

					lostFocusTime = Time.realtimeSinceStartup;

					if (inGame.isInProgress)
					{
						inGame.save();
						SaveDB.syncToServer();
					}
				}
			}
			else
			{
				// Only the first resume event after a pause logs and refreshes. Resetting to 0
				// re-arms the pause branch.
				if (!Mathf.Approximately(lostFocusTime, 0f))
				{
					ServerLog.logFormat("App resuming after {0} seconds", Time.realtimeSinceStartup - lostFocusTime);
					
					if (isTimeToRefreshData)
					{
						ServerLog.log("Time to refresh data after regaining focus.");
						refreshGame();
					}

					lostFocusTime = 0f;
				}
			}
		}
	}

	public void refreshGame()
	{
		// Forces isTimeToRefreshData to be true, so the startup request is sent again rather than
		// skipped.
		lastDataRefreshTime = float.MinValue;
		Dialogs.instance.killAllDialogs();
		
		if (inGame.isInProgress)
		{
			inGame.cleanup();
			inGame.returnToMainMenu();
		}
		else
		{
			mainMenu.getStartupData();
		}
	}
	
	void Awake()
	{
		// Initialize static references
		instance = this;

		// Initialize handlers
		Application.logMessageReceived += HandleLog;

		// Configure app
		Application.targetFrameRate = 60;
		Application.runInBackground = false;

		// Initialize version numbers
		thisVersion = new VersionNumber(Application.version);

		// Initialize utilities
		FastTrig.init();
		
		// Initialize internals
		Localize.init();
		MobileDevice.init();
		PlayerData.init();
		AvatarType.init();

		// Initialize game data
		ItemType.loadData(this.itemData);

		// Initialize in app purchases
		IAP.loadDeferredGrants();

		// Initialize and start the main menu.
		inGame.init();
		devPanel.hide();
		mainMenu.show();

		ServerLog.logFormat("Launched App {0}", Application.version);
	}

	void Update()
	{
		TouchInput.update();
		KeyboardInput.update();
		ServerTime.validateTimeChange();

		inGame.update();
	}

	public void grantPurchase(string productId)
	{
		IAPProduct product = IAPProduct.find(productId);
		if (product == null)
		{
			Debug.LogError("Game.grantPurchase failed to find IAPProduct: " + productId);
			return;
		}

		// A bundle product grants each listed id by recursion and records nothing for itself.
		if (product.grantProductIds != null)
		{
			// This IAPProduct is actually a wrapper for ones with multiple grants.
			foreach (string grantProductId in product.grantProductIds)
			{
				grantPurchase(grantProductId);
			}
			return;
		}

		ServerLog.logFormat("grantPurchase: {0}", productId);

		// The non-consumable flag is written before the grant is applied, so it is set even when
		// the item below is deferred.
		if (product.type == ProductType.NonConsumable)
		{
			PlayerPrefs.SetInt(IAP.getPlayerPrefKey(productId), 1);
			PlayerPrefs.Save();
		}
		
		switch (product.grantType)
		{
			case IAPProduct.GrantType.ITEM:
			{
				if (inGame.isInProgress)
				{
					// NOTE: This assumes the user has a tile left over from using the offer dialog that created this grant.
					ItemType type = ItemType.find(product.title);
					PossibleItem possibleItem = type.createdValidatedPossibleItem();
					if (possibleItem.tile != null)
					{
						inGame.createMeter.createItemNow(possibleItem);
					}
					else
					{
						Debug.LogWarningFormat("Trying to grant item purchase but couldn't find tile to put it: {0}", productId);
						// The grant is kept as deferred rather than dropped when no tile is free.
						IAP.createDeferredGrant(productId);
					}
				}
				else
				{
					Debug.LogWarningFormat("Trying to grant item purchase while game isn't in progress: {0}", productId);
					IAP.createDeferredGrant(productId);
				}
				
				break;
			}
			case IAPProduct.GrantType.AVATAR:
			{
				if (avatarScreen.isShowing)
				{
					// NOTE: This assumes they chose a random avatar and then later chose to buy what they randomly got.
					avatarScreen.chooseButtonClicked();
				}
				
				break;
			}
			case IAPProduct.GrantType.SAVE_SLOT:
			{
				// For slot products, grantValue is the slot number.
				saveSlotScreen.unlockSlot(product.grantValue);
				break;
			}
		}
	}

	public Dictionary<string, object> getInfoForAnalytics(params KeyValuePair<string, object>[] extraParams)
	{
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		// Outside a running game only extraParams are returned. An extra key that is already
		// present makes Add throw.
		if (inGame.isInProgress)
		{
			bool hasFire = Item.itemExists(ItemType.firePit) || Item.itemExists(ItemType.smallFire) || Item.itemExists(ItemType.mediumFire) || Item.itemExists(ItemType.largeFire);

			eventParams = new Dictionary<string, object>
			{
				{ "day", inGame.day },
				{ "hydration", inGame.player.hydration },
				{ "nutrition", inGame.player.nutrition },
				{ "health", inGame.player.health },
				{ "hasFirePit", hasFire },
				{ "hasAxe", Item.itemExists(ItemType.axe) },
				{ "hasSmallPouch", Item.itemExists(ItemType.find("Small Pouch")) },
				{ "hasLargePouch", Item.itemExists(ItemType.find("Large Pouch")) },
				{ "hasLeanTo", Item.itemExists(ItemType.find("Lean-To")) },
				{ "hasHut", Item.itemExists(ItemType.find("Hut")) },
				{ "hasTimeTiki", Item.itemExists(ItemType.find("Time Tiki")) },
				{ "hasRainTiki", Item.itemExists(ItemType.find("Rain Tiki")) }
			};
		}
		
		foreach (var kvp in extraParams)
		{
			eventParams.Add(kvp.Key, kvp.Value);
		}
		
		return eventParams;
	}
	
	void OnApplicationFocus(bool hasFocus)
	{
		// Losing focus and being paused both map to isPaused, in whichever order the platform
		// sends them.
		isPaused = !hasFocus;
	}

	void OnApplicationPause(bool pauseStatus)
	{
		isPaused = pauseStatus;
	}

	bool isQuitting;
	
	void OnApplicationQuit()
	{
		// isQuitting is set first so the setter logs "Quit App", though only if this is the first
		// pause event of the absence.
		isQuitting = true;
		isPaused = true;
	}

	void HandleLog(string logString, string stackTrace, LogType type)
	{
		Color textColor = Color.white;
		string logPrefix = string.Empty;

		// Plain Log messages keep white text and no prefix, so they go only to the dev panel.
		switch (type)
		{
			case LogType.Assert:
			case LogType.Error:
			case LogType.Exception:
				textColor = Color.red;
				logPrefix = "ERROR";
				break;

			case LogType.Warning:
				textColor = Color.yellow;
				logPrefix = "WARNING";
				break;
		}

		devPanel.log.addLog(logString, textColor, stackTrace);

		if (logPrefix != string.Empty)
		{
			ServerLog.log(string.Format("{0}: {1}", logPrefix, logString), true);
		}
	}
}
