/*
 * Receives push messages and notification-click payloads and routes each payload by its keys.
 * Payloads that arrive before the app has loaded are queued until HandleAllReceivedNotifs runs;
 * click payloads also wait for the dictionary to load. Initialize must be called to attach the
 * token and message handlers. Start initialises notifications only after a first launch has been
 * recorded, and it processes any intent data. HandleNotifData skips a payload already handled,
 * then deals with game moves, nudges, friend joins, friend refreshes or game launches, and passes
 * anything else to the local notification handler.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Messaging;
using UnityEngine.UI;
using Firebase.Auth;
using System;
using System.Linq;


public class FirebaseNotificationInitializer : MonoBehaviour {

    public static FirebaseNotificationInitializer instance;

    /// <summary>
    /// Printed JSON of every payload handled so far; it is kept for the component's lifetime and
    /// used to skip repeats.
    /// </summary>
    public List<string> messageReceived;
    /// <summary>
    /// Payloads waiting for the app to load; they are drained by HandleAllReceivedNotifs.
    /// </summary>
    List<Dictionary<string, string>> notifData;

    void Awake()
    {
        instance = this;
        messageReceived = new List<string>();
        notifData = new List<Dictionary<string, string>>();
    }

    void Start()
    {
        // FIRST_LAUNCH is set when a name is accepted at login, so notifications are initialised
        // only on launches after that.
        if (PlayerPrefs.HasKey("FIRST_LAUNCH"))
        {
            Util.InitializeNotification();
        }

        if (IntentReceiver.instance != null)
        {
            NotifDataHandler(IntentReceiver.instance.notifData);
        }
    }
    public void Initialize()
    {
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }



    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        // When a user refid exists, the new push token is stored and synced to the server.
        Game.PushId = token.Token;
        Debug.Log("Received Registration Token: " + token.Token);
        if (User.RefId != string.Empty)
        {
            Game.SaveGameData();
            Game.SyncGameData(true);
        }
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Dictionary<string, string> messageMap = new Dictionary<string, string>(e.Message.Data);
        if (messageMap != null)
        {
            // Payloads with these keys are dropped unless they arrive within 5 units of
            // Util.GetCurrentTimestamp after appResume and no ad is showing. With appResume at
            // 100, a payload at 104 is kept and one at 106 is dropped.
            if (messageMap.ContainsKey("notifyData") || messageMap.ContainsKey("gameToLaunch"))
            {
                long ts = Util.GetCurrentTimestamp();
                if (ts - UIController.instance.appResume > 5 || AdNetwork.adShown)
                {
                    return;
                }
            }
        }
        // Only AppLoaded is checked here, while the click paths also require dictionaryLoaded.
        if (UIController.instance.AppLoaded)
        {
            HandleNotifData(messageMap);
        } else
        {
            notifData.Add(messageMap);
        }
    }

    /// <summary>
    /// Handles the notifications that were queued before the app finished loading.
    /// </summary>
    public void HandleAllReceivedNotifs()
    {
        foreach (Dictionary<string, string> data in notifData)
        {
            HandleNotifData(data);
        }
        notifData.Clear();
    }

    public void NotifClickReceiver(string s)
    {
        Debug.Log("notif data received at firebase notif handler " + s);
        // The click string is parsed as JSON and turned into a string dictionary.
        JSONObject jsonData = new JSONObject(s);
        if (UIController.instance.AppLoaded && UIController.instance.dictionaryLoaded)
        {
            HandleNotifData(jsonData.ToDictionary());
        } else
        {
            notifData.Add(jsonData.ToDictionary());
        }
    }

    public void NotifDataHandler(List<string> notifDataList)
    {
        foreach (string notif in notifDataList)
        {
            var jsonData = new JSONObject(notif);
            if (UIController.instance.AppLoaded && UIController.instance.dictionaryLoaded)
            {
                HandleNotifData(jsonData.ToDictionary());
            } else
            {
                notifData.Add(jsonData.ToDictionary());
            }
        }

        // Cleared after every entry has been handled or queued, so the same intent data is not
        // read twice.
        IntentReceiver.instance.ResetData();
    }

    public void HandleNotifData(Dictionary<string, string> d)
    {
        Debug.Log("Message received " + (new JSONObject(d)).Print());
        if (d != null)
        {
            // The repeat check compares the whole printed payload, so identical pushes and clicks
            // are handled once. A null payload skips this check and goes to the local handler.
            string msg = (new JSONObject(d)).Print();
            if (messageReceived.Contains(msg))
            {
                return;
            }
            messageReceived.Add(msg);
        }
        if (d != null && d.ContainsKey("gameData"))
        {
            string gameData = d["gameData"];
            Debug.Log("Message contains data " + gameData);
            // Every backslash is stripped before parsing, which turns escaped quotes inside the
            // value into plain JSON.
            gameData = gameData.Replace("\\", string.Empty);
            JSONObject j = new JSONObject(gameData);
            if (gameData != string.Empty)
            {
                MultiPlayerGame mp = new MultiPlayerGame();
                mp.LoadGameObjServer(j);
                // The opponent is whichever player is not the current user.
                string opponentRefId = mp.Player1RefId;
                if (mp.Player1RefId == User.RefId)
                {
                    opponentRefId = mp.Player2RefId;
                }

                // When CheckForUpdate returns false, only a move notice is shown and the rest is
                // skipped.
                if (!UIController.instance.CheckForUpdate(mp))
                {
                    UIController.instance.ShowInPlayNotif(opponentRefId, "moveNotif");
                    return;
                }

				Track.TrackCounter ("push", "receive", "your_turn", "", "", "text", "", "", "");
				bool showLocalNotif = false;
                // The board updates live only when the game or possible-words screen is showing
                // this same game. Otherwise the "go" field decides whether the game is marked
                // completed or updated in the open list.
                if ((Util.curScreen == Util.GAME || Util.curScreen == Util.POSSIBLEWORDS) && GameController.currentGame.GameId == mp.GameId)
                {
                    Debug.Log("Current Screen is game screen.. Hence the board will be updated");
                    Debug.Log("j value is:" + j.Print());
                    GameController.data.UpdateGameBoard(mp);
                } 
                else
                {
                    if (j.GetField("go").b)
                    {
                        Debug.Log("Updating the completed game list");
                        UIController.instance.UpdateGameAsCompleted(mp, false);
                    }
                    else
                    {
                        Debug.Log("Updating the open game list");
                        // showLocalNotif can only become true through this branch.
                        showLocalNotif = UIController.instance.UpdateMpGameList(mp, false);
                    }
                }

                if (Util.curScreen == Util.MPGAMELIST)
                {
                    MpGameList.instance.RepopulateMainList();
                }

				Track.TrackCounter ("local", "sent", "your_turn", "", "", "text", "", "", "");

                if (showLocalNotif)
                {
                    UIController.instance.ShowInPlayNotif(opponentRefId, "moveNotif");

                    // Clicking the notice opens the game from this payload.
                    UIController.instance.notifCanvas.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        UIController.instance.ContinueGame(mp);
                    });

                    if (Util.curScreen == Util.MPGAMELIST)
                    {
						Track.TrackCounter ("push", "view", "your_turn", "main", "", "", "", "", "");
                    } else if (Util.curScreen == Util.GAME)
                    {
						Track.TrackCounter ("push", "view", "your_turn", "game", "", "", "", "", "");
                    }
                }
            }
        }
        else if (d != null && d.ContainsKey("nudgeData"))
        {
			Track.TrackCounter ("push", "receive", "nudge", "", "", "text", "", "", "");
            string nudgeData = d["nudgeData"];
            nudgeData = nudgeData.Replace("\\", string.Empty);

            JSONObject j = new JSONObject(nudgeData);
            // The nudge text is built from the payload's oppName field.
            string message = j["oppName"].str + " nudged you! Play your turn";

			Track.TrackCounter ("local", "sent", "nudge", "", "", "text", "", "", "");

            UIController.instance.ShowInPlayNotif(j["refId"].str, message);

            if (Util.curScreen == Util.MPGAMELIST)
            {
				Track.TrackCounter ("push", "view", "nudge", "main", "", "", "", "", "");
            }
            else if (Util.curScreen == Util.GAME)
            {
				Track.TrackCounter ("push", "view", "nudge", "game", "", "", "", "", "");
            }

            Debug.Log("NudgeData is: " + nudgeData);
            // The first open game matching the payload's gameId gets a click listener that opens
            // it, except when the game screen is already showing.
            foreach (MultiPlayerGame mp in UIController.instance.mlGameList)
            {
                if (mp.GameId == j["gameId"].str)
                {
                    if (Util.curScreen != Util.GAME)
                    {
                        UIController.instance.notifCanvas.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            UIController.instance.ContinueGame(mp);
                        });
                    }       
                    break;
                }
            }
        }
        else if (d != null && d.ContainsKey("notifyData"))
        {

            UIController.instance.ShowInPlayNotif(string.Empty, "New friend has joined");
            string notifyData = d["notifyData"];
            notifyData = notifyData.Replace("\\", string.Empty);

            JSONObject j = new JSONObject(notifyData);
            // Starts a new game with the friend described by the payload's name, fbid and refid.
            UIController.instance.StartNewGame(new Library.FriendListInfo(j.GetField("name").str, j.GetField("fbid").str, j.GetField("refid").str), false);
        }
        else if (d != null && d.ContainsKey("forcePsFriendRefresh"))
        {
            // Forces both friend lists to refresh.
            Friends.syncPsFriends(true);
            Friends.SyncFriendLists(true);
        }
        else if (d != null && d.ContainsKey("gameToLaunch"))
        {
            string gameId = d["gameToLaunch"]; 
            bool matchFound = false;

            // Open games are searched first and completed games second. On the game or
            // possible-words screen, the board container is hidden before switching.
            // blockTileAnimation is set only for open games, and nothing happens when neither list
            // contains the id.
            foreach (MultiPlayerGame mp in UIController.instance.mlGameList)
            {
                if (mp.GameId == gameId)
                {
                    if (Util.curScreen == Util.GAME || Util.curScreen == Util.POSSIBLEWORDS)
                    {
                        UIController.instance.scrabblePrefabContainer.SetActive(false);
                    }
                    matchFound = true;
                    mp.blockTileAnimation = true;
                    UIController.instance.ContinueGame(mp);
                    break;
                }
            }

            if (!matchFound)
            {
                foreach (MultiPlayerGame mp in UIController.instance.compGameList)
                {
                    if (mp.GameId == gameId)
                    {
                        if (Util.curScreen == Util.GAME || Util.curScreen == Util.POSSIBLEWORDS)
                        {
                            UIController.instance.scrabblePrefabContainer.SetActive(false);
                        }
                        matchFound = true;
                        UIController.instance.ContinueGame(mp);
                        break;
                    }
                }
            }
        } else
        {
            // Any payload without the known keys, including a null one, is passed to the local
            // notification handler.
            LocalNotifHandler.instance.HandleLocalNotifClick(d);
        }
    }
}
