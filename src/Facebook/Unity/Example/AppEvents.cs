/*
 * Example menu that logs one Facebook app event with a description parameter and no numeric value,
 * then writes the app's analytics page to the log view.
 */
namespace Facebook.Unity.Example
{
    using System.Collections.Generic;
    using UnityEngine;

    internal class AppEvents : MenuBase
    {
        protected override void GetGui()
        {
            if (this.Button("Log FB App Event"))
            {
                this.Status = "Logged FB.AppEvent";

                string eventName = "fb_mobile_achievement_unlocked";
                // Passing null sends the event with no numeric value attached, only the name and
                // parameters.
                float? none = null;
                var eventParams = new Dictionary<string, object>() { { "fb_description", "Clicked 'Log AppEvent' button" } };

                FB.LogAppEvent(eventName, none, eventParams);
                LogView.AddLog("You may see results showing up at https://www.facebook.com/analytics/" + FB.AppId);
            }
        }
    }
}
