// Stand-in for the Facebook SDK's example menu helpers (Facebook.Unity.Example) that src's two example
// menus build on: no on-screen GUI, so no button is ever pressed; results and logs go to Debug.Log.
using UnityEngine;

namespace Facebook.Unity.Example
{
	public abstract class MenuBase : MonoBehaviour
	{
		protected string Status { get; set; }

		protected abstract void GetGui();

		protected bool Button(string label)
		{
			return false;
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
