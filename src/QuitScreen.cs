/*
 * Runs an exit confirmation dialog. PostShow stores the screen to return to and defaults to the
 * multiplayer home. Back hides the dialog and restores Util.curScreen to that screen, while Quit
 * saves game data and closes the application. Each step sends a tracking counter.
 */
using UnityEngine;

public class QuitScreen : MonoBehaviour {

    public static QuitScreen instance;
    /// <summary>
    /// Stays -1 until PostShow runs.
    /// </summary>
    int lastScreen = -1;
    private GameObject screen;

    void Awake() {
        instance = this;
        screen = gameObject;
    }

    public void Show() {
        screen.SetActive(true);
    }

    /// <summary>
    /// An argument of -1 falls back to the home screen. Back restores the stored screen.
    /// </summary>
    public void PostShow(int lastScreen = -1) {
        Track.TrackCounter("dialog", string.Empty, string.Empty, "exit_confirm", "view");
        if(lastScreen == -1) {
            lastScreen = Util.SCREEN_MULTIPLAYER_HOME;
        }
        this.lastScreen = lastScreen;
    }

    public void Hide() {
        screen.SetActive(false);
        Track.TrackCounter("dialog", string.Empty, string.Empty, "exit_confirm", "close");
    }

    public void Back() {
        Hide();
        Util.curScreen = lastScreen;
    }

    public void Quit() {
        Track.TrackCounter("dialog", string.Empty, string.Empty, "exit_confirm", "end");
        // Saved first, since Application.Quit ends the app.
        Game.SaveGameData();
        Application.Quit();
    }
}
