/*
 * Runs the two-step new-game setup: pick a character, then pick a difficulty. Each call to show
 * works out which difficulties are unlocked from the save slots. It builds the avatar buttons
 * once, reselects the current avatar and scrolls the list in. avatarClicked fills the detail
 * panel. chooseButtonClicked either starts a purchase for a locked avatar or stores the avatar on
 * the player and moves on to the difficulty step. unlockAvatar is the purchase-success path back
 * into chooseButtonClicked, and chooseDifficulty starts the game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class AvatarScreen : GameMode
{
	public static int newGameSlot = -1;
	
	public GameObject characterChoice;
	public GameObject difficultyChoice;
	
	public Image selectedAvatarPortrait;
	public TextMeshProUGUI chooseButtonLabel;
	public ScrollRect scrollRect;
	public GameObject lockIcon;
	public TextMeshProUGUI lockPriceLabel;
	public TextMeshProUGUI selectedAvatarNameLabel;
	public TextMeshProUGUI selectedAvatarInfoLabel;
	public AvatarButton avatarButtonTemplate;
	public GameObject[] difficultyLocks;
	
	private List<AvatarButton> avatars = new List<AvatarButton>();
	private AvatarType selectedAvatarType;
	/// <summary>
	/// -1 means no save slot has been finished, so isDifficultyUnlocked leaves only difficulty 0
	/// open (0 &lt;= -1 + 1).
	/// </summary>
	private int highestFinishedDifficulty = -1;

	public override void show()
	{
		showCharacterChoice();
		
		//Lock each character that is beyond the player's unlock progress
		highestFinishedDifficulty = -1;
		for (int slot = 0; slot < SaveSlotScreen.MAX_SAVE_SLOTS; slot++)
		{
			GameGlobals gameGlobals = GameGlobals.load(slot);
			// A slot counts only if it loads and has a rescuedDay above zero; the highest
			// difficulty among those slots wins.
			if (gameGlobals != null
			    && gameGlobals.difficulty > highestFinishedDifficulty
			    && gameGlobals.rescuedDay > 0)
			{
				highestFinishedDifficulty = gameGlobals.difficulty;
			}
		}
		//The first difficulty should be available at all times.
		for (int i = 1; i < 4; i++)
		{
			// The loop covers indexes 1 to 3, so difficultyLocks needs at least four entries;
			// index 0 is never locked or unlocked here.
			difficultyLocks[i].SetActive(!isDifficultyUnlocked(i));
		}

		// Buttons are built only on the first show; later shows reuse the same list.
		if (avatars.Count == 0)
		{
			foreach (AvatarType avatarType in AvatarType.allSorted)
			{
				AvatarButton avatarButton = Common.createItemForLayout<AvatarButton>(avatarButtonTemplate, avatars);
				avatarButton.type = avatarType;
			}
			// The template is hidden after the clones are made, so it never appears as an extra
			// entry.
			avatarButtonTemplate.gameObject.SetActive(false);
		}
		
		foreach (AvatarButton avatar in avatars)
		{
			// Product info is refreshed on every show, so lock state and prices follow any
			// purchases made since the last visit.
			avatar.setProductInfo();
		}
		
		// On the first show the first avatar in sorted order is selected; later shows keep the
		// player's previous choice.
		if (selectedAvatarType == null)
		{
			avatarClicked(avatars[0].type);
		}
		else
		{
			avatarClicked(selectedAvatarType);
		}
		
		//Location defaults to starting off the scroll view and animating to the far left.
		gameObject.SetActive(true);
		// iTween calls updateInitialScroll by name with values from 1 to 0 over 0.75 s, moving the
		// list from its far right end to its far left.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", 0.75f,
			"easetype", iTween.EaseType.easeOutQuart,
			"onupdate", "updateInitialScroll"));
	}
	
	private void showCharacterChoice()
	{
		characterChoice.SetActive(true);
		difficultyChoice.SetActive(false);
	}
	
	private void showDifficultyChoice()
	{
		// With no save game the difficulty step is skipped and Tutorial is chosen directly.
		if (!SaveSlotScreen.hasSaveGame)
		{
			chooseDifficulty((int)GameplayData.Difficulty.Tutorial);
			return;
		}
		
		characterChoice.SetActive(false);
		difficultyChoice.SetActive(true);
	}
	
	private void updateInitialScroll(float value)
	{
		scrollRect.horizontalNormalizedPosition = value;
	}
	
	public void doneClicked()
	{
		Sound.play("Button");
		// Back steps from the difficulty step to the character step; from the character step it
		// leaves the screen.
		if (difficultyChoice.activeSelf)
		{
			showCharacterChoice();
		}
		else
		{
			hide();
			if (SaveSlotScreen.hasSaveGame)
			{
				Game.instance.saveSlotScreen.show();
			}
			else
			{
				Game.instance.mainMenu.show();
			}
		}
	}
	
	public void avatarClicked(AvatarType type)
	{
		selectedAvatarType = type;

		//Glow selection
		foreach (AvatarButton button in avatars)
		{
			button.glow.SetActive(button.type == type);
		}
		
		//Set the portrait
		selectedAvatarPortrait.sprite = type.portrait;
		
		//Set Name
		selectedAvatarNameLabel.text = type.name;
		
		//Set info 
		selectedAvatarInfoLabel.text = type.displayInfo;
		
		//Set the name and lock state of the choose button.
		if (type.isLocked)
		{
			// A locked avatar's button reads "Unlock", a line break, then the avatar name.
			chooseButtonLabel.text = string.Format("{0}\n{1}", Localize.text("Unlock"), type.name);
		}
		else
		{
			chooseButtonLabel.text = Localize.text("Start Game");
		}
		
		lockIcon.SetActive(type.isLocked);
		//Set lock icon and icon
		if (type.isLocked)
		{
			lockPriceLabel.text = type.price;
		}
	}
	
	public void chooseButtonClicked()
	{
		Sound.play("Button");
		if (selectedAvatarType.isLocked)
		{
			if (IAP.canMakePurchases)
			{
				if (selectedAvatarType.product != null)
				{
					// Once the purchase succeeds, unlockAvatar acts only if
					// IAP.purchasedFromGameMode is this screen.
					selectedAvatarType.product.purchase(this);
				}
				else
				{
					IAP.showDisabledProductDialog();
				}
			}
			else
			{
				IAP.showUnreachableDialog();
			}
		}
		else 
		{
			// The avatar is stored on the player before the difficulty is known, so startNewGame
			// can use both.
			InGame.instance.player.avatarType = selectedAvatarType;
			showDifficultyChoice();
		}
	}
	
	public void chooseDifficulty(int difficulty)//One of these gets chosen
	{
		InGame.instance.difficulty = difficulty;
	
		// English players are asked whether to play the tutorial; other languages start right
		// away.
		if (difficulty == (int)GameplayData.Difficulty.Tutorial)//0
		{
			if (Localize.language == "en")
			{
				GenericDialog.showDialog("Would you like to enable the tutorial? This is highly recommended for first-time players.", 
				                         "No", "Yes", tutorialCallback);
			}
			else
			{
				Game.instance.StartCoroutine(InGame.instance.startNewGame());
			}
		}
		else if (!isDifficultyUnlocked(difficulty))// 1 2 3
		{
			GenericDialog.showDialog(Localize.text("This difficulty level is locked until you complete the game in the previous difficulty level."));
		}
		else
		{
			Game.instance.StartCoroutine(InGame.instance.startNewGame());
		}
	}
	
	private void tutorialCallback(Dictionary<string, object> args)
	{
		// A missing "choice" counts as 0, which starts the game without the tutorial.
		bool playTutorial = Common.getValueWithDefault(args, "choice", 0) == 1;
		Game.instance.StartCoroutine(InGame.instance.startNewGame(playTutorial));
	}
	
	private bool isDifficultyUnlocked(int difficulty)
	{
		// Example: if the highest finished difficulty is 1, difficulties 0 to 2 are open and 3 is
		// locked.
		return difficulty <= highestFinishedDifficulty + 1;
	}
	
	//Called from IAP success.
	public void unlockAvatar(int avatarTypeId)
	{
		if (IAP.purchasedFromGameMode == this)
		{
			// The type is looked up again by id, and chooseButtonClicked runs again; if the avatar
			// now reports unlocked, play moves on to the difficulty step.
			selectedAvatarType = AvatarType.find(avatarTypeId);
			chooseButtonClicked();
		}
	}
}
