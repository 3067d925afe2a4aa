using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
	/// <summary>
	/// The player's typed input: each line is one command (screen, call, tap, pinch, click, drag, wait, quit); after it
	/// the game runs half a second of frames. run returns what the command printed, plus the errors the game logged.
	/// </summary>
	public class Commands
	{
		const float FRAMES_AFTER_COMMAND = 0.5f;
		const int PINCH_FRAMES = 10;
		const float PINCH_START_DISTANCE = 300;

		readonly StringBuilder output = new StringBuilder();

		public bool hasQuit { get; private set; }

		public Commands()
		{
			Application.logMessageReceived += (message, stackTrace, type) =>
			{
				if (type == LogType.Error || type == LogType.Exception)
				{
					output.AppendLine("error: " + message);
				}
			};
		}

		public string run(string line)
		{
			List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
			if (words.Count == 0)
			{
				return "";
			}
			string[] args = words.Skip(1).ToArray();
			float frames = FRAMES_AFTER_COMMAND;
			try
			{
				switch (words[0])
				{
					case "screen":
						screen();
						frames = 0;
						break;
					case "call":
						call(args[0], args[1], args.Skip(2).ToArray());
						break;
					case "tap":
						tap(int.Parse(args[0]), int.Parse(args[1]));
						break;
					case "pinch":
						pinch(float.Parse(args[0], CultureInfo.InvariantCulture));
						break;
					case "click":
						GameObject target = find(args[0]);
						foreach (PointerEventType type in new[] { PointerEventType.Enter, PointerEventType.Down, PointerEventType.Up, PointerEventType.Click, PointerEventType.Exit })
						{
							EngineLoop.SendPointer(target, type, target.transform.position);
						}
						break;
					case "drag":
						drag(args[0], args[1]);
						break;
					case "wait":
						frames = float.Parse(args[0], CultureInfo.InvariantCulture);
						break;
					case "quit":
						EngineLoop.SendApplicationMessage("OnApplicationQuit");
						hasQuit = true;
						break;
					default:
						output.AppendLine("unknown command: " + words[0]);
						frames = 0;
						break;
				}
			}
			catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is InvalidCastException)
			{
				output.AppendLine(e is IndexOutOfRangeException ? "missing arguments: " + line : e.Message);
			}
			catch (TargetInvocationException e)
			{
				output.AppendLine("error: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			}
			EngineLoop.RunFor(frames);
			string printed = output.ToString();
			output.Clear();
			return printed;
		}

		// The open dialog, then every active label's text by object path.
		void screen()
		{
			Dialog dialog = Dialogs.instance == null ? null : Dialogs.instance.currentDialog;
			output.AppendLine("dialog: " + (dialog == null ? "none" : dialog.name));
			foreach (TextMeshProUGUI label in active().SelectMany(go => go.GetComponents<TextMeshProUGUI>()))
			{
				if (label.text != "")
				{
					output.AppendLine(path(label.transform) + ": " + label.text.Replace("\n", " | "));
				}
			}
			if (InGame.instance != null && InGame.instance.worldCollider.gameObject.activeInHierarchy)
			{
				output.AppendLine("World Camera size: " + InGame.instance.worldCamera.orthographicSize.ToString(CultureInfo.InvariantCulture));
			}
		}

		// What a button calls: a public method of the n-th active component of a game type (Type#n).
		void call(string typeName, string methodName, string[] args)
		{
			(string name, int index) = numbered(typeName);
			Type type = typeof(Game).Assembly.GetType(name) ?? throw new ArgumentException("unknown type: " + name);
			Component target = active().SelectMany(go => go.GetComponents<Component>()).Where(type.IsInstanceOfType).ElementAtOrDefault(index)
				?? throw new ArgumentException("no active " + typeName);
			MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
				?? throw new ArgumentException("no method " + methodName + " with " + args.Length + " arguments on " + name);
			object[] values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
				: Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			object result = method.Invoke(target, values);
			if (result is IEnumerator routine)
			{
				Game.instance.StartCoroutine(routine);
			}
			else if (result != null)
			{
				output.AppendLine(result.ToString());
			}
		}

		// A tap on the island: pointer down and up on the world collider at the tile's world point.
		void tap(int x, int y)
		{
			Tile tile = Tile.getAt(x, y) ?? throw new ArgumentException("no tile " + x + ", " + y);
			GameObject collider = island();
			EngineLoop.SendPointer(collider, PointerEventType.Down, tile.transform.position);
			EngineLoop.SendPointer(collider, PointerEventType.Up, tile.transform.position);
		}

		// Two fingers down on the island around the screen's centre, moved apart or together over a few frames until
		// their distance is factor times the start, then lifted.
		void pinch(float factor)
		{
			island();
			for (int i = 0; i <= PINCH_FRAMES; i++)
			{
				float half = PINCH_START_DISTANCE / 2 * Mathf.Lerp(1, factor, (float)i / PINCH_FRAMES);
				TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
				Input.SetTouches(new Touch { position = new Vector2(Screen.width / 2f - half, Screen.height / 2f), phase = phase },
					new Touch { position = new Vector2(Screen.width / 2f + half, Screen.height / 2f), phase = phase });
				EngineLoop.RunFrame();
			}
			Input.SetTouches();
		}

		// The world collider that island touches go to, while the island is shown.
		static GameObject island()
		{
			GameObject collider = InGame.instance.worldCollider.gameObject;
			return collider.activeInHierarchy ? collider : throw new ArgumentException("the island is not shown");
		}

		// Presses the source and drags it out (which may show the drop targets), enters the target and releases there
		// (the release goes to the pressed object, as in Unity).
		void drag(string sourceName, string targetName)
		{
			GameObject source = find(sourceName);
			Vector3 from = source.transform.position;
			EngineLoop.SendPointer(source, PointerEventType.Enter, from);
			EngineLoop.SendPointer(source, PointerEventType.Down, from);
			EngineLoop.SendPointer(source, PointerEventType.BeginDrag, from);
			EngineLoop.SendPointer(source, PointerEventType.Drag, from);
			EngineLoop.SendPointer(source, PointerEventType.Exit, from);
			GameObject target = find(targetName, false);
			Vector3 to = target == null ? from : target.transform.position;
			if (target != null)
			{
				EngineLoop.SendPointer(target, PointerEventType.Enter, to);
			}
			EngineLoop.SendPointer(source, PointerEventType.Up, to);
			EngineLoop.SendPointer(source, PointerEventType.EndDrag, to);
			if (target == null)
			{
				throw new ArgumentException("no active object " + targetName + " (released without a target)");
			}
			EngineLoop.SendPointer(target, PointerEventType.Exit, to);
		}

		// The n-th active object of that name (Name#n), in hierarchy order.
		static GameObject find(string nameAndIndex, bool isRequired = true)
		{
			(string name, int index) = numbered(nameAndIndex);
			GameObject found = active().Where(go => go.name == name).ElementAtOrDefault(index);
			return found != null || !isRequired ? found : throw new ArgumentException("no active object " + nameAndIndex);
		}

		static (string, int) numbered(string text)
		{
			int hash = text.LastIndexOf('#');
			return hash < 0 ? (text, 0) : (text.Substring(0, hash), int.Parse(text.Substring(hash + 1)));
		}

		// Active objects depth-first: roots in creation order, children in sibling order.
		static IEnumerable<GameObject> active()
		{
			return EngineLoop.allGameObjects.Where(go => go.transform.parent == null && go.activeSelf)
				.SelectMany(go => go.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
		}

		static string path(Transform t)
		{
			return t.parent == null ? t.name : path(t.parent) + "/" + t.name;
		}
	}
}
