/*
 * Fills and runs the game-over dialog for a finished MultiPlayerGame.
 * PopulateScreenAndAttachButton is called before Show. It clears and rebinds the two buttons and
 * shows the status text from UIController.GetGameStatus. It also lays out both players, with the
 * current user's data in children 4, 5 and 10 and the opponent's in 6, 7 and 11. Show and Close
 * log view and close counters for GameController.currentGame.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class GameOverScreen : MonoBehaviour
{
    public static GameOverScreen instance = null;
    GameObject screen = null;

    // Use this for initialization
    public void Awake ()
    {
        instance = this;
        screen = this.gameObject;
    }

    public void Show ()
    {
        screen.SetActive (true);
        Track.TrackCounter ("dialog", GameController.currentGame.GameId, string.Empty, "game_over", "view");
    }

    public void Close ()
    {
        screen.SetActive (false);
        Track.TrackCounter ("dialog", GameController.currentGame.GameId, string.Empty, "game_over", "close");
    }

    public void PopulateScreenAndAttachButton (MultiPlayerGame obj)
    {
        // Listeners are removed first because the same buttons are reused each game over; without
        // this each call would stack another handler, so one tap would run them all.
        screen.transform.GetChild (1).GetComponent<Button> ().onClick.RemoveAllListeners ();
        screen.transform.GetChild (9).GetComponent<Button> ().onClick.RemoveAllListeners ();

        screen.transform.GetChild (12).GetComponent<Text> ().text = UIController.instance.GetGameStatus (obj);
        // A status containing "DECLINED" turns button 1 into Create Game and shows child 13; any
        // other status makes it Rematch for this game and hides child 13.
        if (UIController.instance.GetGameStatus (obj).Contains ("DECLINED")) {
            screen.transform.GetChild (1).GetChild (1).GetComponent<Text> ().text = "Create Game";
            screen.transform.GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
                ShowCreateGameSceen ();
            });
            screen.transform.GetChild (13).gameObject.SetActive (true);
        } else {
            screen.transform.GetChild (1).GetChild (1).GetComponent<Text> ().text = "Rematch";
            screen.transform.GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
                UIController.instance.RematchButtonClicked (obj);
            });
            screen.transform.GetChild (13).gameObject.SetActive (false);
        }

        // Child 9 always opens the game screen.
        screen.transform.GetChild (9).GetComponent<Button> ().onClick.AddListener (UIController.instance.ShowGameScreen);

        // Player 1 or player 2 is chosen as "self" by comparing User.RefId to Player1RefId; "nm"
        // fills the name Text, "sc" the second Text, and "fid" with "nm" goes to LoadUserData.
        if (User.RefId == obj.Player1RefId) {
            // LoadUserData is run as a coroutine, so the pictures fill in over later frames after
            // this method returns.
            StartCoroutine (screen.transform.GetChild (10).GetChild (0).GetChild (0).GetComponent<LoadImage> ().LoadUserData (obj.Player1Info ["fid"], obj.Player1Info ["nm"], string.Empty));
            StartCoroutine (screen.transform.GetChild (11).GetChild (0).GetChild (0).GetComponent<LoadImage> ().LoadUserData (obj.Player2Info ["fid"], obj.Player2Info ["nm"], string.Empty));
            screen.transform.GetChild (4).GetComponent<Text> ().text = obj.Player1Info ["nm"];
            screen.transform.GetChild (6).GetComponent<Text> ().text = obj.Player2Info ["nm"];
            screen.transform.GetChild (5).GetComponent<Text> ().text = obj.Player1Info ["sc"];
            screen.transform.GetChild (7).GetComponent<Text> ().text = obj.Player2Info ["sc"];

        } else {
            
            StartCoroutine (screen.transform.GetChild (10).GetChild (0).GetChild (0).GetComponent<LoadImage> ().LoadUserData (obj.Player2Info ["fid"], obj.Player2Info ["nm"], string.Empty));
            StartCoroutine (screen.transform.GetChild (11).GetChild (0).GetChild (0).GetComponent<LoadImage> ().LoadUserData (obj.Player1Info ["fid"], obj.Player1Info ["nm"], string.Empty));
            screen.transform.GetChild (4).GetComponent<Text> ().text = obj.Player2Info ["nm"];
            screen.transform.GetChild (6).GetComponent<Text> ().text = obj.Player1Info ["nm"];
            screen.transform.GetChild (5).GetComponent<Text> ().text = obj.Player2Info ["sc"];
            screen.transform.GetChild (7).GetComponent<Text> ().text = obj.Player1Info ["sc"];
        }
    }

    void ShowCreateGameSceen ()
    {
        Close ();
        UIController.instance.ShowCreateGameScreen ();
    }

    public void ShowHomeScreen ()
    {
        Close ();
        UIController.instance.ShowMultipleGameScreen ();
    }
}
