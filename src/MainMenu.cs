/*
 * Main menu screen that fetches startup data from the server and handles the menu buttons and the
 * Facebook connection state. show calls getStartupData. That method sends one swapStartup request
 * with the player id and a JSON map of local save timestamps, unless data was already fetched and
 * no refresh is due. startupDataCallback applies the reply: server time, URLs, server save data
 * and slots to resync, purchase state, player id and creation date, then analytics, IAP and the
 * startup message. didGetStartupData gates the Facebook button, so the button appears only after a
 * successful startup when no Facebook id is known.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using TMPro;

public class MainMenu : GameMode
	{
		public GameObject ui;
		public TextMeshProUGUI versionLabel;
		public GameObject restoreButton;
		public GameObject fbButton;
		public RawImage fbPlayerPic;
		public TextMeshProUGUI[] testEnvironmentLabels;
		
		private bool didGetStartupData;
		

		private void Awake()
		{
			foreach (TextMeshProUGUI label in testEnvironmentLabels)
			{
				// For example, "prod" gives "PROD Server\nEnvironment".
				label.text = string.Format("{0} Server\nEnvironment", GameEnv.envString.ToUpper());
			}
			// Only the first label's parent is toggled, so the array must have at least one entry.
			testEnvironmentLabels[0].transform.parent.gameObject.SetActive(!GameEnv.isProd);

			versionLabel.text = string.Format("v{0}", Application.version);
			fbPlayerPic.gameObject.SetActive(false);
			fbButton.SetActive(false);

			bool showRestoreButton = !Game.isCustomerService;
			showRestoreButton = false; // The restore button is always hidden.
			restoreButton.SetActive(showRestoreButton);
		}

		public override void show()
		{
			base.show();
			getStartupData();
		}

		public void getStartupData()
		{
			if (Game.isCustomerService && PlayerData.playerId == string.Empty)
			{
				// Wait for CS auth.
				return;
			}

			// The request goes out on the first show or when a refresh is due. Offline, it is
			// silently skipped, didGetStartupData stays false, and the next show retries.
			if (!didGetStartupData || Game.instance.isTimeToRefreshData)
			{
				if (GameEnv.isLocal || Application.internetReachability != NetworkReachability.NotReachable)
				{
					Game.instance.loading.show();
					
					// Build a dictionary of slots with the timestamp of each globals save data.
					string slots = string.Empty;
					for (int slotNum = 0; slotNum < SaveSlotScreen.MAX_SAVE_SLOTS; slotNum++)
					{
						GameGlobals globals = GameGlobals.load(slotNum);
						if (globals != null)
						{
							if (slots != string.Empty)
							{
								slots += ",";
							}
							// For example, slots 0 and 2 with timestamps 100 and 250 give
							// {"Slot_0":{"Globals_0":{"Timestamp":100}},"Slot_2":{"Globals_2":{"Timestamp":250}}}.
							// With no saves the result is {}.
							slots += "\"Slot_" + slotNum + "\":{\"Globals_" + slotNum + "\":{\"Timestamp\":" + globals.timestamp + "}}";
						}
					}
					slots = "{" + slots + "}";

					// The time is stamped when the request is sent, so even a failed reply pushes
					// the next timed refresh back by 30 minutes.
					Game.instance.lastDataRefreshTime = Time.realtimeSinceStartup;
					APIManager.call("swapStartup", startupDataCallback, new string[]
					{
						"game", "swap",
						"playerId", PlayerData.playerId,
						"gameInfo", slots
					});
				}
			}
		}

		private void startupDataCallback(JSON request, JSON response, bool isSuccessful)
		{
			// A failed call has a null response, and || stops before it is read. Either case
			// clears any local Facebook id.
			if (!isSuccessful || response.getString("player.fbId", string.Empty, true) == string.Empty)
			{
				if (PlayerData.fbId != string.Empty)
				{
					// Our local fbId is some different default, or is stale because they disconnected from FB before we had a chance to sync with the server. Use empty.
					PlayerData.disconnectFacebook();
				}
			}
			
			Dictionary<string, object> eventParams = new Dictionary<string, object>
			{
				{ "playerId", PlayerData.playerId },
				{ "fbId", PlayerData.fbId },
				{ "version", Application.version },
				{ "env", GameEnv.envString }
			};
			
			if (!isSuccessful)
			{
				Analytics.CustomEvent("startupDataFailed", eventParams);
				Debug.LogError("Failed to get startup data.");
				// The server time is set from 0 and loading is hidden. didGetStartupData stays
				// false, so a later getStartupData tries again.
				ServerTime.setTimestampFromServer(0);
				Game.instance.loading.hide();
				return;
			}

			ServerTime.setTimestampFromServer(response.getInt("system.timestamp", 0));

			Url.init(response);
			SaveDB.saveGameDataFromServer(response.getStringJSONDict("gameData.serverData"));

			int[] slotsToSync = response.getIntArray("gameData.slotsToSync");
			foreach (int slotNum in slotsToSync)
			{
				Debug.LogFormat("Need to sync slot {0}", slotNum);
				SaveDB.forceSlotSync(slotNum);
			}

			PlayerData.isPurchaser = response.getBool("isPurchaser", false);
			// DateTime.Parse throws on an empty or malformed serverTime, unlike createDate below,
			// which is caught. A throw here ends the callback before didGetStartupData is set.
			PlayerData.serverTime = DateTime.Parse(response.getString("system.serverTime", string.Empty, true));
			Game.instance.latestVersion = new VersionNumber(response.getString("system.latestVersionAndroid", string.Empty, true));
			
			string createDateStr = response.getString("player.createDate", string.Empty, true);
			try
			{
				PlayerData.playerCreatedDate = DateTime.Parse(createDateStr);
			}
			catch
			{
				Debug.LogErrorFormat("Invalid player.createDate string: {0}", createDateStr);
			}
			
			string responsePlayerId = response.getString("player.playerId", string.Empty, true);
			// A different server id replaces the local player. The same id syncs saves only when
			// verifyPlayerId passes.
			if (PlayerData.playerId != responsePlayerId)
			{
				PlayerData.saveNewPlayer(responsePlayerId);
			}
			else if (PlayerData.verifyPlayerId()) // If our data was verified (it wasn't a fake/bad playerId)...
			{
				SaveDB.syncToServer();
			}

			Debug.LogFormat("Player is {0} days old.", PlayerData.playerAge);
			eventParams.Add("daysOld", PlayerData.playerAge);
			eventParams.Add("isPurchaser", PlayerData.isPurchaser);
			Analytics.CustomEvent("startup", eventParams);

			IAP.initializeFromStartup(response);
			MOTDDialog.showAtStartup(response);
			
			// Set only after all the steps above, so showFacebookButton can show the button from
			// here on.
			didGetStartupData = true;

			if (PlayerData.fbId == string.Empty)
			{
				showFacebookButton();
			}
		}

		public void facebookConnected()
		{
			Game.instance.mainMenu.fbButton.SetActive(false);
			// Requests a 128x128 square profile picture, which getPlayerPicCallback shows if a
			// texture comes back.
			FB.API("me/picture?type=square&height=128&width=128", HttpMethod.GET, getPlayerPicCallback);
		}

		public void facebookDisconnected()
		{
			showFacebookButton();
			fbPlayerPic.gameObject.SetActive(false);
		}

		public void showFacebookButton()
		{
			if (didGetStartupData && !Game.isCustomerService)
			{
				fbButton.SetActive(true);
			}
		}

		private void getPlayerPicCallback(IGraphResult result)
		{
			if (result == null)
			{
				Debug.LogWarning("null result when requesting player pic");
				return;
			}

			if (result.Texture != null)
			{
				fbPlayerPic.texture = result.Texture;
				fbPlayerPic.gameObject.SetActive(true);
			}
		}
		
		public void newGameClicked()
		{
			Sound.play("Button");
			hide();
			Game.instance.saveSlotScreen.show(false);
		}

		public void resumeClicked()
		{
			Sound.play("Button");

			// Resume is ignored while no player id is set, and the menu stays open.
			if (PlayerData.playerId == string.Empty)
			{
				return;
			}

			hide();
			Game.instance.saveSlotScreen.show(true);
		}

		public void aboutClicked()
		{
			Sound.play("Button");
			AboutScreenDialog.showDialog();
		}

		public void facebookPageClicked()
		{
			Sound.play("Button");
			Url.open(Url.FACEBOOK);
		}
		
		public void fbConnectClicked()
		{
			Sound.play("Button");
			FBFunctions.instance.login();
		}
		
		public void fbProfileIconClicked()
		{
			Sound.play("Button");
			GenericDialog.showDialog(
				Localize.text("Would you like to disconnect from facebook?"),
				Localize.text("No"), Localize.text("Yes"),
				disconnectDialogConfirm);
		}
		private void disconnectDialogConfirm(Dictionary<string, object> args)
		{
			// Buttons are ordered No then Yes, so choice 1 is Yes. A missing choice defaults to 0
			// and counts as No.
			int choice = Common.getValueWithDefault(args, "choice", 0);
			
			if (choice != 1)
			{
				return;
			}
			
			// They clicked Yes to disconnect.
			PlayerData.disconnectFacebook();
		}

		public void restoreClicked()
		{
			Sound.play("Button");
			IAP.restorePurchases();
		}
	}
