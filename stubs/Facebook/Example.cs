// Stand-in for the Facebook SDK's example menu helpers (Facebook.Unity.Example) that src's two example
// menus build on: no on-screen GUI; Press(label) runs GetGui with that one button pressed and answers Status;
// results and logs go to Debug.Log.
using UnityEngine;

namespace Facebook.Unity.Example
{
	public abstract class MenuBase : MonoBehaviour
	{
		string pressed;

		protected string Status { get; set; }

		protected abstract void GetGui();

		/// Stand-in only: what a tap on the button with this label does; answers the Status that the menu set.
		public string Press(string label)
		{
			pressed = label;
			GetGui();
			pressed = null;
			return Status;
		}

		protected bool Button(string label)
		{
			return label == pressed;
		}

		protected void HandleResult(IResult result)
		{
			Status = result == null ? "Null result" : result.Error ?? result.RawResult;
			Debug.Log(Status);
		}
	}

	public static class LogView
	{
		public static void AddLog(string log)
		{
			Debug.Log(log);
		}
	}
}
