/*
 * Static holder for the player's server id and Facebook id, keeping each in memory and mirroring
 * it to PlayerPrefs on every write. init loads both from PlayerPrefs. verifyPlayerId reloads them
 * if the id is still empty and, with no stored id, asks the server to create a player.
 * createPlayerCallback stores the new id and starts a save sync. It also keeps server time and
 * account creation date for computing the player's age in days.
 */
using UnityEngine;
using System;


// PlayerData is a static wrapper class for playerprefs calls which supports getters and setters
public static class PlayerData
{

    /// <summary>
    /// Both dates start at DateTime.MaxValue, so playerAge is 0 until they are assigned.
    /// </summary>
    public static DateTime serverTime = DateTime.MaxValue;
    public static DateTime playerCreatedDate = DateTime.MaxValue;
    public static bool isPurchaser = false;
    
    private static string _playerId = string.Empty;
    private static string _fbId = string.Empty;

    public static int playerAge {
        get {
            return (serverTime - playerCreatedDate).Days;
        }   
    }

    /// <summary>
    /// Fills the in-memory ids from PlayerPrefs without writing them back.
    /// </summary>
    public static void init() {
        _playerId = PlayerPrefs.GetString("swap_player_id", string.Empty);
        _fbId = PlayerPrefs.GetString("swap_facebook_id", string.Empty);
    }

    public static string playerId {
        get {
            return _playerId;
        }   
        // Every assignment writes to PlayerPrefs and saves straight away; fbId below does the
        // same.
        set {
            _playerId = value;

            PlayerPrefs.SetString("swap_player_id", _playerId);
            PlayerPrefs.Save();
        }
    }
    
    public static string fbId
    {   
        get
        {
            return _fbId;
        }   
        set
        {
            _fbId = value;

            PlayerPrefs.SetString("swap_facebook_id", _fbId);
            PlayerPrefs.Save();
        }
    }
    
    /// <summary>
    /// Clearing fbId also erases the stored Facebook id, and the main menu is switched to its
    /// disconnected state.
    /// </summary>
    public static void disconnectFacebook()
    {
        Debug.Log("Disconnected Facebook");
        fbId = string.Empty;
        Game.instance.mainMenu.facebookDisconnected();
    }

    /// <summary>
    /// Returns true only when a player id is already available. With no stored id it returns false,
    /// and outside customer-service mode it also sends a createPlayer request whose result arrives
    /// later in createPlayerCallback.
    /// </summary>
    public static bool verifyPlayerId()
    {
        if (playerId == string.Empty)
        {
            playerId = PlayerPrefs.GetString("swap_player_id", string.Empty);
            fbId = PlayerPrefs.GetString("swap_facebook_id", string.Empty);

            if (playerId == string.Empty)
            {
                if (Game.isCustomerService)
                {
                    return false;
                }
        
                APIManager.call("createPlayer", createPlayerCallback,
                                 "game", "swap"
                );
            
                return false;
            }
        }
        
        return true;
    }
    
    static void createPlayerCallback(JSON requestData, JSON responseData, bool isSuccessful)
    {
        if (isSuccessful)
        {
            // A failed request leaves the player id empty, so the next verifyPlayerId call tries
            // again.
            saveNewPlayer(responseData.getString("playerId", string.Empty, true));
        }
    }
    
    /// <summary>
    /// Logs and persists the new id, then syncs the save data to the server under it.
    /// </summary>
    public static void saveNewPlayer(string newPlayerId)
    {
        ServerLog.logFormat("Player created with id {0}", newPlayerId);
        
        playerId = newPlayerId;
        
        SaveDB.syncToServer(true);
    }
}
