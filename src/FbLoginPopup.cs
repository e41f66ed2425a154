/*
 * Shows, dismisses and acts on a login prompt that appears over a running game. The static check
 * shows the popup screen held by GameController.data when firstTimePopupShown is false, or when
 * the popup has been shown fewer than MAX_POPUP_COUNT times, enough moves have been played and
 * enough hours have passed since the last showing. Showing it pauses the game, turns the camera
 * off and resets the move and time counters. Dismissing hides the screen and undoes the pause and
 * camera change. Logging in first requires an internet connection.
 */
using UnityEngine;
using UnityEngine.UI;

public class FbLoginPopup : MonoBehaviour {

    public static int MAX_POPUP_COUNT = 3;
    /// <summary>
    /// When false, the next check shows the popup no matter the count, moves or elapsed time;
    /// showing it sets the flag back to true.
    /// </summary>
    public static bool firstTimePopupShown = true;

    public static FbLoginPopup instance = null;
    private GameObject screen;
    public Button fbLoginButton;
    public Button continueButton;

    void Awake()
    {
        instance = this;
        screen = this.gameObject;
    }

    public void ToggleLoginButtonStates( bool value)
    {
        fbLoginButton.enabled = value;
        continueButton.enabled = value;
    }

    public static void checkAndShowFbPopup()
    {
        long ts = Util.GetCurrentTimestamp();
        // Times are compared in seconds, since hours are multiplied by 3600: with FbPopupHours of
        // 2, at least 7201 seconds must separate this showing from the previous one.
        if (firstTimePopupShown == false ||
            (Game.FbPopupCount < MAX_POPUP_COUNT &&
            Game.FbPopupMoveIndex >= Runtime.FbPopupMoves &&
            ts - Game.PrevFbPopupTime > Runtime.FbPopupHours * 3600))
        {
            Debug.Log("---------->FB POPUP SHOWN AFTER " + Game.FbPopupMoveIndex + " MOVES, " + (ts - Game.PrevFbPopupTime) / 3600 + " HOURS. COUNT : " + Game.FbPopupCount + " OUT OF "+MAX_POPUP_COUNT+"<----------");
            GameController.data.fbPopupScreen.SetActive(true);
            GameController.data.ToggleCamera(false);
            GameController.data.paused = true;
            // Storing the time and zeroing the move index means the next showing needs another
            // full interval of moves and hours.
            Game.PrevFbPopupTime = ts;
            Game.FbPopupMoveIndex = 0;
            Game.FbPopupCount++;
            firstTimePopupShown = true;
        }
    }

    public void dismissFbPopup()
    {
		Track.TrackCounter ("dialog", GameController.currentGame.GameId, "", "fb_connect", "later", "", "", "", "");
        screen.SetActive(false);
        GameController.data.ToggleCamera(true);
        GameController.data.paused = false;
    }

    public void loginButtonClicked()
    {
        // Without a connection only a notice is shown and the popup stays open.
        if (!UIController.instance.CheckForInternet())
        {
            UIController.instance.ShowInPlayNotif("", "noInternet");
            return;
        }

        FaceBookInitializer.instance.Login();

		Track.TrackCounter ("dialog", GameController.currentGame.GameId, "", "fb_connect", "fb_connect", "", "", "", "");
        Util.fireAdjustEvent("ADJUST_EVENT_TOKEN", "fb_login");
        Library.FirebaseEvents.FireFirebaseEvent("fb_login");

        screen.SetActive(false);
        // Camera and pause are not restored here; what follows the hidden screen is left to
        // BackButtonClicked.
        GameController.data.BackButtonClicked();
    }
}
