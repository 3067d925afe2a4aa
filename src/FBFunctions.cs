/*
 * Links the app to the Facebook SDK and ties a Facebook login to the game's own player account on
 * the server. Awake initialises the SDK, and the init callback updates the main menu depending on
 * whether a stored Facebook id and an active login are both present. login() asks for read
 * permissions. authCallback stores the Facebook user id and starts connectFB, which sends the
 * current and chosen player ids to the "connectFB" API call. connectFBCallback then either asks
 * the user to choose between two accounts or switches to the returned player id and reloads the
 * save from the server.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

using Facebook.Unity;

public class FBFunctions : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to whichever FBFunctions component awoke most recently.
    /// </summary>
    public static FBFunctions instance {get; private set;}
    void Awake(){
        instance = this;

        // FB.Init is only called once per session; a second FBFunctions that awakes after the SDK
        // is ready only reports app activation.
        if(!FB.IsInitialized) {
            FB.Init(this.onInitializedFacebook, onHideUnity, null);
        } else {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Runs when FB.Init completes. The menu is only marked connected when a Facebook id was saved
    /// earlier through PlayerData and the SDK still reports a logged-in user.
    /// </summary>
    private void onInitializedFacebook() {
        if (FB.IsInitialized)
        {
            FB.ActivateApp(); // Signal an app activation App Event

            if(PlayerData.fbId != string.Empty && FB.IsLoggedIn){
                Game.instance.mainMenu.facebookConnected();
            }else{
                //Only show the notice when there is an active internet connection
                if(Application.internetReachability != NetworkReachability.NotReachable)
                {
                    // Any other state counts as disconnected, but the menu is told only when the
                    // device has some network reachability.
                    Game.instance.mainMenu.facebookDisconnected();
                }
            }
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Passed to FB.Init as its hide-Unity callback and deliberately does nothing with the
    /// shown/hidden flag.
    /// </summary>
    private void onHideUnity(bool isGameShown)
    {
    }

    /*
     * Login handling
     */

    public void login()
    {
        // These three read permissions are the whole request; asking for more would mean extending
        // this list.
        List<string> scope = new List<string>();
        scope.Add("public_profile");
        scope.Add("email");
        scope.Add("user_friends");

        // Our loggin request. Let's aquire a few FB permissions that we need to do FB sharing. :3
        FB.LogInWithReadPermissions(scope, this.authCallback
        );
    }

    // Our callback for AuthAPI.Login
    private void authCallback(ILoginResult result)
    {
        // Handle the response.
        string response = string.Empty;

        // The branches are checked in order, so an error message takes precedence over a cancel
        // flag, and a cancel over a raw result. The resulting text is only logged.
        if(result == null)
            response = "FB Connect Null Response";
        else if(!string.IsNullOrEmpty(result.Error))
            response = "FB Connect Error:\n" + result.Error;
        else if (result.Cancelled)
            response = "FB Connect Cancelled\n" + result.RawResult;
        else if (!string.IsNullOrEmpty(result.RawResult))
            response = "FB Connect Success\n" + result.RawResult;
        else
            response = "FB Connect Empty Response";

        Debug.Log(response);

        // Whether to continue is decided by FB.IsLoggedIn, not by which response branch matched
        // above.
        if(FB.IsLoggedIn)
        {
            AccessToken token = AccessToken.CurrentAccessToken;
            // Assigning through PlayerData.fbId also writes the id to PlayerPrefs, so it survives
            // restarts before the server connect finishes.
            PlayerData.fbId = token.UserId;
            connectFB();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }

    /*
     * API - Handles API requests
     */

    public static void connectFB(string chosenPlayerId = "")
    {
        // The wait dialog stays open until connectFBCallback closes it. An empty chosenPlayerId is
        // sent for a first attempt, and a non-empty one after the user has picked an account in
        // the choice dialog.
        PleaseWaitDialog.showDialog(Localize.text("Connecting..."));

        APIManager.call("connectFB", connectFBCallback,
            "playerId", PlayerData.playerId,
            "chosenPlayerId", chosenPlayerId,
            "fbId", PlayerData.fbId,
            "game", "swap"
        );
    }

    static void connectFBCallback(JSON requestData, JSON responseData, bool isSuccessful)
    {
        // Closes the wait dialog first, on both failure and success.
        Dialogs.instance.close();

        if (!isSuccessful)
        {
            // A failed request clears the stored Facebook id and resets the menu, so nothing is
            // left half-connected.
            PlayerData.disconnectFacebook();
            return;
        }
        
        // A non-empty existingPlayerId means the server already has another player linked to this
        // Facebook id, and the user must pick one before connecting again.
        string existingPlayerId = responseData.getString("existingPlayerId", string.Empty, true);
        
        //Connect chooser
        if (existingPlayerId != string.Empty)
        {
            // The dialog's result comes back through connectChoiceCallback, which calls connectFB
            // again with the chosen id.
            FBConnectChoiceDialog.showDialog(existingPlayerId, connectChoiceCallback);
            Analytics.CustomEvent("connectFacebookChoose", new Dictionary<string, object>{
                {"existingPlayerId", existingPlayerId}
            });
            return;
        }
        
        //A valid player exists
        string newPlayerId = responseData.getString("newPlayerId", string.Empty, true);
        
        // Without either id the connection cannot complete, so it is undone just as a failed
        // request is.
        if (newPlayerId == string.Empty)
        {
            Debug.LogError("No newPlayerId in FB connect response.");
            PlayerData.disconnectFacebook();
             
            return;
        }
        
        //Close the fb connect motd
        MOTDDialog motd = Dialogs.instance.currentDialog as MOTDDialog;
        
        // Only closes the current message-of-the-day dialog when its action is the Facebook
        // connect prompt.
        if (motd != null && motd.info.action.actionString == "facebook_connect")
        {
            Dialogs.instance.close(motd);
        }
        
        ServerLog.logFormat("Setting playerId to {0} after FB connect", newPlayerId);
        string oldPlayerId = PlayerData.playerId;
        // The old id is captured first so the analytics event can record the switch. The new id is
        // persisted before the server load below uses it.
        PlayerData.playerId = newPlayerId;
        Analytics.CustomEvent("connectFacebook", new Dictionary<string, object>{
            {"oldPlayerId", oldPlayerId},
            {"playerId", PlayerData.playerId},
            {"fbId", PlayerData.fbId}
        });
        
        Game.instance.mainMenu.facebookConnected();
        
        // Runs on the Game object so the load is not tied to this component's lifetime.
        Game.instance.StartCoroutine(SaveDB.loadFromServer());
    }
    
    private static void connectChoiceCallback(Dictionary<string, object> args)
    {
        // Maps the dialog choice to an action. "device" keeps the current player id, "facebook"
        // adopts the server's existing one, and "cancel" disconnects; any other value, including a
        // missing one, does nothing.
        switch (Common.getValueWithDefault(args, "choice", string.Empty))
        {
            case "cancel":
                PlayerData.disconnectFacebook();
            break;
            case "device":
                connectFB(PlayerData.playerId);
            break;
            case "facebook":
                connectFB(Common.getValueWithDefault(args, "existingPlayerId", string.Empty));
            break;
        }
    }
}
