// Replacement for the iTween tweening plug-in: each MoveTo / ScaleTo / ValueTo adds one iTween component to
// the target that eases its value over "time" (after "delay") in game time, then removes itself.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutQuart,
		easeOutBack,
		easeInBack,
		easeOutElastic
	}

	string type;
	Hashtable args;
	float time, delay, elapsed, fromValue, toValue;
	EaseType ease;
	bool started, done;
	Vector3 fromVector, toVector;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		// An odd trailing argument is dropped without a word; iTween's Hash logs an error and
		// returns null instead.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, "move", args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, "scale", args);
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, "value", args);
	}

	/// Stops the tweens of one type ("move", "scale", "value", or "MoveTo" and so on) on the object.
	public static void Stop(GameObject target, string type)
	{
		string wanted = type.ToLowerInvariant();
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (!tween.done && (wanted == tween.type || wanted == tween.type + "to"))
			{
				tween.finish();
			}
		}
	}

	static void Launch(GameObject target, string type, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.args = args;
		tween.time = number(args, "time", 1f);
		tween.delay = number(args, "delay", 0f);
		tween.fromValue = number(args, "from", 0f);
		tween.toValue = number(args, "to", 0f);
		object ease = args["easetype"];
		if (ease is EaseType)
		{
			tween.ease = (EaseType)ease;
		}
		else if (ease == null || !Enum.TryParse(ease.ToString(), true, out tween.ease))
		{
			// An ease type that is missing or unknown falls back to linear; iTween's default is
			// easeOutExpo.
			tween.ease = EaseType.linear;
		}
	}

	static float number(Hashtable args, string key, float fallback)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	bool isLocal
	{
		get { return args["islocal"] is bool && (bool)args["islocal"]; }
	}

	void Update()
	{
		if (done)
		{
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay)
		{
			return;
		}
		if (!started)
		{
			started = true;
			if (type == "scale")
			{
				fromVector = transform.localScale;
				toVector = (Vector3)args["scale"];
			}
			else if (type == "move")
			{
				fromVector = isLocal ? transform.localPosition : transform.position;
				toVector = new Vector3(number(args, "x", fromVector.x), number(args, "y", fromVector.y), number(args, "z", fromVector.z));
			}
		}
		float t = time <= 0f || elapsed - delay >= time - 0.0001f ? 1f : (elapsed - delay) / time;
		apply(t >= 1f ? 1f : eased(ease, t));
		if (t >= 1f)
		{
			finish();
		}
	}

	void apply(float e)
	{
		if (type == "value")
		{
			GameObject receiver = args["onupdatetarget"] as GameObject ?? gameObject;
			if (args["onupdate"] is string method)
			{
				receiver.SendMessage(method, fromValue + (toValue - fromValue) * e);
			}
			return;
		}
		Vector3 value = fromVector + (toVector - fromVector) * e;
		if (type == "scale")
		{
			transform.localScale = value;
		}
		else if (isLocal)
		{
			transform.localPosition = value;
		}
		else
		{
			transform.position = value;
		}
	}

	/// <summary>
	/// Ends the tween without sending oncomplete, which iTween sends to its target; onstart is
	/// ignored as well.
	/// </summary>
	void finish()
	{
		done = true;
		Destroy(this);
	}

	static float eased(EaseType ease, float t)
	{
		const float back = 1.70158f;
		switch (ease)
		{
			case EaseType.easeOutQuart:
				return 1f - MathF.Pow(1f - t, 4f);
			case EaseType.easeOutBack:
				float u = t - 1f;
				return 1f + u * u * ((back + 1f) * u + back);
			case EaseType.easeInBack:
				return t * t * ((back + 1f) * t - back);
			case EaseType.easeOutElastic:
				// Decaying sine with a period of 0.3, starting at 0 and settling on 1.
				return MathF.Pow(2f, -10f * t) * MathF.Sin((t - 0.075f) * 2f * MathF.PI / 0.3f) + 1f;
			default:
				return t;
		}
	}
}
