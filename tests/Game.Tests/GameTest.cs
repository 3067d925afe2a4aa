using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a fresh engine, the scene as the start builds it (PlayerPrefs and server in memory, seed 1),
/// and the start's typed commands. Errors that the game logs are collected in errors.
/// </summary>
public abstract class GameTest
{
	protected readonly Commands commands;
	protected readonly List<string> errors = new List<string>();

	protected GameTest()
	{
		EngineLoop.Reset();
		FB.SetUserForTest();
		GameScene.Build(null);
		commands = new Commands();
		Application.logMessageReceived += (message, stackTrace, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				errors.Add(message + "\n" + stackTrace);
			}
		};
	}

	protected string run(params string[] lines)
	{
		return string.Concat(lines.Select(commands.run));
	}

	/// New game in slot 0 with the free avatar, tutorial declined, island made.
	protected void newGame()
	{
		run("call MainMenu newGameClicked", "call AvatarScreen chooseButtonClicked", "click \"Button 0\"", "wait 3");
	}

	/// Opens the create list, taps the Craft button of that recipe's row, waits that many seconds and returns the screen.
	protected string craft(string name, int seconds)
	{
		run("click \"Create Button\"");
		int row = game.createList.GetComponentsInChildren<PossibleItemScript>().ToList().FindIndex(r => r.nameLabel.text == name);
		return run("click \"Craft Button#" + row + "\"", "wait " + seconds, "screen");
	}

	protected static InGame game
	{
		get { return InGame.instance; }
	}
}
