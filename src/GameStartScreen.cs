/*
 * Shows the start-of-game dialog with both players, in one of two modes chosen by Util.curScreen.
 * At 9 the heading reads New Challenger and Accept and Decline buttons appear. Otherwise it reads
 * Let's Play. PrepareShowStartGame fills names and pictures with the current user first, runs
 * StartGameScreenAnimation, waits half a second, then moves on or stays up for an answer. Accept
 * and Decline set currentGame's status and log Track counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class GameStartScreen : MonoBehaviour
{
    public static GameStartScreen instance = null;

    public GameObject acceptButton;
    public GameObject declineButton;
    public Text headingStartGameScreen;

    public GameObject p1Name;
    public GameObject p1ParentImage;
    public GameObject p1Image;
    public GameObject p2Name;
    public GameObject p2ParentImage;
    public GameObject p2Image;

    GameObject screen = null;

    public static bool declinePressed = false;
    public Animation gameStartAnim;

    public bool animState;

    // Use this for initialization
    public void Awake ()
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

    public void Decline ()
    {

        // A decline writes NOT_INITIALIZED_STATE_1 or _2 depending on whether the current user is
        // player 1 or player 2, then sets Results and GameOver before syncing.
        if (User.RefId == GameController.currentGame.Player1RefId) {
            Debug.Log ("PLayer1 is: " + GameController.currentGame.Player1Info ["nm"]);
            GameController.currentGame.GameStatus = Util.NOT_INITIALIZED_STATE_1;
            GameController.currentGame.Results = true;
        } else {
            Debug.Log ("PLayer2 is: " + GameController.currentGame.Player2Info ["nm"]);
            GameController.currentGame.GameStatus = Util.NOT_INITIALIZED_STATE_2;
            GameController.currentGame.Results = true;
        }

        declinePressed = true;
        // Speed 1 undoes the freeze CheckForAnimationState applies, which sets speed 0 when
        // curScreen is 9.
        GetComponent<Animator> ().speed = 1;

        GameController.currentGame.GameOver = true;
        GameController.currentGame.SyncCurrentGame (false, false);
        UIController.instance.ShowMultipleGameScreen ();

        Track.TrackCounter ("game", GameController.currentGame.GameId, "decline", Friends.typeOfFriend(GameController.currentGame.GetOpponentRefId()), string.Empty, string.Empty, GameController.currentGame.GetOpponentRefId());
        Track.TrackCounter ("dialog", GameController.currentGame.GameId, string.Empty, "new_challenge", "decline");

        Hide ();
    }

    public void Accept ()
    {
        declinePressed = false;
        animState = false;
        Hide ();

        GameController.currentGame.GameStatus = 3; // Game Accepted

        Track.TrackCounter ("game", GameController.currentGame.GameId, "accept", Friends.typeOfFriend(GameController.currentGame.GetOpponentRefId()), string.Empty, string.Empty, GameController.currentGame.GetOpponentRefId());
        Track.TrackCounter ("dialog", GameController.currentGame.GameId, string.Empty, "new_challenge", "accept");

        UIController.instance.ShowGameScreen ();
    }

    public void UpdateScreen (int screenId)
    {   

        if (screenId == 9) {
            acceptButton.SetActive (true);
            declineButton.SetActive (true);
            headingStartGameScreen.text = "New Challenger";
            Track.TrackCounter ("dialog", GameController.currentGame.GameId, string.Empty, "new_challenge", "view");
        } else {
            acceptButton.SetActive (false);
            declineButton.SetActive (false);
            headingStartGameScreen.text = "Let's Play";
        }
    }

    public IEnumerator PrepareShowStartGame (MultiPlayerGame obj)
    {
        // UpdateScreen reads curScreen once, when this starts; the checks after the waits read it
        // again and may see a different value.
        instance.UpdateScreen(Util.curScreen);
        if (User.RefId == obj.Player1RefId) {
            UIController.instance.LoadImageToObject (p1Image, obj.Player1Info ["fid"], obj.Player1Info ["nm"]);
            UIController.instance.LoadImageToObject (p2Image, obj.Player2Info ["fid"], obj.Player2Info ["nm"]);
            p1Name.GetComponent<Text> ().text = obj.Player1Info ["nm"];
            p2Name.GetComponent<Text> ().text = obj.Player2Info ["nm"];
        } else {
            UIController.instance.LoadImageToObject (p1Image, obj.Player2Info ["fid"], obj.Player2Info ["nm"]);
            UIController.instance.LoadImageToObject (p2Image, obj.Player1Info ["fid"], obj.Player1Info ["nm"]);
            p1Name.GetComponent<Text> ().text = obj.Player2Info ["nm"];
            p2Name.GetComponent<Text> ().text = obj.Player1Info ["nm"];
        }
        yield return StartCoroutine(StartGameScreenAnimation());
        yield return new WaitForSeconds (0.5f);

        // After the waits, curScreen 9 leaves the dialog open for Accept or Decline;
        // SCREEN_MULTIPLAYER_START_GAME moves on to the game screen; any other value just hides
        // the dialog.
        if (Util.curScreen == 9) {
            yield break;
        }

        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_START_GAME) {
            UIController.instance.ShowGameScreen ();
        }

        instance.Hide ();


    }

    void CheckForAnimationState ()
    {
        if (Util.curScreen == 9) {
            GetComponent<Animator> ().speed = 0;
        }        
    }

    public void AcceptButtonClicked ()
    {
        if (Util.curScreen == 9) {
            // Setting animState first makes StartGameScreenAnimation take its accept branch, which
            // restores animator speed and calls Accept, and Accept clears animState again.
            animState = true;
            StartCoroutine (StartGameScreenAnimation ());
        }

    }

    IEnumerator StartGameScreenAnimation ()
    {
        // For any curScreen other than 9 this waits the length of gameStartAnim's clip; at 9 it
        // returns at once, calling Accept only if animState is true.
        if (Util.curScreen != 9) {
            yield return new WaitForSeconds (gameStartAnim.clip.length);
        } else {
            if (animState) {
                GetComponent<Animator> ().speed = 1;
                Accept ();
            }
        }
    }
}
