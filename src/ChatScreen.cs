/*
 * Shows the in-game chat with the current opponent. PostShow is run after Show. It picks the
 * opponent by comparing User.RefId with Player1RefId, loads their first name and picture, clears
 * old "Chat"-tagged bubbles and rebuilds them from the messenger's Chat for that opponent.
 * SendChatMessage and showRealTimeMessage both draw bubbles through MakeChatMessage. The static
 * ShownMessageHash records messages already drawn locally, so a realtime copy of one of them is
 * skipped.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Firebase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class ChatScreen : MonoBehaviour
{
    public static ChatScreen instance = null;

    GameObject screen = null;
    public InputField chatInputfield;

    public Image chatOpponentImage;
    public Text chatOpponentName;

    public Transform chatPanelContainer;
    public GameObject chatPrefab;

    public ScrollRect chatScrollRect;
    private Text chatText;
    private Text chatTime;

    /// <summary>
    /// Static, so its keys outlive this screen; each key is refId + "," + Ts, e.g. "u1,1234" for
    /// user u1 at timestamp 1234.
    /// </summary>
    public static Hashtable ShownMessageHash {
        get {
            return shownMessageHash;
        }
        set {
            shownMessageHash = value;
        }
    }
    private static Hashtable shownMessageHash = new Hashtable ();

    Chat chat;


    // Use this for initialization
    void Awake ()
    {
        instance = this;
        screen = this.gameObject;    
    }
        
    public void Show ()
    {
        screen.SetActive (true);
    }

    public void Hide ()
    {
        screen.SetActive (false);
    }

    public void Back ()
    {
        Hide ();
        Util.curScreen = Util.SCREEN_BOARD;
        GameController.data.paused = false;
    }

    public void PostShow ()
    {
        MultiPlayerGame curGame = GameController.currentGame;

        if (User.RefId == curGame.Player1RefId) {
            // Regex.Split on a space keeps only the first word, e.g. "First Last" shows as
            // "First"; a name with no space is kept whole.
            chatOpponentName.text = Regex.Split (curGame.Player2Info ["nm"], " ") [0];
            UIController.instance.LoadImageToObject (chatOpponentImage.gameObject, curGame.Player2Info ["fid"], chatOpponentName.text);
        } else {
            chatOpponentName.text = Regex.Split(curGame.Player1Info ["nm"], " ") [0];
            UIController.instance.LoadImageToObject (chatOpponentImage.gameObject, curGame.Player1Info ["fid"], chatOpponentName.text);
        }

        //Destroy all the chat messages if it already exists
        GameObject[] chatMsgctr = GameObject.FindGameObjectsWithTag ("Chat");
        // Only objects tagged "Chat" are destroyed, so bubbles from chatPrefab are cleared on each
        // PostShow only if they carry that tag.
        if (chatMsgctr.Length > 0) {
            for (int i = 0; i < chatMsgctr.Length; i++) {
                Destroy (chatMsgctr [i]);
            }
        }

        if (User.RefId == curGame.Player1RefId) {
            chat = UIController.instance.messenger.getChatForUser (curGame.Player2RefId);
        } else {
            chat = UIController.instance.messenger.getChatForUser (curGame.Player1RefId);
        }

        if (chat.MsgList.Count > 0) {
            // MsgList.Values is walked in reverse, so the order MsgList keeps is flipped before
            // each bubble is appended under chatPanelContainer.
            foreach (Message msg in chat.MsgList.Values.Reverse()) {
                MakeChatMessage (msg);
            }
        } else {
            Debug.Log ("There are no messages between these two..");
        }
    }


    public void SendChatMessage ()
    {
        if (chatInputfield.text != string.Empty) {
            Track.TrackCounter ("game", GameController.currentGame.GameId, "chat", "send", chatInputfield.text.ToString(), string.Empty, GameController.currentGame.GetOpponentRefId());
            long timestamp = Util.GetCurrentTimestampInMs ();
            Message msg = new Message (chatInputfield.text, timestamp);
            chat.addChatMessage (msg);

            // Recording the key right after sending makes showRealTimeMessage ignore this same
            // message when it arrives again; Hashtable.Add throws ArgumentException if that refId
            // and Ts pair was already added.
            ChatScreen.ShownMessageHash.Add (msg.refId + "," + msg.Ts, true);
            MakeChatMessage (msg);
            chatInputfield.text = string.Empty;
        } else {
            Debug.Log ("Chat messaga cannot be empty");
        }
    }

    public void showRealTimeMessage (string chatid, Message msg)
    {
        string key = msg.refId + "," + msg.Ts;
        if (ChatScreen.ShownMessageHash.ContainsKey (key)) {
            return;
        }

        // Ignores messages for any chat other than the one open now; chat must be set by PostShow
        // before this runs.
        if (chat.ChatId != chatid) {
            return;
        }

        MakeChatMessage (msg);
    }

    private void MakeChatMessage (Message msg)
    {
        Debug.Log ("Chat text is: " + msg.msg + " uid is: " + msg.refId);
        GameObject chatCtr = Instantiate (chatPrefab, chatPanelContainer);
        // The prefab must hold the message Text as child 0 and the time Text as child 1.
        chatText = chatCtr.transform.GetChild (0).GetComponent<Text> ();
        chatTime = chatCtr.transform.GetChild (1).GetComponent<Text> ();
        chatText.text = msg.msg;

        //if the uid is not your uid, it came from your opponent.

        if ( msg.refId != User.RefId)
        {
            Debug.Log ("Opponent msg");
            chatCtr.GetComponent<Image> ().color = Constants.COLOR_CHAT_YELLOW_BG;
            // An opponent bubble is mirrored by a 180° turn around Y, and its text is turned a
            // further 180° so it reads normally, then right-aligned.
            chatCtr.transform.localRotation = Quaternion.AngleAxis (180, Vector3.up);
            chatPanelContainer.GetComponent<VerticalLayoutGroup> ().childAlignment = TextAnchor.UpperRight;
            chatText.transform.localRotation = Quaternion.AngleAxis (180, Vector3.up);
            chatText.alignment = TextAnchor.MiddleRight;
        } 
        else {

            Debug.Log ("my message");
            chatPanelContainer.GetComponent<VerticalLayoutGroup> ().childAlignment = TextAnchor.UpperLeft;
        }
        Debug.Log("Scroll REct value is: " + chatScrollRect.verticalNormalizedPosition);
        if (chatScrollRect.verticalNormalizedPosition != 0) // If last message is shown in full, dont scroll
        {
            // Scroll runs by name 0.3 s later, after layout has placed the new bubble, and then
            // sets verticalNormalizedPosition to 0 to show the bottom.
            Invoke ("Scroll", 0.3f);
        }
    }

    void Scroll ()
    {
        chatScrollRect.verticalNormalizedPosition = 0;
    }

}
