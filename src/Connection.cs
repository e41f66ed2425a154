/*
 * Sends JSON requests to a server as URL-encoded form posts and routes each reply to a handler
 * chosen by its controller field. SendRequest wraps user info, controller and action into one
 * envelope and starts PostRequest as a coroutine. On a 200 or 201 reply, HandleResult parses the
 * body and dispatches on "c", matching multiplayer game updates to a known game where it can. One
 * instance is kept across scene loads and reached through Conn. GET fetches a URL into Results and
 * calls back only on success.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Text;
using System;

public class Connection : MonoBehaviour {

    private string results = "";
    public string url = "http://www.google.com";

	/// <summary>
	/// Receives multiplayer list responses and any game update whose id matches no known game.
	/// </summary>
	private MultiPlayerGame mlpGameObj = new MultiPlayerGame();
    /// <summary>
    /// One pair of flags is shared by every PostRequest in flight, so they hold whatever the most
    /// recent request wrote.
    /// </summary>
    private bool requestFinished = false;
    private bool requestErrorOccurred = false;

    /// <summary>
    /// Set in Awake to the latest instance; Conn returns null until some instance has woken.
    /// </summary>
    private static Connection conn = null;

    public void Awake() {
        conn = this;
        DontDestroyOnLoad(conn);
        Game.GetAnonymousUserId();
    }

    // Use this for initialization
    void Start () {
        
    }

	public string Results {
		get { return results; }
	}

    public static Connection Conn {
        get {
            return conn;
        }
    }

	public void SendRequest(string url, string action, string controller, JSONObject data){
		JSONObject request = new JSONObject();

		// The caller's data is sent as "d" after passing through User.GetUserInfo, while "c" and
		// "a" select the server controller and action.
		data = User.GetUserInfo(data);

        request.AddField("d", data);
		request.AddField("c", controller);
		request.AddField("a", action);

        SendRequest(url, request);
    }

	public void SendRequest(String url, JSONObject request) {
        Debug.Log("Sending request " + request.Print());
        // Returns at once; the reply is handled later inside the coroutine.
        StartCoroutine(PostRequest(url, request));
    }

    public IEnumerator GET(string url, System.Action onComplete) {
        Debug.Log("inside get");
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        Debug.Log("inside wait for request2");
        // On error only the message is logged, Results keeps its previous value and onComplete is
        // not called.
        if (www.error == null) {
            byte[] resultBytes = www.downloadHandler.data;
            results = System.Text.Encoding.UTF8.GetString(resultBytes);

            Debug.Log(results);

            onComplete();
        }
        else {
            Debug.Log(www.error);
        }

        Debug.Log("get complete");
        www.Dispose();
    }

    public string GetRequestURL(string url, JSONObject jObj) {
        string data = "data=" + WWW.EscapeURL(jObj.Print());

        // The whole JSON goes into one escaped query parameter, giving url + "?data=" + escaped
        // text.
        return url + "?" + data;
    }

    public IEnumerator PostRequest(string url, JSONObject jObj) {
        requestFinished = false;
        requestErrorOccurred = false;

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        // The body is a single form field "data" holding the escaped JSON text, which matches the
        // form Content-Type header set below.
        string bodyJsonString = "data=" + WWW.EscapeURL(jObj.Print());
        byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(bodyJsonString);
        
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        
        yield return request.Send();
        requestFinished = true;

        // A network failure shows a no-internet notice. On either multiplayer login screen it also
        // stops the loading animation and returns to the Facebook login screen.
        if (request.isNetworkError) {
            Debug.Log("Something went wrong, and returned error: " + request.error);
            requestErrorOccurred = true;
            UIController.instance.ShowInPlayNotif("", "noInternet");
            if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN || Util.curScreen == Util.SCREEN_MULTIPLAYER_ANONYMOUS_LOGIN) {
                UIController.instance.HideLoadingAnimation();
                UIController.instance.ShowFbLoginScreen();
            }
        } else {
            Debug.Log("Response: " + request.downloadHandler.text);
            // Only 200 and 201 count as success; a 401 or any other status sets the error flag,
            // and the body is not handled.
            if (request.responseCode == 201 || request.responseCode == 200) {
                // Request succedded.
            } else if (request.responseCode == 401) {
                Debug.Log("Error 401: Unauthorized. Resubmitted request!");
                requestErrorOccurred = true;
            } else {
                Debug.Log("Request failed (status:" + request.responseCode + ").");
                requestErrorOccurred = true;
            }

            if (!requestErrorOccurred) {
                // Waits one frame before decoding and dispatching the body.
                yield return null;

                string result = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
                HandleResult(result);
            }
        }
        request.Dispose();
    }

    private void HandleResult(string data) {
        JSONObject resp = new JSONObject(data);
        // A false "s" field ends handling, and only the "d" field is logged.
        if(!resp.GetField("s").b) {
            Debug.Log("Request failed from server with message " + resp.GetField("d").ToString());
            return;
        }
        string ctrl = resp.GetField("c").str;
        switch(ctrl) {
            case "mpGame":
                string action = resp.GetField("a").str;

                // Open and completed game lists go to the shared mlpGameObj.
                if (action == "openGames" || action == "completedGames") {
                    mlpGameObj.MultiPlayerGameResponseHandler(data);
                }
                else if (action == "start") {
                    //Need to update the current game object to reiceve the next starting letter
                    if (GameController.currentGame != null)
                    {
                        GameController.currentGame.MultiPlayerGameResponseHandler(data);
                    }
                    else
                    {
                        MultiPlayerGame game = new MultiPlayerGame();
                        game.MultiPlayerGameResponseHandler(data);
                    }
                }
                else if (resp.GetField("s").b) {
                    // New Multiplayer game population
                    MultiPlayerGame game = FindGameFromId(resp.GetField("d").GetField("mpGame").str);
                    // An id that matches no listed game falls back to the shared mlpGameObj.
                    if(game == null) {
                        game = mlpGameObj;
                    }
                    game.MultiPlayerGameResponseHandler(data);
                } else {
                    Debug.Log("MpGame sync failed");
                }
                break;
            case "user":
                User.UserResponseHandler(data);
                break;
            case "game":
                Game.GameResponseHandler(data);
                break;
            case "exp":
                ExperimentWrapper.respHandler(data);
                break;
            case "psfriends":
                Friends.respHandler(data);
                break;
            case "runtime":
                Runtime.respHandler(data);
                break;
            case "track":
                Track.RespHandler(data);
                break;
            case "analytics":
                AnalyticsUser.ResponseHandler(data);
                break;
            case "quests":
                Quests.respHandler(data);
                // A controller value not listed here is ignored.
                break;
        }
    }

    private MultiPlayerGame FindGameFromId(string data) {
        // Backslashes are stripped before the string is parsed as JSON.
        data = data.Replace("\\", "");
        JSONObject resp = new JSONObject(data);
        string gid = resp.GetField("id").str;
        bool go = resp.GetField("go").b;

        MultiPlayerGame foundGame = null;
        // When "go" is true, the completed list is searched first and then the open list;
        // otherwise only the open list is searched. Null is returned when no id matches.
        if(go) {
            foreach(MultiPlayerGame game in UIController.instance.compGameList) {
                if(game.GameId == gid) {
                    foundGame = game;
                    break;
                }
            }   
            if(foundGame == null) {
                foreach(MultiPlayerGame game in UIController.instance.mlGameList) {
                    if(game.GameId == gid) {
                        foundGame = game;
                        break;
                    }
                }   
            }  
        } else {
            foreach(MultiPlayerGame game in UIController.instance.mlGameList) {
                if(game.GameId == gid) {
                    foundGame = game;
                    break;
                }
            }   
        }

        return foundGame;
    }
}
