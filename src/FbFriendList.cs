/*
 * Shows the friends who play, with a Play button for each that starts a game through UIController.
 * PostShow swaps the back button for an empty spacer when the bottom panel is visible. It then
 * either reveals the friend list and invite button for a Facebook-logged-in user or hides them
 * behind the connect button. Friend panels are built once into friendPanels and kept for later
 * shows. LastScreen picks the tracking mode and the screen Back returns to.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class FbFriendList : MonoBehaviour
{
    public static FbFriendList instance = null;

    GameObject screen = null;

    public GameObject friendListPrefab;
    public GameObject friendListContainer;

    public GameObject backButton;
    public GameObject emptyPanel;

    public GameObject inviteButton;
    public GameObject fbConnectButton;

    /// <summary>
    /// These objects are toggled as a group: shown when logged in, hidden by ShowFbConnect.
    /// </summary>
    public GameObject[] friendListCollection;

    List<GameObject> friendPanels;

    /// <summary>
    /// Starts at -1; any value other than Util.SCREEN_MULTIPLAYER_HOME, including -1, makes Back
    /// open the create-game screen.
    /// </summary>
    int lastScreen = -1;
    public int LastScreen {
        get {
            return lastScreen;
        }
        set {
            lastScreen = value;
        }
    }

    // Use this for initialization
    void Awake ()
    {
        instance = this;
        screen = this.gameObject;
        friendPanels = new List<GameObject> ();

    }

    public void Show ()
    {
        screen.SetActive (true);        
    }

    public void Hide ()
    {
        screen.SetActive (false);
    }

    public void PostShow ()
    {
        string mode = Util.CheckTrackingScreen(lastScreen);

        if (UIController.instance.bottomPanel.activeInHierarchy) {
            backButton.SetActive (false);
            emptyPanel.SetActive (true);
        } else {
            backButton.SetActive (true);
            emptyPanel.SetActive (false);
        }

        if (Util.IsFbLoggedIn ()) {
            inviteButton.SetActive (true);
            for (int j = 0; j < friendListCollection.Length; j++) {
                friendListCollection [j].SetActive (true);
            }
            fbConnectButton.SetActive (false);
            // Panels are built only while friendPanels is empty, so friends added to
            // Friends.playingFriends after the first build get no panel here.
            if (friendPanels.Count == 0) {
                CreateFriendPanels ();
            }

            Track.TrackCounter ("friends", "view", mode, "fb_connected");
        } else {
            inviteButton.SetActive (false);
            ShowFbConnect ();

            Track.TrackCounter ("friends", "view", mode, "not_connected");
        }
        Util.SetScreenOffSet (screen);

    }

    public void SetScreenOffSet()
    {
        if (AdNetwork.instance.adsVariant == 0) {
            screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0f, 0f);
            screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0f, 0f);
        } else {
            screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0f, 0f);
            screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0f, -150f);
        }


    }


    public void CreateFriendPanels ()
    {

        foreach (Friend2 obj in Friends.playingFriends) {
            // A friend with an empty RefId gets no panel, so only friends with a RefId can be
            // challenged from this list.
            if (obj.RefId == string.Empty) {
                Debug.Log ("PS friends Not showing " + obj.Name);
                continue;
            }
            GameObject panel = Instantiate (friendListPrefab);
            panel.tag = "FbFriend";
            // The prefab must match this layout: child 0 holds the avatar three levels down, child
            // 1 the first-name Text, child 2 the Play button.
            panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (obj.Name, " ") [0];
            UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject, obj.FbId, obj.Name);
            panel.transform.GetChild (2).gameObject.SetActive (true);
            panel.transform.GetChild (2).GetComponent<Button> ().GetComponentInChildren<Text> ().text = "Play";

            // foreach gives each iteration its own obj, so each button's lambda starts a game with
            // its own friend.
            panel.transform.GetChild (2).GetComponent<Button> ().onClick.AddListener (() => CreateNewGameWithFacebookFriend (obj));

            panel.SetActive (true);
            panel.transform.SetParent (friendListContainer.transform, false);
            panel.transform.localScale = new Vector3 (1f, 1f, 1f);
            friendPanels.Add (panel);
            // Moving emptyPanel to last sibling after each add keeps the spacer below every friend
            // panel.
            emptyPanel.transform.SetAsLastSibling ();
        }


    }


    public void Back ()
    {
        Hide ();
        if (lastScreen == Util.SCREEN_MULTIPLAYER_HOME) {
            UIController.instance.ShowMultipleGameScreen ();
        } else {
            UIController.instance.ShowCreateGameScreen ();
        }
    }

    public void CreateNewGameWithFacebookFriend(Friend2 obj)
    {
        if (!UIController.instance.CheckForInternet ()) 
        {
            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }		
        Hide();
        UIController.instance.CreateNewGameWithFbFriend(obj);
    }

    public void ShowFbConnect()
    {
        fbConnectButton.SetActive (true);
        for (int j = 0; j < friendListCollection.Length; j++) {
            friendListCollection [j].SetActive (false);
        }
    }

    public void FbConnectButtonClicked()
    {
        if (!UIController.instance.CheckForInternet ()) {
            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }
        FaceBookInitializer.instance.Login ();
    }



}
