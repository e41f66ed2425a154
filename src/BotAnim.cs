/*
 * Shows and hides the bot "thinking" overlay during the opponent's turn, picking the panel by
 * opponent name when the object is enabled. PostShow pauses play, zooms the camera out and marks
 * the last-word box violet with a thinking message. OnFinish unpauses, clears the bot-move flag,
 * hides and restores the brown box color. During the first tutorial moves it also shows a text
 * bubble and, on finish, plays the scripted bot move and advances the tutorial.
 */
using UnityEngine;
using DG.Tweening;

public class BotAnim : MonoBehaviour {

    public static BotAnim instance;

    public GameObject textBubble;
    GameObject screen;

    void OnEnable() {
        // The "Worden" opponent has its own panel; every other name uses the generic bot panel.
        if(GameController.currentGame.GetOpponentName() == "Worden") {
            screen = GameController.data.wordenAnimationPanel;
            if(FTUE.FtueStarted && FTUE.MoveIndex < 3) {
                Track.TrackCounter("ftue", "ftue_3", "view");
                textBubble.SetActive(true);
            }
        }
        else {
            screen = GameController.data.botAnimationPanel;
        }
    }

    void Awake() {
        instance = this;
    }

    public void Show () {
        screen.SetActive(true);
    }

    public void PostShow() {
        GameController.data.paused = true;
        CameraScale.instance.ZoomOut();
        
        if(GameController.currentGame.GetOpponentName() == "Worden") {
            GameController.data.LastWordPlayed.text = "Worden is thinking...";
        }
        else {
            GameController.data.LastWordPlayed.text = "Bot is thinking...";
        }
       
        GameController.data.LastWordPlayed.GetComponentInParent<UnityEngine.UI.Image>().color = Constants.COLOR_LAST_PLAYED_BOX_VIOLET;
    }

    public void OnFinish() {
        GameController.data.paused = false;
        GameController.data.BotMoveInProgress = false;
        screen = this.gameObject;
        Hide();
        if (FTUE.FtueStarted && FTUE.instance != null && FTUE.MoveIndex < 3) {
            // MoveIndex is read minus one before it is incremented, so with MoveIndex 1 the move
            // BotMoves[0] is played and the index becomes 2.
            GameController.data.PlayBotMove(FTUE.instance.BotMoves[FTUE.MoveIndex - 1]);
            FTUE.MoveIndex++;
            FTUE.instance.ShowNextFtueScreen();
        }
    }

    public void Hide () {
        Debug.Log("Screen is: " + screen);
        if(textBubble.activeSelf) {
            textBubble.SetActive(false);
        }
        screen.SetActive(false);
        GameController.data.CancelLetters();
        GameController.data.LastWordPlayed.GetComponentInParent<UnityEngine.UI.Image>().color = Constants.COLOR_LAST_PLAYED_BOX_BROWN;
    }
}
