/*
 * Runs one board screen for a word game on a 15-by-15 grid of 225 BoardSlots, with the local rack
 * of UI tiles, the score headers and the dialogs around a turn, all read from the static
 * currentGame. StartGame rebuilds the screen from that game: ResetData clears board and rack,
 * FillUITiles refills the rack, DisplayGridMatrix places committed tiles, and PreApply evaluates
 * any pending placement. While a tile is dragged, Update picks the slot that PlantTile then fills,
 * and each board change reruns PreApply, which checks the placement, collects newWords and scores
 * them. ApplyTurn, ApplySwap, SkipTurn and PlayBotMove finish a turn through currentGame.PlayTurn,
 * and the shared paused flag stops Update from taking board input while a dialog is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AlgoLib;
using DG.Tweening;
using Facebook.Unity;
using Library;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour that owns the board screen. Most of its state is rebuilt on every OnEnable, but
/// currentGame, the dictionary maps and the trie are static, so they outlive the screen and are
/// shared by every instance.
/// </summary>
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set to the most recently enabled instance in OnEnable. Members such as CreateNewBoardTile
    /// and CheckTextInFtue go through it rather than through this, so they act on the live screen.
    /// </summary>
    public static GameController data;

    /// <summary>
    /// Every board tile made by CreateNewBoardTile is added here, and ResetData destroys them all
    /// before it replaces the list.
    /// </summary>
    public List<GameObject> BoardTiles;
    /// <summary>
    /// Indexed as row * 15 + column, so index 0 is the top-left slot and 224 the bottom-right one.
    /// Index 112 is row 7, column 7 (7 * 15 + 7), the slot the first word has to cover.
    /// </summary>
    public List<GameObject> BoardSlots;
    public GameObject bingoPopUp;
    /// <summary>
    /// uiTouched is set by Update when a single touch starts over a UI element and cleared when the
    /// mouse button or touch is released.
    /// </summary>
    [HideInInspector]
    public bool uiTouched;
    [HideInInspector] public bool letterDragging;
    [HideInInspector] public bool canBePlant;
    [HideInInspector] public bool paused;
    [HideInInspector] public bool swapMode;
    [HideInInspector] public bool pointerOverPanel;
    [HideInInspector] private List<GameObject> boardTilesMatters;
    /// <summary>
    /// Slot last hit by the raycast in Update while a letter is dragged. PlantTile and
    /// ApplyJokerTile read it, so they depend on Update having hit a slot first.
    /// </summary>
    private GameObject targetBoardSlot;
    /// <summary>
    /// Joker tile waiting for its letter: stored by OpenSelectJokerLetter, then planted by
    /// ApplyJokerTile once a letter is picked.
    /// </summary>
    private GameObject tempJokerTile;
    /// <summary>
    /// Words formed by the pending placement. PreApply rebuilds the list, and CheckForValidWord
    /// removes duplicates and looks each word up.
    /// </summary>
    private List<string> newWords;
    private List<string> addedWords;
    /// <summary>
    /// Static, so the game survives the screen being disabled and enabled again. OnEnable creates
    /// one only when none exists, and UpdateGameBoard replaces it with a clone of the incoming
    /// game.
    /// </summary>
    public static MultiPlayerGame currentGame;
    /// <summary>
    /// Slot indices of tiles placed this turn but not yet committed. PreApply gathers them in
    /// ascending order because it scans slots 0 to 224. ApplyTurn then appends lastId as an extra
    /// last entry that marks where the score block goes, which is why the loops over this list stop
    /// before their final element.
    /// </summary>
    private List<int> newLetterIds;
    /// <summary>
    /// Text for the ApplyTurn confirmation, for example "Play CAT, AT for 9 points?", built at the
    /// end of a successful PreApply.
    /// </summary>
    private string preApplyInfo;
    /// <summary>
    /// Which action ConfirmDialog runs once the user accepts: "ApplyTurn", "SkipTurn" or "Resign".
    /// </summary>
    private string confirmationID;
    private int currentScore;
    public GameObject boardTilePrefab;
    public GameObject botAnimationPanel;
    public GameObject wordenAnimationPanel;
    public GameObject cameraScale;
    public GameObject scrabbleCanvas;

    public Button chatButton;
    public GameObject chatPanel;
    public GameObject centreGridIcon;
    public GameObject confirmationDialog;
    public Text confirmationDialogButtonText;
    public Text confirmationDialogTxt;
    public Text currentPlayerScore;
    public Text currentPlayerTxt;
    public GameObject emptyPanel;
    public GameObject ErrorAlert;
    /// <summary>
    /// Zero while the pending placement is acceptable. PreApply and CheckForValidWord set a code
    /// that ShowErrorAlert turns into text. The value is not cleared between the two, so a
    /// placement error found by PreApply still fails a later CheckForValidWord.
    /// </summary>
    private int errorCode;
    public GameObject fiftyPlusPopUp;
    public GameObject flipPlayerScorePanel;
    public GameObject flipP1Image;
    public Text flipP1Name;
    public Text flipP1Text;
    public GameObject flipP2Image;
    public Text flipP2Name;
    public Text flipP2Text;
    public GameObject gameOverScreen;
    public Text LastWordPlayed;
    public GameObject lessButton;
    public Text letterLeftTxt;
    public GameObject menuPanel;
    public GameObject moreButton;
    public GameObject morePanel;
    public GameObject morePanelAlertBox;
    public GameObject newGameButton;
    public GameObject newScoreBlock;
    public GameObject nextGameButton;
    public GameObject oldScoreBlock;
    public LoadImage opponentImage;
    public Text opponentScore;
    public Text opponentTxt;
    public GameObject particleEffect;
    public GameObject passButton;
    public GameObject playButton;
    public LoadImage playerImage;
    public GameObject player1;
    public GameObject player2;
    public GameObject recallButton;
    public GameObject rematchButton;
    public GameObject restartMatchButton;
    public GameObject SelectJokerLetter;
    public GameObject shuffleButton;
    public GameObject simplePlayerScorePanel;
    public GameObject SwapBlock;
    public GameObject swapButton;
    public GameObject[] swapDottedLines;
    public GameObject tileBagViewer;
    public GameObject thirtyPlusPopUp;
    public GameObject[] uiTiles;
    public List<GameObject> UITiles;
    public List<GameObject> UITileSlots;
    /// <summary>
    /// While set during the bot's turn, a failed word check undoes the staged bot tiles through
    /// ResetBotMove instead of showing an error to the user.
    /// </summary>
    private bool botMoveInProgress;
    /// <summary>
    /// Set by ResignButtonClicked so CancelButtonClicked can log that the resign dialog was
    /// cancelled. It is cleared on every cancel.
    /// </summary>
    private bool trackResign;
    /// <summary>
    /// Result of the CheckForValidWord call made by the last PreApply. PlayBotMove reads it to
    /// choose between applying the bot word and undoing it.
    /// </summary>
    private bool isValidWord;
    /// <summary>
    /// Unknown words that CheckForValidWord found, each followed by ", ", passed to ShowErrorAlert
    /// for code 8.
    /// </summary>
    private string info;
    private static Trie<int> dictionaryTrie;
    /// <summary>
    /// Last code shown by ShowErrorAlert. While it is non-zero, CloseErrorAlert keeps the hint line
    /// as it is instead of writing the letters-left count.
    /// </summary>
    private int lastErrorCode = -1;
    public GameObject botMoveUI;

    /// <summary>
    /// Maps a word to its 1-based position in the loaded word list. CheckIfWordExists lowercases
    /// its input, so only lowercase keys can ever match.
    /// </summary>
    private static Dictionary
		<string, int>
		wordIndexDictMap;

    /// <summary>
    /// Maps a word to the score loaded with it from the same word list.
    /// </summary>
    private static Dictionary
		<string, int>
		scoreIndexDictMap;

    /// <summary>
    /// True while no committed tile is on the board. PreApply recomputes it, and CheckForPass uses
    /// the value from the last PreApply to require at least one word on the grid.
    /// </summary>
    private bool firstWord;
    /// <summary>
    /// Direction of the pending placement, found by PreApply from the rows and columns of the new
    /// tiles. A single new tile leaves both flags false.
    /// </summary>
    private bool horizontal;
    private bool vertical;
    private bool both;
    /// <summary>
    /// Slot indices where words end. VerticalWord and HorizontalWord set them as side effects, and
    /// PreApply turns them into lastId, the slot the new score block is drawn on.
    /// </summary>
    private int lastVId;
    private int lastHId;
    private int lastId;
    /// <summary>
    /// Count of rack tiles still showing after each ApplyTurn and the sum of their letter scores.
    /// Both keep adding up across turns.
    /// </summary>
    private int tilesLeft;
    private int tilesLeftScore;
    /// <summary>
    /// Local player's score as shown. FitUIElements loads it from the "sc" entry of the player's
    /// info, and ApplyTurn adds each move of the local player to it.
    /// </summary>
    private int playerScore;
    public GameObject slotArea;
    /// <summary>
    /// Next gridPlacementId handed out by PlantTile. ResetData sets it back to 0.
    /// </summary>
    private int tileId;
    /// <summary>
    /// Words already noted during this PreApply, so lastVId and lastHId are updated only once for
    /// each distinct word.
    /// </summary>
    private List<string> verticalList = new List<string>();
    private List<string> horizontalList = new List<string>();
    /// <summary>
    /// Board tiles PlayBotMove created for the current bot word, kept so ResetBotMove can remove
    /// them again.
    /// </summary>
    private List<GameObject> botTiles;
    public GameObject fbPopupScreen;

    /// <summary>
    /// Bot rack as it was before PlayBotMove took letters from it. ResetBotMove puts it back.
    /// </summary>
    string origBotRack = string.Empty;

    /// <summary>
    /// When false, CheckForValidWord does not look words up in the dictionary, and any placement
    /// that passes PreApply's layout checks is accepted.
    /// </summary>
    public bool dictChecking;

    public List<GameObject> UiTiles
    {
        get
        {
            return UITiles;
        }
    }

    /// <summary>
    /// Gives other code read and write access to the same static map that CheckIfWordExists and
    /// GetWordId use, so setting it changes what counts as a valid word.
    /// </summary>
    public static Dictionary
		<string, int>
		WordDictMap
    {
        get
        {
            return GameController.wordIndexDictMap;
        }
        set
        {
            GameController.wordIndexDictMap = value;
        }
    }

    public static Dictionary
		<string, int>
		ScoreDictMap
    {
        get
        {
            return scoreIndexDictMap;
        }
        set
        {
            scoreIndexDictMap = value;
        }
    }

    public static Trie<int> DictionaryTrie
    {
        get
        {
            return GameController.dictionaryTrie;
        }
        set
        {
            GameController.dictionaryTrie = value;
        }
    }

    public List<string> NewWords
    {
        get
        {
            return this.newWords;
        }
    }

    public int CurrentScore
    {
        get
        {
            return this.currentScore;
        }
    }

    public bool BotMoveInProgress
    {
        get
        {
            return this.botMoveInProgress;
        }

        set
        {
            botMoveInProgress = value;
        }
    }

    /// <summary>
    /// UITiles is created here so that the Count check in ResetData can run when StartGame first
    /// runs from OnEnable, which Unity calls after Awake.
    /// </summary>
    void Awake()
    {
        UITiles = new List<GameObject>();
    }

    public Toggle soundToggle;

    /// <summary>
    /// The per-turn lists are created again on each enable, so nothing from an earlier game carries
    /// over, and data is pointed at this instance before StartGame reads it.
    /// </summary>
    void OnEnable()
    {
        newWords = new List<string>();
        newLetterIds = new List<int>();
        boardTilesMatters = new List<GameObject>();

        data = this;

        // With no game chosen yet, a game is created with empty arguments so that StartGame has a
        // game to read.
        if (currentGame == null)
        {
            currentGame = new MultiPlayerGame();
            currentGame.CreateNewGame(string.Empty, string.Empty, string.Empty);
        }

        StartGame();

        if (!currentGame.GameOver)
        {
            // A game still in progress is synced only after the board has been drawn from local
            // data.
            currentGame.SyncCurrentGame(false, false);
        }

        Track.TrackCounter("game", currentGame.GameId, "view", Friends.typeOfFriend(currentGame.GetOpponentRefId()), string.Empty, string.Empty, currentGame.GetOpponentRefId());

        // Chat is enabled only when the opponent's ref id does not contain "%BOT%". Other checks
        // in this class compare the id with "%BOT%" for exact equality.
        if (!currentGame.GetOpponentRefId().Contains("%BOT%"))
        {
            chatButton.enabled = true;
        }
        else
        {
            chatButton.enabled = false;
        }

        Debug.Log("Value of first Word is: " + firstWord.ToString());
        ToggleShuffleVisibility();
    }

    /// <summary>
    /// Rebuilds the screen from currentGame. The order matters: ResetData empties board and rack
    /// before FillUITiles refills them, FitUIElements sizes the rack slots the tiles are moved to,
    /// and DisplayGridMatrix sets the slot free and completed flags that PreApply and the game-over
    /// check read.
    /// </summary>
    public void StartGame()
    {
        ResetData();
        FitUIElements();
        FillUITiles();
        TogglePlayButton();
        SwitchPlayer();
        UpdateTxts();
        DisplayGridMatrix();
        PreApply();

        //check text
        CheckTextInFtue();

        //check for gameover
        if (!UIController.instance.dontShowGameOver)
        {
            // CheckForGameOver also writes GameStatus through SetGameStatus or CheckForPass, so
            // the status is set before GameOver shows it.
            if (CheckForGameOver(currentGame))
            {
                Debug.Log("Game is Over Checked at Start..");
                GameOver(currentGame);
            }
        }
        else
        {
            // dontShowGameOver works once: it skips a single game-over check and is then cleared.
            UIController.instance.dontShowGameOver = false;
        }
        
        // During the tutorial the camera script is turned off and the camera is fixed at a set
        // size and position, so the tutorial overlays line up with the board. In other cases the
        // camera script is turned on again.
        if (FTUE.FtueStarted && (FTUE.instance != null))
        {
                if (!MpGameList.instance.ftueRandomClicked)
                {
                    Debug.Log("Show FTUE screen on the grid board");
                    Util.fireAdjustEvent("YOUR_ADJUST_EVENT_TOKEN", "ftue_start");
                    Library.FirebaseEvents.FireFirebaseEvent("ftue_start");
                    FTUE.instance.ShowFTUEScreen();
                    Debug.Log("blocking camera movement");
                    cameraScale.GetComponent<CameraScale>().enabled = false;
                    cameraScale.GetComponent<Camera>().orthographicSize = 9f;
                    cameraScale.GetComponent<Camera>().transform.position = new Vector3(0f, 0, -12.87f);
                }
                else
                {
                    FTUE.instance.ShowNextFtueScreen();
                    cameraScale.GetComponent<CameraScale>().enabled = true;
                }
            
        }
        else
        {
            cameraScale.GetComponent<CameraScale>().enabled = true;
        }

        SwitchHeaders();
        AdNetwork.instance.HideBannerAd();

        // In a bot game where the local player moved last, it is the bot's turn. If its scheduled
        // move time is still ahead, the waiting UI is shown; otherwise a local notification is
        // triggered.
        if (currentGame.Bot && currentGame.GetOpponentRefId() == "%BOT%" && currentGame.LastPlayedBy == User.RefId)
        {
            if (currentGame.timeForMove > Util.GetCurrentTimestamp())
            {
                ShowBotMoveUI();
            }
            else
            {
                LocalNotifHandler.instance.TriggerLocalNotif();
            }
        }


		// Read as (tutorial game 1) or blockTileAnimation. blockTileAnimation is cleared here, so
		// it skips only one rack intro, and this return also skips the login popup further down.
		if (FTUE.FtueStarted && FTUE.GameIndex == 1 || currentGame.blockTileAnimation) {
            currentGame.blockTileAnimation = false;
            return;
        }
        // Rack tiles are hidden and shrunk to 0.1 so that UITileAnimation can pop them in one by
        // one. The action buttons stay disabled until that coroutine ends.
        foreach (GameObject go in UITiles)
        {

            Debug.Log("Obj name: " + go.name);
            go.SetActive(false);
        }
        foreach (GameObject uiTile in UITiles)
        {
            uiTile.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        }
        playButton.GetComponent<Button>().enabled = false;
        shuffleButton.GetComponent<Button>().enabled = false;
        moreButton.GetComponent<Button>().enabled = false;
        passButton.GetComponent<Button>().enabled = false;
        swapButton.GetComponent<Button>().enabled = false;
        StartCoroutine(UITileAnimation());

        // The login popup is shown at most once per session, guarded by the static
        // firstTimePopupShown. It pauses board input, records the time, resets the move counter
        // used by later popup checks, and counts how often it was shown.
        if (!Util.IsFbLoggedIn() && !FbLoginPopup.firstTimePopupShown)
        {
            Debug.Log("----------->RUNTIME MOVES : " + Runtime.FbPopupMoves + ", HOURS " + Runtime.FbPopupHours + "<----------");
            Debug.Log("----------->FB POPUP SHOWN AT 1ST TRIGGER. COUNT : " + Game.FbPopupCount + " OUT OF " + FbLoginPopup.MAX_POPUP_COUNT + "<----------");
            Track.TrackCounter("dialog", currentGame.GameId, "", "fb_connect", "view");
            fbPopupScreen.SetActive(true);
            ToggleCamera(false);
            paused = true;

            Game.PrevFbPopupTime = Util.GetCurrentTimestamp();
            Game.FbPopupMoveIndex = 0;
            Game.FbPopupCount++;
            FbLoginPopup.firstTimePopupShown = true;
        }
    }

    public void ToggleCamera(bool status)
    {
        cameraScale.GetComponent<CameraScale>().enabled = status;
    }

    /// <summary>
    /// Marks the last committed move on the board: the old score block goes to the trailing anchor
    /// slot of NewLetterIds, and the tiles of that move are recoloured or animated.
    /// </summary>
    private void ColorLastWordPlayed(bool realTimeUpdate = false)
    {
        Debug.Log("Inside Color Last played word method");
        if (currentGame.NewLetterIds == null)
        {
            Util.ThrowException("NullReferenceException in ColorLastWordPlayed. Game ID : " + currentGame.GameId);
            return;
        }
        // The last entry is the anchor that ApplyTurn appended (the end of the word), not an extra
        // tile, so it is where the score block goes.
        int id = currentGame.NewLetterIds[currentGame.NewLetterIds.Length - 1];
        BoardTile tempTile = BoardSlots[id].GetComponentInChildren<BoardTile>();
        if (tempTile == null)
        {
            Util.ThrowException("NullReferenceException in ColorLastWordPlayed. Game ID : " + currentGame.GameId + ", TileId: " + id);
            return;
        }

        oldScoreBlock.SetActive(true);
        oldScoreBlock.transform.localPosition = tempTile.transform.position + new Vector3(0.5f, -0.5f, -2f);
        oldScoreBlock.GetComponent<SpriteRenderer>().color = Constants.COLOR_OLD_SCORE_BLOCK;

        // The score comes from the "sl" list of whoever moved last. If the local player moved
        // last, that is their own info; otherwise it is the other player's. For example, if the
        // opponent moved last and the local player is Player2, Player1Info is read.
        string[] infoList;
        if (currentGame.LastPlayedBy == User.RefId)
        {
            if (currentGame.Player1RefId == User.RefId)
            {
                infoList = currentGame.Player1Info["sl"].Split(',');
            }
            else
            {
                infoList = currentGame.Player2Info["sl"].Split(',');
            }
        }
        else
        {
            if (currentGame.Player2RefId == User.RefId)
            {
                infoList = currentGame.Player1Info["sl"].Split(',');
            }
            else
            {
                infoList = currentGame.Player2Info["sl"].Split(',');
            }
        }

        Debug.Log("score is : "+infoList[infoList.Length-1]);
        // The last comma-separated entry of "sl" is taken as the score of the latest move.
        oldScoreBlock.transform.GetChild(0).GetComponent<TextMesh>().text = infoList[infoList.Length-1];

        if (realTimeUpdate)
        {
            StartCoroutine(PlayAnimation(currentGame.NewLetterIds.ToList<int>())
            );
        }
        else
        {
            // The loop returns at the final index so that the appended anchor entry is never
            // recoloured a second time.
            int i = 0;
            foreach (int id1 in currentGame.NewLetterIds)
            {
                if (i == currentGame.NewLetterIds.Length - 1)
                {
                    return;
                }
                BoardTile tile = BoardSlots[id1].GetComponentInChildren<BoardTile>();
                tile.GetComponent<SpriteRenderer>().color = Constants.COLOR_CHAT_YELLOW_BG;
                tile.transform.GetChild(0).GetComponent<TextMesh>().color = Constants.COLOR_TEXT_BLACK;
                tile.transform.GetChild(1).GetComponent<TextMesh>().color = Constants.COLOR_TEXT_BLACK;

                i++;
            }
        }
    }

    /// <summary>
    /// Fills the tile-bag viewer by pairing tagged stack objects with currentGame.LetterBag by
    /// position. Stack names are sorted with "JokerTile" moved to the end, so LetterBag has to use
    /// the same order: the alphabetically first stack gets LetterBag[0] and the joker gets the last
    /// index.
    /// </summary>
    void FillLeterBagUI()
    {
        GameObject[] allStacks = GameObject.FindGameObjectsWithTag("LetterBagSize");
        List<string> sortedList = new List<string>();

        for (int i = 0; i < allStacks.Length; i++)
        {
            sortedList.Add(allStacks[i].name);
        }
        sortedList.Remove("JokerTile");
        sortedList.Sort();
        sortedList.Add("JokerTile");
        string[] tileList = sortedList.ToArray();
        // A stack whose count is 0 is greyed out; any other stack gets the button blue.
        for (int i = 0; i < allStacks.Length; i++)
        {
            GameObject.Find(tileList[i]).transform.Find("Weight").GetComponent<Text>().text = currentGame.LetterBag[i].ToString();
            if (currentGame.LetterBag[i] == 0)
            {
                GameObject.Find(tileList[i]).GetComponent<Image>().color = Color.grey;
            }
            else
            {
                GameObject.Find(tileList[i]).GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            }
        }
    }

	/// <summary>
	/// Draws every committed letter from currentGame.GridMatrix, where '?' marks an empty cell. X
	/// and Y are set on every slot, empty ones included, because PlantTile and ResetBotMove later
	/// use them to update the grid.
	/// </summary>
	void DisplayGridMatrix (bool realTimeUpdate = false) {
		Debug.Log ("Inside display matrix method");
		char[,] grid = currentGame.GridMatrix;
		for (int i = 0; i < grid.GetLength (0); i++) {
			for (int j = 0; j < grid.GetLength (1); j++) {
				// Index i * 15 + j for the square 15-by-15 grid, matching the order of BoardSlots.
				int index = i * grid.GetLength (0) + j;
				BoardSlot slot = BoardSlots [index].GetComponent<BoardSlot> ();
				slot.X = i;
				slot.Y = j;
				if (grid [i, j].Equals ('?')) {
					continue;
				}
				int score = Alphabet.data.GetLetterScore (grid [i, j] + string.Empty);
				// A letter stored as a joker scores 0 wherever it lies on the board.
				if (currentGame.IsJoker[i, j])
					score = 0;
				GameObject tile = CreateNewBoardTile (grid[i,j] + string.Empty, score);
				tile.transform.position = BoardSlots [index].transform.position;
				tile.GetComponent<SpriteRenderer> ().color = Constants.COLOR_BUTTON_BLUE;
				tile.transform.parent = BoardSlots [index].transform;
				// The tile and its slot are marked completed and the slot not free, which is how
				// PreApply tells old tiles from new ones.
				tile.GetComponent<BoardTile> ().completed = true;

                tile.GetComponent<Animator>().enabled = false;

                if (currentGame.IsJoker[i,j])
                    tile.GetComponent<BoardTile>().isJoker = false;
                slot.free = false;
				slot.completed = true;
			}
		}
		if (currentGame.NewLetterIds != null) {
			ColorLastWordPlayed(realTimeUpdate);
		} else {
			oldScoreBlock.SetActive (false);
		}
	}

    /// <summary>
    /// Makes one board tile. It is created off to the side at x = 99 and the caller moves it onto a
    /// slot, then it is registered in BoardTiles so ResetData can destroy it.
    /// </summary>
    GameObject CreateNewBoardTile(string letter, int score)
    {
        GameObject go;
        go = Instantiate(boardTilePrefab, new Vector3(99f, 0f, 0f), Quaternion.identity);
        go.tag = "BoardTile";
        data.BoardTiles.Add(go);
        go.GetComponent<BoardTile>().letter = letter;
        go.GetComponent<BoardTile>().score = score;

        // The prefab's first TextMesh child shows the letter and the second shows the score, so
        // the child order of the prefab matters.
        TextMesh[] textMeshes = go.GetComponentsInChildren<TextMesh>();
        textMeshes[0].text = letter;
        textMeshes[1].text = score.ToString();
        go.SetActive(true);
        return go;
    }

    private float canvasWidth;

    /// <summary>
    /// Lays out the seven rack slots and their tiles, parks the menu off-screen, and fills both
    /// score headers, with the local player always in the first position.
    /// </summary>
    void FitUIElements()
    {
        float canvasHeight;
        Rect canvasRect = scrabbleCanvas.GetComponent<RectTransform>().rect;
        canvasHeight = canvasRect.height;
        // Width is fixed at 1080 units. 1080 minus 32 of gaps over 7 tiles gives about 149.7 per
        // tile, and 8 gaps of 4 on the two edges and between tiles take the other 32.
        canvasWidth = 1080f;
        Debug.Log("canvas width is: " + canvasWidth);
        float tileWidth = (canvasWidth - 32f) / 7;
        float screenRatio = (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
        menuPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(canvasWidth, canvasHeight);
        // The menu starts one canvas width to the left, off-screen. switchMenu slides it between
        // there and 0.
        menuPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-canvasWidth, 0f);
        menuPanel.SetActive(true);
        // Centre of the first slot: -540 + 4 + 74.86 ≈ -461.1. Each next slot is one tile plus one
        // gap (≈ 153.9) further right, so the seventh is centred near 462.
        float tempPos = -(canvasWidth / 2) + 4f + (tileWidth / 2);
        foreach (GameObject uiSlot in UITileSlots)
        {
            RectTransform rect = uiSlot.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(tempPos, 0f);
            tempPos += tileWidth + 4f;
            rect.sizeDelta = new Vector2(tileWidth, tileWidth);
            uiSlot.GetComponent<UISlot>().UITile.GetComponent<RectTransform>().sizeDelta = new Vector2(tileWidth, tileWidth);
            uiSlot.GetComponent<UISlot>().UITile.GetComponent<BoxCollider2D>().size = new Vector2(tileWidth, tileWidth);
            uiSlot.GetComponent<UISlot>().UITile.GetComponent<RectTransform>().anchoredPosition = uiSlot.GetComponent<RectTransform>().anchoredPosition;
            uiSlot.GetComponent<UISlot>().UITile.GetComponent<UITile>().lastPosition = uiSlot.GetComponent<RectTransform>().anchoredPosition;
        }
        // Which info block is "mine" depends on whether the local user is Player1 or Player2.
        // Human names are cut to their first space-separated word; a bot opponent's "nm" is shown
        // in full.
        if (User.RefId == currentGame.Player1RefId)
        {
            flipP1Name.text = currentPlayerTxt.text = Regex.Split(Game.Name, " ")[0];
            flipP1Text.text = currentPlayerScore.text = currentGame.Player1Info["sc"];

            playerScore = Convert.ToInt32(currentGame.Player1Info["sc"]);

            if (currentGame.GetOpponentRefId() != "%BOT%")
            {
                flipP2Name.text = opponentTxt.text = Regex.Split(currentGame.GetOpponentName(), " ")[0];
            }
            else
            {
                flipP2Name.text = opponentTxt.text = currentGame.Player2Info["nm"];
            }

            flipP2Text.text = opponentScore.text = currentGame.Player2Info["sc"];

            UIController.instance.LoadImageToObject(player1.transform.GetChild(3).GetChild(0).GetChild(0).gameObject, currentGame.Player1Info["fid"], currentPlayerTxt.text);
            UIController.instance.LoadImageToObject(player2.transform.GetChild(2).GetChild(0).GetChild(0).gameObject, currentGame.Player2Info["fid"], opponentTxt.text);
            UIController.instance.LoadImageToObject(flipP1Image, currentGame.Player1Info["fid"], currentPlayerTxt.text);
            UIController.instance.LoadImageToObject(flipP2Image, currentGame.Player2Info["fid"], opponentTxt.text);
        }
        else
        {
            flipP1Name.text = currentPlayerTxt.text = Regex.Split(Game.Name, " ")[0];
            flipP1Text.text = currentPlayerScore.text = currentGame.Player2Info["sc"];

            playerScore = Convert.ToInt32(currentGame.Player2Info["sc"]);

            if (currentGame.GetOpponentRefId() != "%BOT%")
            {
                flipP2Name.text = opponentTxt.text = Regex.Split(currentGame.Player1Info["nm"], " ")[0];

            }
            else
            {
                flipP2Name.text = opponentTxt.text = currentGame.Player1Info["nm"];
            }
            flipP2Text.text = opponentScore.text = currentGame.Player1Info["sc"];

            UIController.instance.LoadImageToObject(player1.transform.GetChild(3).GetChild(0).GetChild(0).gameObject, currentGame.Player2Info["fid"], currentPlayerTxt.text);
            UIController.instance.LoadImageToObject(player2.transform.GetChild(2).GetChild(0).GetChild(0).gameObject, currentGame.Player1Info["fid"], opponentTxt.text);
            UIController.instance.LoadImageToObject(flipP1Image, currentGame.Player2Info["fid"], currentPlayerTxt.text);
            UIController.instance.LoadImageToObject(flipP2Image, currentGame.Player1Info["fid"], opponentTxt.text);


        }
        LastWordPlayed.text = UIController.instance.lastWordPlayedString;
    }

    /// <summary>
    /// Pop-in animation for the rack. Each unfinished tile grows to 1.3 and settles at 0.95, and
    /// the next tile starts growing while the current one shrinks, so the tiles ripple in. Finished
    /// (unused) tiles are skipped.
    /// </summary>
    IEnumerator UITileAnimation()
    {
        for (int i = 0; i < UITiles.Count; i++)
        {
            if (UITiles[i].GetComponent<UITile>().finished)
            {
                continue;
            }
            UITiles[i].SetActive(true);
            Tween tween = UITiles[i].transform.DOScale(new Vector3(1.3f, 1.3f, 1f), 0.04f);
            yield return new WaitForSeconds(0.025f);

            // The seventh tile (index 6) has no next tile to start, so the coroutine waits for its
            // shrink to finish before the buttons are turned back on.
            if (i + 1 == 7)
            {
                tween = UITiles[i].transform.DOScale(new Vector3(0.95f, 0.95f, 1f), 0.04f);
                yield return tween.WaitForCompletion();
            }
            else
            {
                if (!UITiles[i + 1].GetComponent<UITile>().finished)
                {
                    UITiles[i + 1].SetActive(true);
                    UITiles[i + 1].transform.DOScale(new Vector3(1.3f, 1.3f, 1f), 0.04f);
                }
                tween = UITiles[i].transform.DOScale(new Vector3(0.95f, 0.95f, 1f), 0.07f);
            }
            yield return new WaitForSeconds(0.025f);
        }
        // Turns back on the buttons StartGame disabled before the animation started.
        playButton.GetComponent<Button>().enabled = true;
        shuffleButton.GetComponent<Button>().enabled = true;
        moreButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = true;
        swapButton.GetComponent<Button>().enabled = true;
    }

    /// <summary>
    /// Picks the bottom buttons from the turn and game state: game over shows Restart; after the
    /// local player's move, Next Game appears when another game is waiting for a move, otherwise
    /// New Game; on the local player's own turn Play, Swap and Pass appear.
    /// </summary>
    public void TogglePlayButton()
    {
        List<MultiPlayerGame> myGamesList = UIController.instance.GetYourMoveList();
        if (User.RefId == currentGame.LastPlayedBy)
        {
            if (currentGame.GameOver)
            {
                playButton.SetActive(false);
                nextGameButton.SetActive(false);
                newGameButton.SetActive(false);
                restartMatchButton.SetActive(true);
                restartMatchButton.transform.GetChild(0).gameObject.SetActive(true);
                ToggleSwapPassButton(false);
                return;
            }
            // Another game is waiting when the list has more than one game, or exactly one that is
            // not this one. For example, a list holding only this game shows New Game.
            if (myGamesList.Count > 1 || (myGamesList.Count == 1 && myGamesList[0].GameId != currentGame.GameId))
            {
                Debug.Log("Show the next game button");
                playButton.SetActive(false);
                nextGameButton.SetActive(true);
                newGameButton.SetActive(false);
                restartMatchButton.SetActive(false);
                restartMatchButton.transform.GetChild(0).gameObject.SetActive(false);
                ToggleSwapPassButton(false);
            }
            else
            {
                playButton.SetActive(false);
                newGameButton.SetActive(true);
                nextGameButton.SetActive(false);
                restartMatchButton.SetActive(false);
                restartMatchButton.transform.GetChild(0).gameObject.SetActive(false);
                ToggleSwapPassButton(false);
            }
        }
        else if (currentGame.GameOver)
        {
            playButton.SetActive(false);
            newGameButton.SetActive(false);
            nextGameButton.SetActive(false);
            restartMatchButton.SetActive(true);
            restartMatchButton.transform.GetChild(0).gameObject.SetActive(true);
            ToggleSwapPassButton(false);
        }
        else
        {
            // Only on the local player's own turn are Play, Swap and Pass shown.
            playButton.SetActive(true);
            newGameButton.SetActive(false);
            nextGameButton.SetActive(false);
            ToggleSwapPassButton(true);
            restartMatchButton.SetActive(false);
            restartMatchButton.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    public void ToggleSwapPassButton(bool value)
    {
        swapButton.SetActive(value);
        passButton.SetActive(value);
    }

    /// <summary>
    /// Ends any bot animation, then opens another game that is waiting for a move. Games against
    /// friend or random opponents come first; only when none is found is any other waiting game
    /// opened.
    /// </summary>
    public void NextGameButtonClicked()
    {
        if (FTUE.Ftue && MpGameList.instance.ftueRandomClicked && FTUE.instance != null)
        {
            FirebaseEvents.FireFirebaseEvent("first_next_game");
            Track.TrackCounter("ftue", "ftue_10", "next_game");
            FTUE.instance.ShowNextFtueScreen();
        }

        MakeBotMoveAfterAnimation();
        List<MultiPlayerGame> myGamesList = UIController.instance.GetYourMoveList();
        Debug.Log(myGamesList.Count);

        // Same condition as in TogglePlayButton, so this does nothing when this game is the only
        // one waiting.
        if (myGamesList.Count > 1 || (myGamesList.Count == 1 && myGamesList[0].GameId != currentGame.GameId))
        {
            UIController.instance.scrabblePrefabContainer.SetActive(false);
            UIController.instance.mainCamera.SetActive(true);
            UIController.instance.mainCanvas.SetActive(true);

            bool mpGameFound = false;
            foreach (MultiPlayerGame g in myGamesList)
            {
                Debug.Log("** to show game id = " + g.GameId + ", currentGameId = " + currentGame.GameId);
                if ((g.GameId == currentGame.GameId))
                    continue;
                string sourceType = Friends.typeOfFriend(g.GetOpponentRefId());
                if (sourceType == "friend" || sourceType == "random")
                {
                    UIController.instance.ContinueGame(g);
                    Track.TrackCounter("game", currentGame.GameId, "next_game", g.GameId, string.Empty, string.Empty, currentGame.GetOpponentRefId());
                    mpGameFound = true;
                    break;
                }
            }
            if (mpGameFound == false)
            {
                foreach (MultiPlayerGame g in myGamesList)
                {
                    Debug.Log("** to show game id = " + g.GameId + ", currentGameId = " + currentGame.GameId);
                    if ((g.GameId == currentGame.GameId))
                        continue;
                    UIController.instance.ContinueGame(g);
                    Track.TrackCounter("game", currentGame.GameId, "next_game", g.GameId, string.Empty, string.Empty, currentGame.GetOpponentRefId());
                    break;
                }
            }

        }
    }

    /// <summary>
    /// Opens the tile-bag viewer filled with the current counts and closes the More panel in its
    /// place.
    /// </summary>
    public void ViewTileBagClicked()
    {
        Track.TrackCounter("game", currentGame.GameId, "more", "tiles_left", string.Empty, string.Empty, currentGame.GetOpponentRefId());
        tileBagViewer.SetActive(true);
        FillLeterBagUI();
        tileBagViewer.transform.DOLocalMoveY(122f, 0.2f);
        morePanelAlertBox.SetActive(false);
        lessButton.SetActive(false);
        moreButton.SetActive(true);
        emptyPanel.SetActive(true);
    }

    public void CloseTileBag()
    {
        tileBagViewer.transform.DOLocalMoveY(386f, 0.2f);
        tileBagViewer.SetActive(false);
        emptyPanel.SetActive(false);
    }

    /// <summary>
    /// Rebuilds UITiles from the rack slots and fills them. A stored rack gives one letter per
    /// tile, and tiles beyond its length are marked finished and hidden; an empty rack means a
    /// fresh draw from the letter feed.
    /// </summary>
    void FillUITiles()
    {
        foreach (GameObject slot in UITileSlots)
        {
            UITiles.Add(slot.GetComponent<UISlot>().UITile);
        }
        // For example, rack "ABC" fills the first three tiles and marks the other four finished.
        if (currentGame.Rack != string.Empty)
        {
            int i = 0;
            foreach (GameObject uiTile in UITiles)
            {
                if (i < currentGame.Rack.Length)
                {
                    uiTile.SetActive(true);
                    uiTile.GetComponent<UITile>().LoadLetterFromRackInfo(currentGame.Rack.Substring(i, 1));
                    i++;
                }
                else
                {
                    UITiles[UITiles.IndexOf(uiTile)].GetComponent<UITile>().finished = true;
                    uiTile.SetActive(false);
                }
            }
        }
        else
        {
            // Draws one letter per tile and keeps redrawing until the rack can make at least
            // tempMax (100) moves. Each rejected draw is put back into the feed before the next
            // try.
            List<string> tempList = new List<string>();
            bool allLettersConsumed = false;
            bool wordCheck = false;
            string tempString = string.Empty;
            do
            {
                tempString = string.Empty;
                allLettersConsumed = false;
                wordCheck = false;
                tempList.Clear();
                foreach (GameObject uiTile in UITiles)
                {
                    if(Alphabet.data.LettersFeed.Count > 0)
                    {
                        string tempLetter = Alphabet.data.GetRandomLetter();
                        tempList.Add(tempLetter);
                        tempString += tempLetter;
                    }
                    else
                    {
                        tempList.Add(string.Empty);
                        allLettersConsumed = true;
                    }
                }
                // A draw is accepted without the move check when the feed ran out during it, or
                // when the dictionary is not loaded yet, as the message below says.
                int tempMax = 100;
                wordCheck = true;
                if (!allLettersConsumed)
                {

                    if (UIController.instance.dictionaryLoaded)
                    {
                        currentGame.GeneratePossibleMoves(tempString);
                        if (currentGame.PossibleMoves.Count < tempMax)
                            wordCheck = false;
                        else
                            Debug.Log("rack = " + tempString + ","+currentGame.PossibleMoves.Count);
                    }
                    else
                    {
                        Util.ShowMessage("not ensuring min word# possible");
                        Debug.Log("skipping word check since trie was not loaded till now");
                    }
                }

                if (wordCheck == false)
                {// revert back all the tiles
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        Alphabet.data.ConsumeLetterBack(tempList[i]);
                    }

                }
            } while (!wordCheck);
            Debug.Log("Total tile left = "+Alphabet.data.totalTileLeft());
            int j = 0;
            foreach (GameObject uiTile in UITiles)
            {
                uiTile.SetActive(true);
                uiTile.GetComponent<UITile>().AllocateNewLetter(tempList[j]);
                j++;
            }

            //fill up bot rack
            currentGame.BotRack = string.Empty;
            // The bot rack is then filled with up to seven letters from what is left, and the rack
            // and letter bag are saved on the game.
            for (int z = 0; z < 7; z++)
            {
                if (Alphabet.data.LettersFeed.Count() > 0)
                    currentGame.BotRack += Alphabet.data.GetRandomLetter();
            }
            currentGame.UpdateRackAndLetterBag();
        }
        // A bot game whose stored bot rack is empty gets a new bot rack of up to seven letters
        // here.
        if (currentGame.Bot)
        {
            if(currentGame.BotRack == string.Empty)
            {
                for (int j = 0; j < 7; j++)
                {
                    if (Alphabet.data.LettersFeed.Count() > 0)
                        currentGame.BotRack += Alphabet.data.GetRandomLetter();
                }
            }
        }
    }

	/// <summary>
	/// Escape closes, in this order: the chat screen, the login popup, then, outside the tutorial,
	/// the game-over screen or the board itself. Everything below is skipped while paused.
	/// </summary>
	void Update () {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (Util.curScreen == Util.POSSIBLEWORDS) {
				ChatScreen.instance.Back ();
			} else if (fbPopupScreen.activeSelf) {
				fbPopupScreen.SetActive (false);
                ToggleCamera(true);
                paused = false;
			} else {
				if (FTUE.FtueStarted == false) {
					if (gameOverScreen.activeSelf) {
						CloseButtonPressed ();
					} else {
						BackButtonClicked ();
					}
				}
			}
		}

		if (paused) {
			return;
		}
		// Remembers that a single touch began over a UI element, so code reading uiTouched can
		// tell it apart from a touch on the board.
		if (Input.touchCount == 1) {
			if (EventSystem.current.IsPointerOverGameObject (Input.GetTouch (0).fingerId)) {
				uiTouched = true;
			}
		}
		if (Input.GetMouseButtonUp (0)) {
			uiTouched = false;
		}
		// While a letter is dragged, finds the slot under the pointer and sets canBePlant. A
		// pointer over a panel tagged UIPanel blocks planting.
		if (letterDragging) {
			CheckifPointerOverPanel ();
			if (pointerOverPanel) {
				canBePlant = false;
				return;
			}
			// Physics2D ray straight into the screen at the pointer, with a layer mask so that
			// only colliders on that layer can be hit.
			RaycastHit2D hit = Physics2D.Raycast (Camera.main.ScreenToWorldPoint (Input.mousePosition), Vector2.zero, Mathf.Infinity, 512);
			if (hit.collider != null) {
                targetBoardSlot = hit.collider.gameObject;
				// In the tutorial, a hit inside the tutorial's TileRange is redirected to the one
				// slot FTUE.boardId, so the letter always lands where the tutorial wants it.
				if (FTUE.FtueStarted) {
				    int row = targetBoardSlot.GetComponent<BoardSlot>().X;
				    int column = targetBoardSlot.GetComponent<BoardSlot>().Y;
				    int boardId = row * 15 + column;
                    if (FTUE.instance != null && FTUE.FtueStarted && FTUE.instance.TileRange.Contains(boardId))
                    {
                        targetBoardSlot = BoardSlots[FTUE.boardId];
                        canBePlant = true;
                        return;
                    }
                }
                
                // Outside that case, only a slot that is free and not completed can take a tile.
                if (targetBoardSlot.GetComponent<BoardSlot>().free && !targetBoardSlot.GetComponent<BoardSlot>().completed) {
					canBePlant = true;
				} else {
					canBePlant = false;
				}
			} else {
				canBePlant = false;
			}
		}
	}

    /// <summary>
    /// Sets pointerOverPanel when any UI element under the pointer is tagged "UIPanel".
    /// </summary>
    public void CheckifPointerOverPanel()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = Input.mousePosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        pointerOverPanel = false;
        if (results.Count > 0)
        {
            foreach (RaycastResult rr in results)
            {
                if (rr.gameObject.tag == "UIPanel")
                {
                    pointerOverPanel = true;
                }
            }
        }
    }

    /// <summary>
    /// Puts a dragged tile into targetBoardSlot, the slot Update last found. It returns false,
    /// changing nothing, when the slot is taken; otherwise it updates the grid and returns true.
    /// </summary>
    public bool PlantTile(GameObject tile)
    {
        Debug.Log("Plant tile called");

        BoardSlot slot = targetBoardSlot.GetComponent<BoardSlot>();
        if (!slot.free)
        {
            Debug.Log("slot not free, cannot place the tile");
            return false;
        }
        
        // The tile is made a child of the slot and moved slightly forward on z so it is drawn
        // above the slot.
        tile.transform.parent = targetBoardSlot.transform;
        tile.transform.localPosition = new Vector3(0f, 0f, -0.1f);
        BoardTile boardTile = tile.GetComponent<BoardTile>();
        boardTile.currentslot = targetBoardSlot.GetComponent<BoardSlot>();
        slot.free = false;
        // Asks the camera to zoom on the slot through a message, so any camera script with a
        // ZoomIn method handles it.
        Camera.main.BroadcastMessage("ZoomIn", targetBoardSlot.transform.position);
        SoundController.data.playTap();
        // Only the first character of the tile's letter is written to the grid.
        currentGame.UpdateGrid(slot.X, slot.Y, boardTile.letter[0]);
        // A tile gets its placement id the first time it is planted and keeps it if it is moved
        // again, so the tracked id names the same tile across moves.
        if(boardTile.gridPlacementId == -1)
        {
            boardTile.gridPlacementId = tileId;
            tileId++;
        }

        string letter = boardTile.letter;
        int id = boardTile.gridPlacementId;
        Track.TrackCounter("tile", currentGame.GameId, id + string.Empty, letter, "placed", slot.X + "," + slot.Y, currentGame.GetOpponentRefId());
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked) {
            if (FTUE.GameIndex == 1)
            {
                if (FTUE.MoveIndex == 1)
                {
                    Track.TrackCounter("ftue", "ftue_1", "drag", boardTile.letter);
                }
                else if (FTUE.MoveIndex == 2)
                {
                    Track.TrackCounter("ftue", "ftue_4", "drag", boardTile.letter);
                }
            }
            if (FTUE.GameIndex == 1 && FTUE.MoveIndex < 3 && FTUE.instance != null) {
                FTUE.instance.NextTileMoveFtue ();
            }
		} else if (FTUE.FtueStarted && FTUE.instance != null) {
            for (int i = 0; i < 225; i++) {
                data.BoardSlots[i].GetComponent<BoardSlot>().completed = false;
            }
			FTUE.instance.DismissFtueScreen ();
            FTUE.instance.HideFTUEScreen();
        }
        // canBePlant is cleared so that a later drop does not reuse this target without a new
        // raycast.
        canBePlant = false;
        return true;
    }

    /// <summary>
    /// Returns the first rack slot without a tile, or null when every tile is in the rack.
    /// </summary>
    public GameObject GetFreeUISlot()
    {
        foreach (GameObject uiSlot in UITileSlots)
        {
            if (uiSlot.GetComponent<UISlot>().UITile == null)
            {
                return uiSlot;
            }
        }
        return null;
    }

    /// <summary>
    /// Takes every uncommitted tile back to the rack. Inactive rack tiles that are not finished are
    /// the ones lying on the board; each non-completed slot is freed and its grid cell set to '?'.
    /// </summary>
    public void CancelLetters()
    {
        // In the first two tutorial moves recall is blocked, so the scripted tiles stay put.
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
        if (SelectJokerLetter.activeSelf)
        {
            SelectJokerLetter.SetActive(false);
            paused = false;
        }
        foreach (GameObject tile in UITiles)
        {
            Debug.Log("Tile cancelled is: " + tile.name + " Statsu: " + tile.activeInHierarchy + " Finished: "+ tile.GetComponent<UITile>().finished);
            if (!tile.activeInHierarchy && !tile.GetComponent<UITile>().finished)
            {
                tile.SetActive(true);
                tile.GetComponent<UITile>().CancelTile();
            }
        }
        foreach (GameObject slot in BoardSlots)
        {
            if (!slot.GetComponent<BoardSlot>().completed)
            {
                BoardSlot boardSlot = slot.GetComponent<BoardSlot>();
                boardSlot.free = true;
                currentGame.UpdateGrid(boardSlot.X, boardSlot.Y, '?');
            }
        }
        // PreApply runs again so the hint line and Play button match the now empty placement.
        PreApply();
        CheckTextInFtue();
    }

    public MultiPlayerGame CurrentGame
    {
        get
        {
            return currentGame;
        }
    }

    /// <summary>
    /// Shuffles the rack. The shuffle is Fisher-Yates: for each position t a random r in [t, Count)
    /// is picked and the two tiles are swapped, then tile i moves to slot i.
    /// </summary>
    public void ShuffleUITiles()
    {
        if (FTUE.Ftue && FTUE.GameIndex == 2 && FTUE.MoveIndex == 1 && FTUE.ScreenIndex < 8)
        {
            FTUE.instance.ShowNextFtueScreen();
            return;
        }
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
        Track.TrackCounter("game", currentGame.GameId, "shuffle", string.Empty, string.Empty, string.Empty, currentGame.GetOpponentRefId());
        // Slot links are cleared first so that GoToSlot can claim any slot.
        foreach (GameObject uiSlot in UITileSlots)
        {
            uiSlot.GetComponent<UISlot>().UITile = null;
        }
        for (int t = 0; t < UITiles.Count; t++)
        {
            if (UITiles[t] != null)
            {
                GameObject temp = UITiles[t];
                int r = UnityEngine.Random.Range(t, UITiles.Count);
                UITiles[t] = UITiles[r];
                UITiles[r] = temp;
            }
        }
        for (int i = 0; i < UITiles.Count; i++)
        {
            UITiles[i].GetComponent<UITile>().GoToSlot(UITileSlots[i]);
        }
    }

    /// <summary>
    /// Opens the joker letter picker for tile jt. Board input is paused and every action except
    /// Recall is disabled until a letter is chosen or the picker is cancelled.
    /// </summary>
    public void OpenSelectJokerLetter(GameObject jt)
    {
        paused = true;
        tempJokerTile = jt;
        SelectJokerLetter.SetActive(true);
        playButton.GetComponent<Button>().enabled = false;
        nextGameButton.GetComponent<Button>().enabled = false;
        swapButton.GetComponent<Button>().enabled = false;
        shuffleButton.GetComponent<Button>().enabled = false;
        recallButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = false;
        emptyPanel.SetActive(true);
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
    }

    /// <summary>
    /// Gives the joker its chosen letter and plants it into the slot from the drag, then reruns
    /// PreApply and restores the buttons OpenSelectJokerLetter disabled.
    /// </summary>
    public void ApplyJokerTile(string letter)
    {
        tempJokerTile.GetComponent<BoardTile>().letter = letter;
        tempJokerTile.SetActive(true);
        tempJokerTile.GetComponentInChildren<TextMesh>().text = letter;
        PlantTile(tempJokerTile);
        data.PreApply();
        data.CheckTextInFtue();
        SelectJokerLetter.SetActive(false);
        paused = false;
        playButton.GetComponent<Button>().enabled = true;
        nextGameButton.GetComponent<Button>().enabled = true;
        swapButton.GetComponent<Button>().enabled = true;
        shuffleButton.GetComponent<Button>().enabled = true;
        recallButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = true;
        emptyPanel.SetActive(false);
    }

    /// <summary>
    /// Checks the pending placement on every board change. Step by step, it collects new tiles,
    /// applies the layout rules, builds each word the new tiles touch, adds up their scores, shows
    /// the hint and score block, and enables Play only when the words are valid.
    /// </summary>
    public void PreApply()
    {
        if (currentGame.GameOver)
        {
            return;
        }
        // Play is greyed but stays clickable (show = true), so a tap on an invalid placement still
        // reaches ApplyTurn, which checks again and shows the error.
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject, true);
        isValidWord = false;
        lastVId = 0;
        lastHId = 0;
        lastId = 0;
        errorCode = 0;
        preApplyInfo = string.Empty;
        newScoreBlock.SetActive(false);
        if (currentGame.NewLetterIds != null && currentGame.NewLetterIds.Length > 0)
        {
            oldScoreBlock.SetActive(true);
        }
        newLetterIds.Clear();
        newWords.Clear();
        boardTilesMatters.Clear();
        verticalList.Clear();
        horizontalList.Clear();
        currentScore = 0;
        firstWord = true;
        // Slot 112 is the centre square; while it is free, the first-word hint and the centre icon
        // are shown.
        if (BoardSlots[112].GetComponent<BoardSlot>().free)
        {
            BoardSlots[112].GetComponent<Animator>().enabled = true;
            letterLeftTxt.text = "Your first word must cover the center square";
            centreGridIcon.SetActive(true);
        }
        else
        {
            BoardSlots[112].GetComponent<Animator>().enabled = false;
            Debug.Log("Text will be : not centre");
            letterLeftTxt.text = Alphabet.data.LettersFeed.Count + " letters left  ";
            centreGridIcon.SetActive(false);
        }
        // A new tile is one that is occupied but not completed. Each one needs some occupied
        // neighbour, new or old, or code 1 is set. The loop goes on, so later checks can replace
        // that code. Any completed slot means this is not the first word.
        for (int i = 0; i < BoardSlots.Count; i++)
        {
            if (!BoardSlots[i].GetComponent<BoardSlot>().free &&
                !BoardSlots[i].GetComponent<BoardSlot>().completed)
            {
                if (!CheckIfNewTileConnected(i))
                {
                    errorCode = 1;
                    letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
                }
                newLetterIds.Add(i);
            }
            if (BoardSlots[i].GetComponent<BoardSlot>().completed && firstWord)
            {
                firstWord = false;
            }
        }
        if (newLetterIds.Count == 0)
        {
            return;
        }
        // A first word must include slot 112.
        if (firstWord)
        {
            bool intersect = false;
            foreach (int i in newLetterIds)
            {
                if (i == 112)
                {
                    intersect = true;
                }
            }
            if (!intersect)
            {
                errorCode = 2;
                letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
                return;
            }
        }
        // For example, one tile on 112 with no neighbours first gets code 1 in the loop, then code
        // 12 here.
        if (newLetterIds.Count == 1 && firstWord)
        {
            errorCode = 12;
            letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
            return;
        }
        // Stops here if any placement error was set above.
        if (errorCode != 0)
        {
            return;
        }
        int firstRow = 0;
        int firstColumn = 0;
        horizontal = false;
        vertical = false;
        // The first new tile sets the reference row and column. Each later tile in the same row
        // makes the move horizontal, in the same column makes it vertical, and anything else, or a
        // change of direction, gives code 3.
        foreach (int i in newLetterIds)
        {
            // Row and column are 1-based here. For example, i = 112 gives row 8, column 8, and i =
            // 14 gives row 1, column 15, because 15 % 15 is 0.
            int curRow = i / 15 + 1;
            int curColumn = ((i + 1) % 15 != 0) ? (i + 1) % 15 : 15;
            if (firstRow == 0 && firstColumn == 0)
            {
                firstRow = curRow;
                firstColumn = curColumn;
            }
            else if (curRow == firstRow && vertical == false)
            {
                horizontal = true;
            }
            else if (curColumn == firstColumn && horizontal == false)
            {
                vertical = true;
            }
            else
            {
                errorCode = 3;
                letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
                return;
            }
        }
        // Walks from the first to the last new tile (step 1 or 15), and any free slot between them
        // gives code 4. Old tiles may fill the gaps; for example, new tiles on 110 and 112 pass
        // when 111 holds an old tile.
        int firstNew = newLetterIds[0];
        if (horizontal)
        {
            for (int i = firstNew; i < newLetterIds[newLetterIds.Count - 1]; i++)
            {
                if (BoardSlots[i].GetComponent<BoardSlot>().free)
                {
                    errorCode = 4;
                    letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
                    return;
                }
            }
        }
        else if (vertical)
        {
            for (int i = firstNew; i < newLetterIds[newLetterIds.Count - 1]; i += 15)
            {
                if (BoardSlots[i].GetComponent<BoardSlot>().free)
                {
                    errorCode = 4;
                    letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
                    return;
                }
            }
        }
        // After the first word, at least one new tile has to touch a completed tile, or code 5 is
        // set.
        bool isConnectedToOld = false;
        foreach (int i in newLetterIds)
        {
            if (CheckIfNewTileConnectsOld(i))
            {
                isConnectedToOld = true;
            }
        }
        if (!isConnectedToOld && !firstWord)
        {
            errorCode = 5;
            letterLeftTxt.text = ShowErrorAlert(errorCode, string.Empty, false);
            return;
        }
        currentScore = 0;
        newWords.Clear();
        string tempText = string.Empty;
        // For each new tile, walks up to the top of its column run and left to the start of its
        // row run, then reads each full word from there. Words longer than one letter are added
        // and scored once per distinct spelling.
        foreach (int i in newLetterIds)
        {
            int id = i;
            // The walk stops at slot 0, at the board edge (GetAdjacentSlot returns null) or at a
            // free neighbour.
            while (id > 0)
            {
                GameObject topObj;
                topObj = GetAdjacentSlot(id, "top");
                if (!topObj || topObj.GetComponent<BoardSlot>().free)
                {
                    break;
                }
                id = id - 15;
            }
            if (VerticalWord(id).Length > 1 && !newWords.Contains(VerticalWord(id)))
            {
                newWords.Add(VerticalWord(id));
                currentScore += GetVerticalScore(id);
            }
            int id2 = i;
            while (id2 > 0)
            {
                GameObject leftObj;
                leftObj = GetAdjacentSlot(id2, "left");
                if (!leftObj || leftObj.GetComponent<BoardSlot>().free)
                {
                    break;
                }
                id2--;
            }
            if (HorizontalWord(id2).Length > 1 && !newWords.Contains(HorizontalWord(id2)))
            {
                newWords.Add(HorizontalWord(id2));
                currentScore += GetHorizontalScore(id2);
            }
        }
        foreach (string w in newWords)
        {
            tempText = tempText + w + ", ";
        }
        // Removes the trailing ", " left by the loop above.
        tempText = tempText.Remove(tempText.Length - 2);
        // Picks the word end recorded in this placement's direction. For a single tile, lastId
        // keeps what the last HorizontalWord call set: the right end of the tile's row run.
        if (vertical)
        {
            lastId = lastVId;
        }
        else if (horizontal)
        {
            lastId = lastHId;
        }
        string completedText = string.Empty;
        string completedWords = string.Empty;
        // For a single tile, two runs through lastId are compared: vWord is the row run to its
        // left (read again rightwards if only one letter long), and hWord is the column run above
        // it (read again downwards if only one letter long).
        if (newLetterIds.Count == 1)
        {
            int tempIdNew = lastId;
            string vWord = string.Empty;
            bool vNew = false;
            // For example, a new T on 113 next to an old A on 112 gives lastId 113, and this loop
            // reads 113 then 112, giving "AT".
            while (tempIdNew / 15 == lastId / 15)
            {
                if (tempIdNew < 0 || tempIdNew >= BoardSlots.Count)
                {
                    break;
                }
                if (BoardSlots[tempIdNew].GetComponent<BoardSlot>().free)
                {
                    break;
                }
                if (newLetterIds.Contains(tempIdNew) == true)
                {
                    vNew = true;
                }
                vWord = BoardSlots[tempIdNew].GetComponentInChildren<BoardTile>().letter + vWord;
                if (tempIdNew % 15 == 0)
                {
                    break;
                }
                tempIdNew--;
            }
            tempIdNew = lastId;
            if (vWord.Length == 1)
            {
                vNew = false;
                vWord = string.Empty;
                while (tempIdNew % 15 <= 15)
                {
                    if (tempIdNew < 0 || tempIdNew >= BoardSlots.Count)
                    {
                        break;
                    }
                    if (BoardSlots[tempIdNew].GetComponent<BoardSlot>().free)
                    {
                        break;
                    }
                    if (newLetterIds.Contains(tempIdNew) == true)
                    {
                        vNew = true;
                    }
                    vWord += BoardSlots[tempIdNew].GetComponentInChildren<BoardTile>().letter;
                    if (tempIdNew % 15 == 0)
                    {
                        break;
                    }
                    tempIdNew++;
                }
            }
            string hWord = string.Empty;
            bool hNew = false;
            tempIdNew = lastId;
            while (tempIdNew / 15 >= 0)
            {
                if (tempIdNew < 0 || tempIdNew >= BoardSlots.Count)
                {
                    break;
                }
                if (BoardSlots[tempIdNew].GetComponent<BoardSlot>().free)
                {
                    break;
                }
                if (newLetterIds.Contains(tempIdNew) == true)
                {
                    hNew = true;
                }
                hWord = BoardSlots[tempIdNew].GetComponentInChildren<BoardTile>().letter + hWord;
                tempIdNew -= 15;
            }
            tempIdNew = lastId;
            if (hWord.Length == 1)
            {
                hNew = false;
                hWord = string.Empty;
                while (tempIdNew / 15 < 15)
                {
                    if (tempIdNew < 0 || tempIdNew >= BoardSlots.Count)
                    {
                        break;
                    }
                    if (BoardSlots[tempIdNew].GetComponent<BoardSlot>().free)
                    {
                        break;
                    }
                    if (newLetterIds.Contains(tempIdNew) == true)
                    {
                        hNew = true;
                    }
                    hWord += BoardSlots[tempIdNew].GetComponentInChildren<BoardTile>().letter;
                    tempIdNew += 15;
                }
            }
            // The row run is shown when it is longer and holds the new tile, or when the column
            // run has no new tile. In the example, "AT" (length 2, new) beats "T".
            if ((vWord.Length > hWord.Length && vNew != false) || hNew == false)
            {
                completedText = vWord;
            }
            else
            {
                completedText = hWord;
            }
        }
        else if (horizontal)
        {
            // For a horizontal placement, reads leftwards from lastId within the same row until a
            // free slot, giving the whole word in reading order.
            for (int i = lastId, j = lastId / 15; j == i / 15 && i >= 0; i--)
            {
                if (BoardSlots[i].GetComponent<BoardSlot>().free)
                {
                    break;
                }
                completedText = BoardSlots[i].GetComponentInChildren<BoardTile>().letter + completedText;
            }
        }
        else
        {
            // For a vertical placement, reads upwards from lastId until a free slot or the top
            // edge.
            for (int i = lastId; i / 15 >= 0; i -= 15)
            {
                if (i < 0 || i >= BoardSlots.Count)
                {
                    break;
                }
                if (BoardSlots[i].GetComponent<BoardSlot>().free)
                {
                    break;
                }
                completedText = BoardSlots[i].GetComponentInChildren<BoardTile>().letter + completedText;
            }
        }
        // Using all seven rack tiles adds 35. For example, a 60-point play becomes 95.
        if (newLetterIds.Count == 7)
        {
            currentScore += 35;
        }
        preApplyInfo = "Play " + tempText + " for " + currentScore + " points?";

        letterLeftTxt.text = "Play<color=#00a004ff> " + completedText.Trim() + "</color> for " + currentScore + " points";

        // When the local player moved last, the placement being checked is a staged bot word, so
        // the hint shows the letters-left count instead of a play offer.
        if(currentGame.LastPlayedBy == User.RefId)
            letterLeftTxt.text = Alphabet.data.LettersFeed.Count + " letters left  ";


        // The new score block sits at the lower right of the word-end slot, at z -2 so it is drawn
        // in front. If it lands exactly on the old block, the old one is hidden.
        newScoreBlock.SetActive(true);
        newScoreBlock.GetComponent<SpriteRenderer>().color = Color.black;
        newScoreBlock.transform.position = BoardSlots[lastId].transform.position + new Vector3(0.5f, -0.5f, -2f);
        newScoreBlock.GetComponentInChildren<TextMesh>().text = currentScore.ToString();
        newScoreBlock.GetComponent<Transformer>().ScaleImpulse(new Vector3(0.6f, 0.6f, 1f), 0.15f);
        if (newScoreBlock.transform.position.x == oldScoreBlock.transform.position.x
            && newScoreBlock.transform.position.y == oldScoreBlock.transform.position.y)
        {
            oldScoreBlock.SetActive(false);
        }
        // Play is enabled only for valid words. In the first two moves of tutorial game 1, only
        // the tutorial's own words "FIRST" and "TRIPLE" enable it.
        isValidWord = CheckForValidWord();
        if (isValidWord && (!(FTUE.FtueStarted && FTUE.GameIndex == 1 && FTUE.MoveIndex < 3) || completedText == "FIRST" || completedText == "TRIPLE"))
        {
            EnablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Looks up the pending words and decides whether the move may be applied. It returns false
    /// when errorCode is set, from here or from the last PreApply, and true otherwise.
    /// </summary>
    public bool CheckForValidWord()
    {
        Debug.Log("Checking for valid word");
        info = string.Empty;
        // Code 7 applies only when no other error explains why there are no words.
        if (newWords.Count == 0 && errorCode == 0)
        {
            errorCode = 7;
        }
        newWords = newWords.Distinct().ToList();
        // info starts with "\r", and each unknown word is followed by ", ". For example, "\rQZX, "
        // leads to code 8.
        if (dictChecking)
        {
            info += "\r";
            foreach (string w in newWords)
            {
                if (wordIndexDictMap != null && !CheckIfWordExists(w))
                {
                    info = info + w + ", ";
                    errorCode = 8;
                }
            }
        }
        // On the bot's turn during a bot move, a failed check removes the staged tiles and passes
        // instead of showing the error.
        if (errorCode != 0)
        {
            if (botMoveInProgress && currentGame.Bot && currentGame.LastPlayedBy == User.RefId)
            {
                ResetBotMove();
            }
            else
            {
                letterLeftTxt.text = ShowErrorAlert(errorCode, info, false);
            }
            return false;
        }
        // Accepted words are added to addedWords.
        foreach (string w in newWords)
        {
            addedWords.Add(w);
        }
        return true;
    }

    /// <summary>
    /// Commits the pending placement: checks connectivity and words, marks the new tiles completed,
    /// counts bonus squares, refills the rack, updates scores and passes the move to
    /// currentGame.PlayTurn.
    /// </summary>
    public void ApplyTurn()
    {
        // Without a connection, only games against the exact "%BOT%" Player2 may go on.
        if (!UIController.instance.CheckForInternet() && currentGame.Player2RefId != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        // PreApply's errorCode carries into this call, so placement errors also stop here and are
        // shown as an alert.
        if (!CheckForValidWord())
        {
            Debug.Log("Returnig as no valid word is formed");
            ShowErrorAlert(errorCode, info);
            return;
        }
        // The two header panels are swapped so the header flips to the other player.
        if (simplePlayerScorePanel.activeSelf)
        {
            simplePlayerScorePanel.SetActive(false);
            flipPlayerScorePanel.SetActive(true);
        }
        else
        {
            simplePlayerScorePanel.SetActive(true);
            flipPlayerScorePanel.SetActive(false);
        }
        // Bonus counters and lettersUsed start again from zero for this move and are filled in the
        // loop below.
        currentGame.dl = currentGame.dw = currentGame.tl = currentGame.tw = 0;
        currentGame.lettersUsed = string.Empty;
        currentGame.ResetTileColor();
        // The word-end anchor is appended before the ids are stored, so NewLetterIds ends with it,
        // which SwapScoreBlock and ColorLastWordPlayed rely on.
        newLetterIds.Add(lastId);
        currentGame.NewLetterIds = newLetterIds.ToArray();
        newScoreBlock.SetActive(false);
        // The block that showed the pending score becomes the last-move marker, and the old one is
        // reused for the next placement.
        SwapScoreBlock();
        int i = 0;
        // Each new tile except the trailing anchor is committed and counted. A letterFactor above
        // 2 counts as triple letter and above 1 as double letter; the same thresholds apply to
        // wordFactor.
        foreach (int x in newLetterIds)
        {
            if (i == newLetterIds.Count - 1)
            {
                break;
            }
            BoardSlot slot = BoardSlots[x].GetComponent<BoardSlot>();
            slot.completed = true;
            BoardTile tile = BoardSlots[x].GetComponentInChildren<BoardTile>();
            tile.completed = true;
            currentGame.UpdateJokerStatus(slot.X, slot.Y, tile.isJoker);
            currentGame.lettersUsed += tile.letter;
            if (slot.letterFactor > 2.0f)
            {
                currentGame.tl++;
            }
            else if (slot.letterFactor > 1.0f)
            {
                currentGame.dl++;
            }
            if (slot.wordFactor > 2.0f)
            {
                currentGame.tw++;
            }
            else if (slot.wordFactor > 1.0f)
            {
                currentGame.dw++;
            }
            i++;
        }
        // The coroutine gets its own copy of the ids, because newLetterIds is cleared by the next
        // PreApply while the animation is still running.
        List<int> tempIds = new List<int>(newLetterIds);
        StartCoroutine(PlayAnimation(tempIds));

        foreach (GameObject ui in boardTilesMatters)
        {
            ui.GetComponent<Transformer>().ScaleImpulse(new Vector3(1.2f, 1.2f, 1f), 0.125f);
        }

        // Tutorial moves get a fixed rack. Each tile still in the rack keeps its letter and uses
        // up its position in the string, and each placed tile gets the letter at its own position.
        // For example, with "ITRIPLE" and tile 0 still in the rack, tile 1 gets "T".
        if (FTUE.Ftue && FTUE.GameIndex == 1 && FTUE.MoveIndex == 1)
        {
            currentGame.Rack = "ITRIPLE";
            int rackIndex = 0;
            foreach (GameObject uiTile in UITiles)
            {

                UITile tileComp = uiTile.GetComponent<UITile>();
                if (rackIndex < currentGame.Rack.Length)
                {
                    if (uiTile.activeSelf)
                    {
                        rackIndex++;
                        continue;
                    }
                    uiTile.SetActive(true);
                    tileComp.LoadLetterFromRackInfo(currentGame.Rack.Substring(rackIndex, 1));
                    tileComp.GoToFreeSlot();
                    rackIndex++;
                }
                else
                {
                    uiTile.GetComponent<UITile>().finished = true;
                    uiTile.SetActive(false);
                }
                uiTile.transform.localPosition = new Vector3(uiTile.transform.localPosition.x, uiTile.transform.localPosition.y, 0f);
            }
        }
        else if (FTUE.Ftue && FTUE.GameIndex == 1 && FTUE.MoveIndex == 2)
        {
            currentGame.Rack = "ILUARTE";
            int rackIndex = 0;
            foreach (GameObject uiTile in UITiles)
            {
                UITile tileComp = uiTile.GetComponent<UITile>();
                if (rackIndex < currentGame.Rack.Length)
                {
                    if (uiTile.activeSelf)
                    {
                        rackIndex++;
                        continue;
                    }
                    uiTile.SetActive(true);
                    tileComp.LoadLetterFromRackInfo(currentGame.Rack.Substring(rackIndex, 1));
                    tileComp.GoToFreeSlot();
                    rackIndex++;
                }
                else
                {
                    uiTile.GetComponent<UITile>().finished = true;
                    uiTile.SetActive(false);
                }
                uiTile.transform.localPosition = new Vector3(uiTile.transform.localPosition.x, uiTile.transform.localPosition.y, 0f);
            }
        }
        else
        {
            // Outside the tutorial, each tile that was placed on the board is shown again in the
            // rack and rebuilt through ReCreateTile.
            foreach (GameObject uiTile in UITiles)
            {
                if (!uiTile.activeInHierarchy)
                {
                    uiTile.SetActive(true);
                    UITile tileComp = uiTile.GetComponent<UITile>();
                    tileComp.letterString.enabled = true;
                    tileComp.letterScore.enabled = true;
                    tileComp.ReCreateTile();
                    tileComp.GetComponent<Transformer>().Scale(new Vector3(0.95f, 0.95f, 0f), 0.1f);
                    tileComp.transform.localPosition = new Vector3(tileComp.transform.localPosition.x, tileComp.transform.localPosition.y, 0f);
                }
            }
        }
        // Adds the count and letter scores of the tiles still in the rack to the running totals.
        foreach (GameObject uiTile in UITiles)
        {
            if (uiTile.activeInHierarchy)
            {
                tilesLeft++;
                tilesLeftScore += GetTilesLeftScore(uiTile);
            }
        }
        // If the local player moved last, this move is the bot's, so it goes to the opponent's
        // label. Otherwise it is added to playerScore, and the stored highest score is raised when
        // passed.
        if (currentGame.Bot && currentGame.LastPlayedBy == User.RefId)
        {
            int temp = Convert.ToInt32(opponentScore.text) + currentScore;
            flipP2Text.text = opponentScore.text = temp.ToString();
        }
        else
        {
            playerScore += currentScore;
            if (playerScore > Game.HighestScore)
            {
                Game.HighestScore = playerScore;
                Debug.Log("Will now update the highest Score" + Game.HighestScore);
            }
            else
            {
                Debug.Log("Will not update the highest score" + Game.HighestScore);
            }
        }
        // SwitchPlayer runs 0.35 seconds later, after the tile animation has started.
        UpdateTxts();
        Invoke("SwitchPlayer", 0.35f);
        // A normal move passes 0; pass and swap pass Util.PASS_MOVE_CODE and Util.SWAP_MOVE_CODE
        // instead.
        currentGame.PlayTurn(0);
        SoundController.data.playApply();
    }

    /// <summary>
    /// Starts each new tile's animation 0.05 seconds after the previous one, skipping the trailing
    /// anchor id.
    /// </summary>
    IEnumerator PlayAnimation(List<int> letterIds)
    {
        int count = 0;
        foreach (int ix in letterIds)
        {
            if( count == letterIds.Count - 1)
            {
                break;
            }
            BoardTile tile = BoardSlots[ix].GetComponentInChildren<BoardTile>();
            tile.GetComponent<Animator>().enabled = true;
            count++;
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Scores from 31 to 49 show the thirty-plus popup and 50 or more the fifty-plus one. A score
    /// of exactly 30 shows neither.
    /// </summary>
    void CheckForScorePopupAnim(int score)
    {
        if (score > 30 && score <= 49)
        {
            thirtyPlusPopUp.SetActive(true);
        }
        else if (score >= 50)
        {
            fiftyPlusPopUp.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps the newScoreBlock and oldScoreBlock references and puts the old block on the slot of
    /// the last entry of NewLetterIds, so NewLetterIds has to be set before this runs.
    /// </summary>
    void SwapScoreBlock()
    {
        GameObject temp = newScoreBlock;
        int tempIndex = currentGame.NewLetterIds[currentGame.NewLetterIds.Length - 1];
        Debug.Log(tempIndex);
        BoardTile tempTile = BoardSlots[tempIndex].GetComponentInChildren<BoardTile>();
        Debug.Log(tempTile);
        newScoreBlock = oldScoreBlock;
        oldScoreBlock = temp;
        oldScoreBlock.SetActive(true);
        oldScoreBlock.transform.localPosition = tempTile.transform.position + new Vector3(0.5f, -0.5f, -2f);
        oldScoreBlock.GetComponent<SpriteRenderer>().color = Constants.COLOR_OLD_SCORE_BLOCK;
    }

    /// <summary>
    /// Letter score of the letter shown on a rack tile.
    /// </summary>
    int GetTilesLeftScore(GameObject uiTile)
    {
        return Alphabet.data.GetLetterScore(uiTile.GetComponent<UITile>().letterString.text + string.Empty);
    }

    /// <summary>
    /// Fills the game-over panel by fixed child indices, with the local player always in the first
    /// name, score and picture positions, then logs the outcome.
    /// </summary>
    public void ShowGameOverScreen()
    {
        gameOverScreen.SetActive(true);        
        if (gameOverScreen.activeSelf)
        {
            // Listeners are removed before one is added, so reopening the screen does not stack
            // rematch handlers.
            rematchButton.GetComponent<Button>().onClick.RemoveAllListeners();
            rematchButton.GetComponent<Button>().onClick.AddListener(() => UIController.instance.RematchButtonClicked(currentGame));
            gameOverScreen.transform.GetChild(0).GetChild(12).GetComponent<Text>().text = GetGameStatus(currentGame);
            Debug.Log("Game status is: " + GetGameStatus(currentGame));
            if (User.RefId == currentGame.Player1RefId)
            {
                StartCoroutine(gameOverScreen.transform.GetChild(0).GetChild(10).GetChild(0).GetChild(0).GetComponent<LoadImage>().LoadUserData(currentGame.Player1Info["fid"], currentGame.Player1Info["nm"]));
                StartCoroutine(gameOverScreen.transform.GetChild(0).GetChild(11).GetChild(0).GetChild(0).GetComponent<LoadImage>().LoadUserData(currentGame.Player2Info["fid"], currentGame.Player2Info["nm"]));
                gameOverScreen.transform.GetChild(0).GetChild(4).GetComponent<Text>().text = currentGame.Player1Info["nm"];
                gameOverScreen.transform.GetChild(0).GetChild(6).GetComponent<Text>().text = currentGame.Player2Info["nm"];
                gameOverScreen.transform.GetChild(0).GetChild(5).GetComponent<Text>().text = currentGame.Player1Info["sc"];
                gameOverScreen.transform.GetChild(0).GetChild(7).GetComponent<Text>().text = currentGame.Player2Info["sc"];
            }
            else
            {
                StartCoroutine(gameOverScreen.transform.GetChild(0).GetChild(10).GetChild(0).GetChild(0).GetComponent<LoadImage>().LoadUserData(currentGame.Player2Info["fid"], currentGame.Player2Info["nm"]));
                StartCoroutine(gameOverScreen.transform.GetChild(0).GetChild(11).GetChild(0).GetChild(0).GetComponent<LoadImage>().LoadUserData(currentGame.Player1Info["fid"], currentGame.Player1Info["nm"]));
                gameOverScreen.transform.GetChild(0).GetChild(4).GetComponent<Text>().text = currentGame.Player2Info["nm"];
                gameOverScreen.transform.GetChild(0).GetChild(6).GetComponent<Text>().text = currentGame.Player1Info["nm"];
                gameOverScreen.transform.GetChild(0).GetChild(5).GetComponent<Text>().text = currentGame.Player2Info["sc"];
                gameOverScreen.transform.GetChild(0).GetChild(7).GetComponent<Text>().text = currentGame.Player1Info["sc"];
            }
        }
        string gameStatus = GetGameStatus(currentGame);

        // Won and lost each log a dialog view and a game-end event; a resignation logs only the
        // dialog view.
        if (gameStatus.Contains("WON"))
        {
            Track.TrackCounter("dialog", currentGame.GameId, string.Empty, "game_over", "view", "puzzle");
            Track.TrackCounter("game", currentGame.GameId, "end", Friends.typeOfFriend(currentGame.GetOpponentRefId()), "finish", "won", currentGame.GetOpponentRefId());
        }
        else if (gameStatus.Contains("LOST"))
        {
            Track.TrackCounter("dialog", currentGame.GameId, string.Empty, "game_over", "view", "puzzle");
            Track.TrackCounter("game", currentGame.GameId, "end", Friends.typeOfFriend(currentGame.GetOpponentRefId()), "finish", "lost", currentGame.GetOpponentRefId());
        }
        else if (gameStatus.Contains("RESIGNED"))
        {
            Track.TrackCounter("dialog", currentGame.GameId, string.Empty, "game_over", "view", "puzzle");
        }
    }

    /// <summary>
    /// Turns GameStatus into text for the local player. Status values are kept from Player1's view,
    /// so for Player2 each one is mirrored; for example, WIN_STATE reads "YOU LOST". Any other
    /// value gives an empty string.
    /// </summary>
    string GetGameStatus(MultiPlayerGame obj)
    {
        if (User.RefId == obj.Player1RefId)
        {
            int tempInt = obj.GameStatus;
            switch (tempInt)
            {
                case Util.NOT_INITIALIZED_STATE_1:
                    return "YOU DECLINED";
                case Util.NOT_INITIALIZED_STATE_2:
                    return "THEY DECLINED";
                case Util.WIN_STATE:
                    return "YOU WON";
                case Util.LOSS_STATE:
                    return "YOU LOST";
                case Util.RESIGN_STATE_1:
                    return "YOU RESIGNED";
                case Util.RESIGN_STATE_2:
                    return "THEY RESIGNED";
                case Util.DRAW_STATE:
                    return "IT'S A DRAW";
            }
        }
        else
        {
            int tempInt = obj.GameStatus;
            Debug.Log("Inside gr panel maker2" + tempInt);
            switch (tempInt)
            {
                case Util.NOT_INITIALIZED_STATE_1:
                    return "THEY DECLINED";
                case Util.NOT_INITIALIZED_STATE_2:
                    return "YOU DECLINED";
                case Util.WIN_STATE:
                    return "YOU LOST";
                case Util.LOSS_STATE:
                    return "YOU WON";
                case Util.RESIGN_STATE_1:
                    return "THEY RESIGNED";
                case Util.RESIGN_STATE_2:
                    return "YOU RESIGNED";
                case Util.DRAW_STATE:
                    return "IT'S A DRAW";
            }
        }
        return string.Empty;
    }

    public void CloseButtonPressed()
    {
        gameOverScreen.SetActive(false);
        Track.TrackCounter("dialog", currentGame.GameId, "", "game_over", "close");
    }

    /// <summary>
    /// Play button handler. It applies the move directly, and no confirmation dialog is shown in
    /// its code.
    /// </summary>
    public void ShowApplyConfirmDialog()
    {
        if (!UIController.instance.CheckForInternet() && currentGame.GetOpponentRefId() != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        // In the tutorial, Play works only once the scripted tile has reached FTUE.BoardIdEnd.
        if (FTUE.Ftue && !MpGameList.instance.ftueRandomClicked && FTUE.boardId != FTUE.BoardIdEnd)
        {
            return;
        }
        // Tutorial moves are applied here and return early, so they never count toward the login
        // popup.
        if (FTUE.FtueStarted && FTUE.boardId == FTUE.BoardIdEnd)
        {
            if (FTUE.GameIndex == 1)
            {
                if (FTUE.MoveIndex == 1)
                {
                    Track.TrackCounter("ftue", "ftue_2", "play");
                }
                else if (FTUE.MoveIndex == 2)
                {
                    Library.FirebaseEvents.FireFirebaseEvent("second_move");
                    Track.TrackCounter("ftue", "ftue_5", "play");
                }
            }
            else if (FTUE.GameIndex == 2)
            {
                Track.TrackCounter("ftue", "ftue_9", "play");
            }
            ApplyTurn();
            if (FTUE.GameIndex == 1 && FTUE.MoveIndex == 1)
            {
                FTUE.instance.screens[FTUE.ScreenIndex].SetActive(false);
                FTUE.instance.ftueHandClickObject.SetActive(false);
            }

            FTUE.instance.ftueLetterTile.transform.SetAsLastSibling();
            return;
        }
        // After a normal move, the popup move counter is raised, and the popup check runs only for
        // users who are not logged in and have the "first_initiate_id" key stored.
        ApplyTurn();
        Game.FbPopupMoveIndex++;
        if (!Util.IsFbLoggedIn() && PlayerPrefs.HasKey("first_initiate_id"))
        {
            FbLoginPopup.checkAndShowFbPopup();
        }
    }

    /// <summary>
    /// True when any of the four neighbours is occupied, whether by an old or a new tile.
    /// </summary>
    bool CheckIfNewTileConnected(int tileId)
    {
        GameObject imdObj;
        imdObj = GetAdjacentSlot(tileId, "top");
        if (imdObj != null)
        {
            if (!imdObj.GetComponent<BoardSlot>().free)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "right");
        if (imdObj != null)
        {
            if (!imdObj.GetComponent<BoardSlot>().free)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "bottom");
        if (imdObj != null)
        {
            if (!imdObj.GetComponent<BoardSlot>().free)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "left");
        if (imdObj != null)
        {
            if (!imdObj.GetComponent<BoardSlot>().free)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only when a neighbour is a completed tile, which is how PreApply ties a move to the
    /// words already on the board.
    /// </summary>
    bool CheckIfNewTileConnectsOld(int tileId)
    {
        GameObject imdObj;
        imdObj = GetAdjacentSlot(tileId, "top");
        if (imdObj != null)
        {
            if (imdObj.GetComponent<BoardSlot>().completed)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "right");
        if (imdObj != null)
        {
            if (imdObj.GetComponent<BoardSlot>().completed)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "bottom");
        if (imdObj != null)
        {
            if (imdObj.GetComponent<BoardSlot>().completed)
            {
                return true;
            }
        }
        imdObj = GetAdjacentSlot(tileId, "left");
        if (imdObj != null)
        {
            if (imdObj.GetComponent<BoardSlot>().completed)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the neighbouring slot, or null past an edge. For example, tile 14 has no right
    /// neighbour because 15 % 15 == 0, tile 15 has no left one because 15 % 15 == 0, tile 3 has no
    /// top one, and tile 214 has no bottom one because 229 &gt; 224.
    /// </summary>
    public GameObject GetAdjacentSlot(int tileId, string pos)
    {
        switch (pos)
        {
            case "top":
                int topId = tileId - 15;
                if (topId + 1 > 0)
                {
                    return BoardSlots[topId];
                }
                break;
            case "right":
                int rightId = tileId + 1;
                if (rightId % 15 != 0)
                {
                    return BoardSlots[rightId];
                }
                break;
            case "bottom":
                int bottomId = tileId + 15;
                if (bottomId + 1 < 226)
                {
                    return BoardSlots[bottomId];
                }
                break;
            case "left":
                int leftId = tileId - 1;
                if ((leftId + 1) % 15 != 0)
                {
                    return BoardSlots[leftId];
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// Reads letters from firstId downwards until a free slot or the bottom row. As a side effect
    /// it notes in lastVId (and, when stopped by a free slot, in lastId) the index where the word
    /// ends.
    /// </summary>
    public string VerticalWord(int firstId)
    {
        string word = string.Empty;
        for (int i = firstId; i < 225; i += 15)
        {
            if (BoardSlots[i] && !BoardSlots[i].GetComponent<BoardSlot>().free &&
                BoardSlots[i].GetComponentInChildren<BoardTile>() != null)
            {
                word += BoardSlots[i].GetComponentInChildren<BoardTile>().letter;
                // Reaching the bottom row ends the word at i itself.
                if (i + 15 > 224)
                {
                    if (vertical && !horizontal && !verticalList.Contains(word))
                    {
                        verticalList.Add(word);
                        lastVId = i;
                    }
                    return word;
                }
            }
            else
            {
                // lastVId is set on both branches; the list only stops the same word being added
                // twice for vertical placements.
                if (vertical && !horizontal && !verticalList.Contains(word))
                {
                    verticalList.Add(word);
                    lastVId = i - 15;
                }
                else
                {
                    lastVId = i - 15;
                }
                lastId = i - 15;
                return word;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Row version of VerticalWord. The word ends at the right edge, where (i + 1) % 15 == 0, or
    /// before the first free slot, and lastHId and lastId are updated the same way.
    /// </summary>
    public string HorizontalWord(int firstId)
    {
        string word = string.Empty;
        for (int i = firstId; i < 225; i++)
        {
            if (BoardSlots[i] && !BoardSlots[i].GetComponent<BoardSlot>().free &&
                BoardSlots[i].GetComponentInChildren<BoardTile>() != null)
            {
                word += BoardSlots[i].GetComponentInChildren<BoardTile>().letter;
                if ((i + 1) % 15 == 0)
                {
                    if (horizontal && !vertical && !horizontalList.Contains(word))
                    {
                        horizontalList.Add(word);
                        lastHId = i;
                    }
                    else
                    {
                        lastId = i;
                    }
                    return word;
                }
            }
            else
            {
                if (horizontal && !vertical && !horizontalList.Contains(word))
                {
                    horizontalList.Add(word);
                    lastHId = i - 1;
                }
                lastId = i - 1;
                return word;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Scores the column word that starts at firstId. New tiles get their slot's letter factor and
    /// collect its word factor; old tiles count at face value. For example, new A(1) on double
    /// letter, new B(4) on double word and old C(3) give (2 + 4 + 3) × 2 = 18.
    /// </summary>
    public int GetVerticalScore(int firstId)
    {
        int tempScore = 0;
        int tempMul = 1;
        for (int i = firstId; i < 225; i += 15)
        {
            BoardSlot slot = BoardSlots[i].GetComponent<BoardSlot>();
            if (BoardSlots[i] && !slot.free)
            {
                // Bonus squares only count under tiles placed in this move.
                if (!slot.completed)
                {
                    tempScore += BoardSlots[i].GetComponentInChildren<BoardTile>().score * (int)slot.letterFactor;
                    if ((int)slot.wordFactor > 1)
                    {
                        tempMul *= (int)slot.wordFactor;
                    }
                }
                else
                {
                    tempScore += BoardSlots[i].GetComponentInChildren<BoardTile>().score;
                }
                if (i + 15 > 224)
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }
        return tempScore * tempMul;
    }

    /// <summary>
    /// Row version of GetVerticalScore, stopping at a free slot or the right edge.
    /// </summary>
    public int GetHorizontalScore(int firstId)
    {
        int tempScore = 0;
        int tempMul = 1;
        for (int i = firstId; i < 225; i++)
        {
            BoardSlot slot = BoardSlots[i].GetComponent<BoardSlot>();
            if (!BoardSlots[i].GetComponent<BoardSlot>().free)
            {
                if (!slot.completed)
                {
                    tempScore += BoardSlots[i].GetComponentInChildren<BoardTile>().score * (int)slot.letterFactor;
                    if ((int)BoardSlots[i].GetComponent<BoardSlot>().wordFactor > 1)
                    {
                        tempMul *= (int)BoardSlots[i].GetComponent<BoardSlot>().wordFactor;
                    }
                }
                else
                {
                    tempScore += BoardSlots[i].GetComponentInChildren<BoardTile>().score;
                }
                if ((i + 1) % 15 == 0)
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }
        return tempScore * tempMul;
    }

    /// <summary>
    /// Greys the Play button. With show = true the Button stays enabled, so taps still reach its
    /// handler while it looks disabled.
    /// </summary>
    public void DisablePlayButton(GameObject obj, bool show = false)
    {
        obj.GetComponent<Image>().color = Constants.COLOR_BUTTON_DISABLED;
        playButton.transform.GetChild(1).GetComponent<Text>().color = Constants.COLOR_BUTTON_DISABLED;
        playButton.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_DISABLED;
        if (show)
        {
            playButton.GetComponent<Button>().enabled = true;
        }
        else
        {
            playButton.GetComponent<Button>().enabled = false;
        }
    }

    /// <summary>
    /// Restores the Play colours and makes the button clickable.
    /// </summary>
    public void EnablePlayButton(GameObject obj)
    {
        obj.GetComponent<Image>().color = Constants.COLOR_BUTTON_ENABLED;
        playButton.transform.GetChild(1).GetComponent<Text>().color = Constants.COLOR_BUTTON_ENABLED;
        playButton.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_ENABLED;
        playButton.GetComponent<Button>().enabled = true;
    }

    public void DisableNewGame()
    {
        newGameButton.transform.GetChild(1).GetComponent<Text>().color = Constants.COLOR_BUTTON_DISABLED;
        newGameButton.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_DISABLED;
    }

    public void EnableNewGame()
    {
        newGameButton.transform.GetChild(1).GetComponent<Text>().color = Constants.COLOR_BUTTON_ENABLED;
        newGameButton.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_ENABLED;
    }

    /// <summary>
    /// Maps an error code to a headline and a short hint, and returns the hint. With show = false
    /// (PreApply's use) it only returns the hint and unpauses; with show = true it opens the alert
    /// and pauses the board.
    /// </summary>
    public string ShowErrorAlert (int code, string info, bool show = true) {
        Debug.Log ("Popup Called" + code + " ** " + info);
        centreGridIcon.SetActive(false);
        if (confirmationDialog.activeSelf) {
			confirmationDialog.SetActive (false);
		}
		string tempText = string.Empty;
		string context = string.Empty;
		// Stored for CloseErrorAlert, which keeps the hint line unchanged after a non-zero code.
		lastErrorCode = code;
		string tracker = string.Empty;
		switch (code) {
		case 1:
			tempText = "TILES SHOULD BE CONNECTED!";
			context = "New tiles need to touch old tiles";
			tracker = "tiles_touch_oldtile";
			break;
		case 2:
			tempText = "FIRST WORD SHOULD INTERSECT CENTER TILE!";
			context = "Center tile needs to be occupied";
			tracker = "center_occupy";
			break;
		case 3:
			tempText = "TILES SHOULD BE IN 1 LINE!";
			context = "Tiles need to be in straight line";
			tracker = "tiles_straight";
			break;
		case 4:
			tempText = "TILES SHOULD NOT HAVE SPACES!";
			context = "Tiles should not have spaces";
			tracker = "tiles_no_space";
			break;
		case 5:
			tempText = " NO CONNECTION WITH OLD TILES!";
			context = "New tiles need to touch old tiles";
			tracker = "tiles_touch_oldtile";
			break;
		case 6:
			tempText = "NOT ENOUGH FREE TILES";
			context = "Not enough free tiles";
			tracker = "tiles_not_enough_free";
			break;
		case 7:
			tempText = "YOU NEED TO PLACE TILES FIRST!";
			context = Alphabet.data.LettersFeed.Count+ " letters left  ";
			tracker = "tiles_place_tile_first";
			break;
		case 8:
			// Removes the trailing ", " of info from the headline.
			tempText = "INCORRECT WORDS: " + info;
			tempText = tempText.Remove (tempText.Length - 2);

			// The entry before last of the split holds the last unknown word. For example, "\rQZX,
			// " splits into "\rQZX" and " ", and Trim removes the "\r".
			string[] tempArray = info.Split (','); 
			Debug.Log("info: "+info);
			context = "<color=#ff3600ff>" + tempArray[tempArray.Length - 2].Trim () + "</color> is not a valid word";
			tracker = "tiles_incorrect";
			break;
		case 9:
			tempText = "ALREADY USED WORD: " + info;
			tracker = "tiles_already_used";
			break;
		case 10:
			tempText = "NOT YOUR TURN: " + info;
			tracker = "tiles_not_your_turn";
			break;
		case 11:
			tempText = "NO INTERNET CONNECTION DETECTED";
			tracker = "no_internet";
			break;
		case 12:
			tempText = "INVALID WORD: 1 LETTER WORD NOT ALLOWED";
			context = "One tile word not allowed";
			tracker = "tiles_one_letter";
			break;
		    case 13:
		        tempText = "Client and Server out of Sync. Refreshing the game";
                tracker = "tiles_client_server_sync";
		        break;
			}
		// When the local player moved last, the hint is always the letters-left count.
		if (currentGame.LastPlayedBy == User.RefId) {
			context = Alphabet.data.LettersFeed.Count + " letters left  ";
		}
		if (show) {
			ErrorAlert.SetActive (true);
			emptyPanel.SetActive (true);
			ErrorAlert.GetComponentInChildren<Text> ().text = tempText;
			DisablePlayButton (playButton.transform.GetChild (0).GetChild (0).gameObject);
            if (code == 11)
            {
                FirebaseEvents.FireFirebaseEvent("error_" + code);
            }
			paused = true;
		} else {
			paused = false;
			DisablePlayButton (playButton.transform.GetChild (0).GetChild (0).gameObject, true);
			Debug.Log ("PLay button will be visuallu disabled");
		}
		Debug.Log ("Context Text" + context + " ** " + errorCode);

		return  context;
	}

	/// <summary>
	/// Closes the alert, greys Play while leaving it clickable, and puts back the centre hint when
	/// the centre square is still empty.
	/// </summary>
	public void CloseErrorAlert () {
		DisablePlayButton (playButton.transform.GetChild (0).GetChild (0).gameObject, true);
		ErrorAlert.SetActive (false);
		emptyPanel.SetActive (false);
		if (BoardSlots[112].GetComponent<BoardSlot>().free)
        {
            BoardSlots[112].GetComponent<Animator>().enabled = true;
            letterLeftTxt.text = "Your first word must cover the center square";
            centreGridIcon.SetActive(true);
        }
        else
        {
            BoardSlots[112].GetComponent<Animator>().enabled = false;
            Debug.Log("Text will be : not centre");
            if (lastErrorCode != 0)
            {
                Debug.Log("Do not change text");
            }
            else
            {
                letterLeftTxt.text = Alphabet.data.LettersFeed.Count + " letters left  ";
            }
            centreGridIcon.SetActive(false);
        }
        paused = false;
    }

    /// <summary>
    /// Enters swap mode: pending tiles go back to the rack, turn and connection are checked, and
    /// dotted lines are shown over the rack while the board is paused.
    /// </summary>
    public void EnableSwapMode()
    {
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
        if (FTUE.Ftue && FTUE.GameIndex == 2 && FTUE.MoveIndex == 1 && FTUE.ScreenIndex < 8)
        {
            CancelLetters();
            PreApply();
            FTUE.instance.ShowNextFtueScreen();
            return;
        }

        // Pending tiles are recalled first, so the whole rack can be marked for swapping.
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        CancelLetters();
        if (!currentGame.CheckIfSelfTurn())
        {
            ShowErrorAlert(10, string.Empty);
            return;
        }
        if (!UIController.instance.CheckForInternet() && currentGame.GetOpponentRefId() != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        paused = true;
        swapMode = true;
        SwapBlock.SetActive(true);
        emptyPanel.SetActive(true);
        playButton.GetComponent<Button>().enabled = false;
        for (int i = 0; i < swapDottedLines.Length; i++)
        {
            swapDottedLines[i].SetActive(true);
            // The lines are placed from the uiTiles array, which is separate from the UITiles
            // list.
            swapDottedLines[i].transform.localPosition = new Vector3(2f, 420f, 0f) - uiTiles[i].transform.localPosition;
        }
    }

    /// <summary>
    /// Trades the tiles marked needSwap. Nothing marked just leaves swap mode; not the player's
    /// turn gives code 10, and more tiles than the feed holds gives code 6.
    /// </summary>
    public void ApplySwap()
    {
        List<GameObject> swapTiles = new List<GameObject>();
        List<string> currentLetters = new List<string>();
        string toAdd = string.Empty;
        foreach (GameObject uiTile in UITiles)
        {
            if (uiTile.GetComponent<UITile>().needSwap)
            {
                swapTiles.Add(uiTile);
                currentLetters.Add(uiTile.GetComponent<UITile>().letterString.text);
            }
        }
        if (swapTiles.Count == 0)
        {
            DisableSwapMode();
            return;
        }
        if (!currentGame.CheckIfSelfTurn())
        {
            DisableSwapMode();
            ShowErrorAlert(10, string.Empty);
            return;
        }
        if (swapTiles.Count > Alphabet.data.LettersFeed.Count)
        {
            DisableSwapMode();
            ShowErrorAlert(6, string.Empty);
            return;
        }
        // New letters are drawn before the old ones go back to the feed, so a tile cannot draw its
        // own letter again in this swap.
        foreach (GameObject tile in swapTiles)
        {
            UITile tempTile = tile.GetComponent<UITile>();
            tempTile.letterScore.enabled = true;
            tempTile.letterString.enabled = true;
            tempTile.GetNewLetter();
            toAdd += tempTile.letterString.text;
        }
        currentGame.lettersUsed = string.Empty;
        foreach (string letter in currentLetters)
        {
            Alphabet.data.LettersFeed.Add(letter);
            currentGame.lettersUsed += letter;
        }
        Track.TrackCounter("game", currentGame.GameId, "swap", currentGame.lettersUsed, toAdd, string.Empty, currentGame.GetOpponentRefId());
        currentScore = 0;
        if (simplePlayerScorePanel.activeSelf)
        {
            simplePlayerScorePanel.SetActive(false);
            flipPlayerScorePanel.SetActive(true);
        }
        else
        {
            simplePlayerScorePanel.SetActive(true);
            flipPlayerScorePanel.SetActive(false);
        }
        // Swap mode ends after 0.15 seconds and the turn display switches after 0.5 seconds.
        Invoke("DisableSwapMode", 0.15f);
        Invoke("SwitchPlayer", 0.5f);
        currentGame.ResetTileColor();
        // A swap leaves no last-word marker on the board.
        currentGame.NewLetterIds = null;
        currentGame.PlayTurn(Util.SWAP_MOVE_CODE);
        Game.FbPopupMoveIndex++;
        if (!Util.IsFbLoggedIn() && PlayerPrefs.HasKey("first_initiate_id"))
        {
            FbLoginPopup.checkAndShowFbPopup();
        }
     }

    /// <summary>
    /// Leaves swap mode, restores input and Play, hides the dotted lines and unmarks every tile.
    /// </summary>
    public void DisableSwapMode()
    {
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject, true);
        paused = false;
        swapMode = false;
        SwapBlock.SetActive(false);
        emptyPanel.SetActive(false);
        playButton.GetComponent<Button>().enabled = true;
        for (int i = 0; i < swapDottedLines.Length; i++)
        {
            swapDottedLines[i].SetActive(false);
        }
        foreach (GameObject uiTile in UITiles)
        {
            if (uiTile.GetComponent<UITile>().needSwap)
            {
                uiTile.GetComponent<UITile>().SetSwapState(false);
            }
        }
    }
    
    /// <summary>
    /// Shows the local score and the hint line. The centre hint appears only while the centre is
    /// empty, outside the tutorial, while the game runs and on the local player's own turn.
    /// </summary>
    private void UpdateTxts()
    {
        flipP1Text.text = currentPlayerScore.text = playerScore.ToString();
        if (BoardSlots[112].GetComponent<BoardSlot>().free &&!FTUE.FtueStarted && (!currentGame.GameOver) && (currentGame.LastPlayedBy != User.RefId))
        {
            letterLeftTxt.text = "Your first word must cover the center square";
            centreGridIcon.SetActive(true);
        }
        else
        {
            letterLeftTxt.text = Alphabet.data.LettersFeed.Count + " letters left  ";
            centreGridIcon.SetActive(false);

        }
    }

    /// <summary>
    /// Refreshes the board state after a move: re-evaluation, tutorial hint, then score and hint
    /// text. Other methods call it after a delay through Invoke.
    /// </summary>
    public void SwitchPlayer() {
        PreApply();
		CheckTextInFtue ();
		UpdateTxts ();
	}

	/// <summary>
	/// Passes the turn. Pending tiles are recalled first, then the tutorial, connection and turn
	/// checks run.
	/// </summary>
	public void SkipTurn () {
		CancelLetters ();
		if (FTUE.Ftue && FTUE.GameIndex == 2 && FTUE.MoveIndex == 1 && FTUE.ScreenIndex < 8) {
			PreApply ();
			FTUE.instance.ShowNextFtueScreen ();
			return;
		}
        if (!UIController.instance.CheckForInternet() && currentGame.GetOpponentRefId() != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        if (!currentGame.CheckIfSelfTurn())
        {
            ShowErrorAlert(10, string.Empty);
            return;
        }
        currentScore = 0;
        if (simplePlayerScorePanel.activeSelf)
        {
            simplePlayerScorePanel.SetActive(false);
            flipPlayerScorePanel.SetActive(true);
        }
        else
        {
            simplePlayerScorePanel.SetActive(true);
            flipPlayerScorePanel.SetActive(false);
        }
        Invoke("SwitchPlayer", 0.35f);
		currentGame.ResetTileColor ();
		currentGame.NewLetterIds = null;
		currentGame.PlayTurn (Util.PASS_MOVE_CODE);
        // A pass can end the game through the pass rule in CheckForPass, so it is checked straight
        // away.
        if (CheckForGameOver(currentGame))
        {
            Debug.Log("Game is Over Checked at Start..");
            GameOver(currentGame);
        }
    }

    /// <summary>
    /// Puts every rack letter back into the feed, then passes.
    /// </summary>
    public void GiveUp()
    {
        foreach(GameObject ui in UITiles)
        {
            Alphabet.data.LettersFeed.Add(ui.GetComponent<UITile>().letterString.text);
        }
        SkipTurn();
    }

    /// <summary>
    /// Pass button handler: after the tutorial, turn and connection checks, it asks for
    /// confirmation with the "SkipTurn" action.
    /// </summary>
    public void PassButtonClicked()
    {
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
        if (!currentGame.CheckIfSelfTurn())
        {
            ShowErrorAlert(10, string.Empty);
            return;
        }
        if (!UIController.instance.CheckForInternet() && currentGame.GetOpponentRefId() != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        ShowConfirmationDialog("SkipTurn");
    }

    /// <summary>
    /// Opens the yes/no dialog for confirmationID, closes the menu and pauses the board.
    /// ConfirmDialog carries out the stored action.
    /// </summary>
    public void ShowConfirmationDialog(string confirmationID)
    {
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            FTUE.instance.ftuePanelWithoutPlay.SetActive(true);
            FTUE.instance.ftuePanelWithPlay.SetActive(false);
        }
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        this.confirmationID = confirmationID;
        switch (confirmationID)
        {
            case "ApplyTurn":
                confirmationDialogTxt.text = preApplyInfo;
                confirmationDialogButtonText.text = "YES";
                break;
            case "SkipTurn":
                confirmationDialogTxt.text = "Would you like to pass your turn?";
                confirmationDialogButtonText.text = "YES";
                break;
            case "Resign":
                confirmationDialogTxt.text = "Would you like to resign the game?";
                confirmationDialogButtonText.text = "YES";
                Track.TrackCounter("dialog", currentGame.GameId, "", "resign", "view");
                break;
            default:
                break;
        }
        confirmationDialog.SetActive(true);
        emptyPanel.SetActive(true);
        switchMenu(false);
        paused = true;
        
    }

    /// <summary>
    /// Carries out the confirmed action. paused stays set while an error alert is open. A confirmed
    /// pass also counts toward the login popup.
    /// </summary>
    public void ConfirmDialog()
    {
        confirmationDialog.SetActive(false);
        emptyPanel.SetActive(false);
        if (ErrorAlert.activeSelf)
        {
            paused = true;
        }
        else
        {
            paused = false;
        }
        switch (confirmationID)
        {
            case "ApplyTurn":
                ApplyTurn();
                break;
            case "SkipTurn":
                SkipTurn();
                Game.FbPopupMoveIndex++;
                if (!Util.IsFbLoggedIn() && PlayerPrefs.HasKey("first_initiate_id"))
                {
                    FbLoginPopup.checkAndShowFbPopup();
                }
                break;
            case "Resign":
                ResignOptionSelected();
                break;
            default:
                break;
        }
        if (ErrorAlert.activeSelf)
        {
            DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        }
        else
        {
            EnablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        }

        // In the scripted tutorial the board stays paused after the move, as the line comments
        // below say.
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked)
        {
            FTUE.instance.ftueLetterTile.transform.SetAsLastSibling(); 
            FTUE.instance.ftueTile1.SetActive(false); // on making a move, hide the pointer finger on ftue
            FTUE.instance.ftueTile2.SetActive(false); // on making a move, hide the pointer finger on ftue
            paused = true; // while dialog is active, have the ftue paused.
        }
    }

    /// <summary>
    /// Closes every overlay (alert, swap mode, tile bag, More panel, joker picker, confirmation)
    /// and restores input. ResetData also calls it at every StartGame.
    /// </summary>
    public void CancelButtonClicked()
    {
        Debug.Log("Cancel button clickde");
        // Play is disabled before the tutorial check, so in the first two tutorial moves a cancel
        // leaves it disabled and returns.
        playButton.GetComponent<Button>().enabled = false;
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
        if (ErrorAlert.activeSelf)
        {
            ErrorAlert.SetActive(false);
        }
		if (SwapBlock.activeSelf) {
			DisableSwapMode ();
		}
		if (tileBagViewer.activeSelf) {
			tileBagViewer.SetActive (false);
		}
        if (morePanel.activeSelf)
		{
			LessButtonClicked ();
		}
        if (SelectJokerLetter.activeSelf)
        {
            CancelLetters();
        }
        if(trackResign)
        {
            Track.TrackCounter("dialog", currentGame.GameId, "", "resign", "cancel");
        }
        confirmationDialog.SetActive(false);
        emptyPanel.SetActive(false);
        playButton.GetComponent<Button>().enabled = true;
        nextGameButton.GetComponent<Button>().enabled = true;
        swapButton.GetComponent<Button>().enabled = true;
        shuffleButton.GetComponent<Button>().enabled = true;
        recallButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = true;
        paused = false;
        this.trackResign = false;
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject, true);
        // Swap and Pass are shown only when neither Next Game nor New Game is showing, which means
        // it is the local player's turn.
        if (nextGameButton.activeSelf || newGameButton.activeSelf)
        {
            ToggleSwapPassButton(false);
        }
        else
        {
            ToggleSwapPassButton(true);
        }
    }

    public void RematchButtonClicked()
    {
        UIController.instance.RematchButtonClicked(currentGame);
    }

    /// <summary>
    /// Slides the menu in to 0 or out to one canvas width to the left.
    /// </summary>
    public void switchMenu(bool state)
    {
        if (state)
        {
            menuPanel.GetComponent<Transformer>().MoveUI(new Vector2(0f, 0f), 0.5f);
        }
        else
        {
            menuPanel.GetComponent<Transformer>().MoveUI(new Vector2(-canvasWidth, 0f), 0.5f);
        }
    }

    /// <summary>
    /// Toggles the stored "sound" preference between 1 and 0 and uses the same value as the
    /// listener volume, so 0 mutes everything.
    /// </summary>
    public void switchSound()
    {
        PlayerPrefs.SetInt ("sound", PlayerPrefs.GetInt ("sound", 1) == 1 ? 0 : 1);
        soundToggle.isOn = PlayerPrefs.GetInt ("sound", 1) == 1 ? true:false;
        AudioListener.volume = PlayerPrefs.GetInt ("sound", 1);
    }

    /// <summary>
    /// Clears the previous game's board and rack before StartGame rebuilds them.
    /// </summary>
    public void ResetData()
    {
        CancelButtonClicked();

        // Each tile is detached before Destroy, so it no longer counts as a child of its slot when
        // other code looks for BoardTile components under a slot.
        foreach (GameObject obj in BoardTiles)
        {
            obj.transform.SetParent(null);
            Destroy(obj);

        }
        BoardTiles = new List<GameObject>();

        foreach (GameObject slot in BoardSlots)
        {
            slot.GetComponentInChildren<BoardSlot>().free = true;
            slot.GetComponentInChildren<BoardSlot>().completed = false;
        }
        // Tile i goes back to slot i, undoing any shuffle, and is made visible and unfinished.
        if (UITiles.Count > 0)
        {
            Debug.Log("uitiles present; resetting parent for " + UITiles.Count);
            int i = 0;
            foreach (GameObject uiTile in UITiles)
            {
                uiTile.SetActive(true);
                uiTile.GetComponent<UITile>().letterScore.enabled = true;
                uiTile.GetComponent<UITile>().letterString.enabled = true;
                uiTile.GetComponent<UITile>().finished = false;
                UITileSlots[i].GetComponent<UISlot>().UITile = uiTile;
                uiTile.GetComponent<RectTransform>().anchoredPosition = UITileSlots[i].GetComponent<RectTransform>().anchoredPosition;
                uiTile.GetComponent<UITile>().UISlot = UITileSlots[i];
                uiTile.transform.localPosition = new Vector3(uiTile.transform.localPosition.x, uiTile.transform.localPosition.y, 0f);
                i++;
            }
        }
        // UITiles is emptied here because FillUITiles rebuilds it from the slots.
        UITiles.Clear();
        // The letter feed is rebuilt from the saved LetterBag counts.
        Alphabet.data.UpdateLettersList(currentGame.LetterBag);
        addedWords = new List<string>();
        Alphabet.data.ResetFeed();
        tileId = 0;
    }

    /// <summary>
    /// Plays the finish sound, calls currentGame.resignGame(), then shows the results.
    /// </summary>
    public void GameOver(MultiPlayerGame currentGame)
    {
        Debug.Log("GameOver Called");
        SoundController.data.playFinish();
        currentGame.resignGame();
        ShowGameOverScreen();
    }

    /// <summary>
    /// True when the game should end, and in that case it writes GameStatus. With an empty bag, an
    /// empty rack ends it, otherwise it ends when the rack of the player to move can form no word.
    /// With tiles left in the bag, the pass rule decides.
    /// </summary>
    public bool CheckForGameOver(MultiPlayerGame currentGame)
    {
        int[] letterBag = currentGame.LetterBag;
        int sum = 0;
        foreach (int i in letterBag)
        {
            sum += i;
        }
        // For example, LetterBag all zeros and Rack "" gives true straight away.
        if (sum == 0)
        {
            Debug.Log("LetterBag Count is 0. So return true");
            if (currentGame.Rack == string.Empty)
            {
                Debug.Log("Rack is empty hence ending the game");
                SetGameStatus();
                return true;
            }
            // Only the rack of the player to move is tested: the local rack on the local player's
            // turn, the bot rack on the bot's turn. When a human opponent is to move, the result
            // is false.
            if (currentGame.LastPlayedBy != User.RefId)
            {
                currentGame.GeneratePossibleMoves(currentGame.Rack);
            }
            else
            {
                if (currentGame.Bot)
                {
                    currentGame.GeneratePossibleMoves(currentGame.BotRack);
                }
                else
                {
                    return false;
                }
            }

            
            if (currentGame.PossibleMoves.Count > 0)
            {
                Debug.Log("Possible Moves left... Hence no game over.." + currentGame.PossibleMoves.Count);
                return false;
            }
            else
            {
                Debug.Log(" NO Possible Moves left... Hence  game over..");
                SetGameStatus();
            }
            return true;
        }
        else
        {
            if (CheckForPass(currentGame))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets draw, win or loss by comparing Player1's score with Player2's. Both branches give the
    /// same result because the status is kept from Player1's view, and GetGameStatus mirrors it for
    /// Player2.
    /// </summary>
    private void SetGameStatus()
    {
        if (int.Parse(currentGame.Player1Info["sc"]) == int.Parse(currentGame.Player2Info["sc"]))
        {
            currentGame.GameStatus = Util.DRAW_STATE;
        }
        else
        {
            if (currentGame.Player1RefId == User.RefId)
            {
                if (int.Parse(currentGame.Player1Info["sc"]) > int.Parse(currentGame.Player2Info["sc"]))
                {
                    currentGame.GameStatus = Util.WIN_STATE;
                }
                else if (int.Parse(currentGame.Player1Info["sc"]) < int.Parse(currentGame.Player2Info["sc"]))
                {
                    currentGame.GameStatus = Util.LOSS_STATE;
                }
            }
            else
            {
                if (int.Parse(currentGame.Player1Info["sc"]) > int.Parse(currentGame.Player2Info["sc"]))
                {
                    currentGame.GameStatus = Util.WIN_STATE;
                }
                else if (int.Parse(currentGame.Player1Info["sc"]) < int.Parse(currentGame.Player2Info["sc"]))
                {
                    currentGame.GameStatus = Util.LOSS_STATE;
                }
            }
        }
    }

    /// <summary>
    /// Pass rule: with a word on the grid, the game ends when one side's "wl" list ends in two "-1"
    /// entries and the other side's ends in at least one. It also sets GameStatus.
    /// </summary>
    private bool CheckForPass(MultiPlayerGame currentGame)
    {
        Debug.Log("Checking for last 3 words played");
        string player = string.Empty;
        string oPlayer = string.Empty;
        // "player" is whoever moved last, and "oPlayer" is the other side.
        if (currentGame.Player1RefId == currentGame.LastPlayedBy)
        {
            player = currentGame.Player1Info["wl"];
            oPlayer = currentGame.Player2Info["wl"];
        }
        else
        {
            player = currentGame.Player2Info["wl"];
            oPlayer = currentGame.Player1Info["wl"];
        }
        string[] pSplit = player.Split(',');
        string[] oSplit = oPlayer.Split(',');
        int pLength = pSplit.Length;
        int oLength = oSplit.Length;
        if (!firstWord)
        {
            Debug.Log("There is a word present on the grid");
            if(pSplit.Length >= 2 && oSplit.Length >= 2)
            {
                Debug.Log("Check for no of words");
                // For example, a last mover with "12,-1,-1" and an opponent with "8,-1" ends the
                // game.
                if (pSplit[pLength - 1] == "-1" && pSplit[pLength - 2] == "-1" 
                    && oSplit[oLength - 1] == "-1")
                {
                    Debug.Log("Condition for game Over matched");
                    if (currentGame.Player1Info["sc"] == currentGame.Player2Info["sc"])
                    {
                        Debug.Log("Checking for tie situation");
                        currentGame.GameStatus = Util.DRAW_STATE;
                        return true;
                    }
                    else if (int.Parse(currentGame.Player1Info["sc"]) > int.Parse(currentGame.Player2Info["sc"]))
                    {
                        currentGame.GameStatus = Util.WIN_STATE;
                    }
                    else if (int.Parse(currentGame.Player1Info["sc"]) < int.Parse(currentGame.Player2Info["sc"]))
                    {
                        currentGame.GameStatus = Util.LOSS_STATE;
                    }
                    return true;
                }
                else if(oSplit[oLength - 1] == "-1" && oSplit[oLength - 2] == "-1" 
                    && pSplit[pLength - 1] == "-1")
                {
                    Debug.Log("Condition for game Over Matched");
                    if (currentGame.Player1Info["sc"] == currentGame.Player2Info["sc"])
                    {
                        Debug.Log("Checking for tie situation");
                        currentGame.GameStatus = Util.DRAW_STATE;
                        return true;
                    }
                    else if (int.Parse(currentGame.Player1Info["sc"]) > int.Parse(currentGame.Player2Info["sc"]))
                    {
                        currentGame.GameStatus = Util.WIN_STATE;
                    }
                    else if (int.Parse(currentGame.Player1Info["sc"]) < int.Parse(currentGame.Player2Info["sc"]))
                    {
                        currentGame.GameStatus = Util.LOSS_STATE;
                    }
                    
                    return true;
                }
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// While a rack slot is empty (tiles are on the board), Recall replaces Shuffle.
    /// </summary>
    public void ToggleShuffleVisibility()
    {
        if (GetFreeUISlot() != null)
        {
            shuffleButton.SetActive(false);
            recallButton.SetActive(true);
        }
        else
        {
            shuffleButton.SetActive(true);
            recallButton.SetActive(false);
        }
    }

    /// <summary>
    /// New Game handler. The tutorial variants go back or end the tutorial; otherwise it closes the
    /// board and opens the create-game screen.
    /// </summary>
    public void CreateNewGame()
    {
        if (FTUE.Ftue && FTUE.FtueVariant == 2)
        {
            BackButtonClicked();
            return;
        }
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked)
        {
            return;
        }
        if (FTUE.Ftue && MpGameList.instance.ftueRandomClicked)
        {
            this.BackButtonClicked();
            FTUE.FtueStarted = false;
            return;
        }
        // Any bot animation is finished first, so its end action still runs before the board
        // closes.
        MakeBotMoveAfterAnimation();
        UIController.instance.scrabblePrefabContainer.SetActive(false);
        UIController.instance.mainCamera.SetActive(true);
        UIController.instance.mainCanvas.SetActive(true);
        UIController.instance.ShowCreateGameScreen();
        Track.TrackCounter("create_game", "view", "puzzle");
        Track.TrackCounter("game", currentGame.GameId, "new_game", string.Empty, string.Empty, string.Empty, currentGame.GetOpponentRefId());

    }

    /// <summary>
    /// Leaves the board for the game list. The tutorial guards can block the exit or turn it into
    /// the next tutorial step.
    /// </summary>
    public void BackButtonClicked()
    {
        if (FTUE.FtueStarted && wordenAnimationPanel.activeSelf && FTUE.FtueVariant != 2)
        {
            return;
        }
        if (FTUE.FtueStarted && FTUE.GameIndex == 1) {
			Track.TrackCounter ("ftue", "ftue_6", "back");
		}
		if (FTUE.FtueStarted && FTUE.GameIndex == 1 && FTUE.ScreenIndex == 2) {
			return;
		}

        if (FTUE.Ftue && FTUE.GameIndex == 2 && FTUE.MoveIndex == 1 && FTUE.ScreenIndex < 8) {
			CancelLetters ();
			PreApply ();
			Track.TrackCounter ("ftue", "ftue_8", "back");
			FTUE.instance.ShowNextFtueScreen ();
			return;
		}
		
        MakeBotMoveAfterAnimation();

        // A pending HideBotMoveUI call is cancelled so it does not run after the screen has
        // closed.
        CancelInvoke("HideBotMoveUI");

        Track.TrackCounter("game", currentGame.GameId, "back", string.Empty, string.Empty, string.Empty, currentGame.GetOpponentRefId());
        UIController.instance.scrabblePrefabContainer.SetActive(false);
        UIController.instance.mainCamera.SetActive(true);
        UIController.instance.mainCanvas.SetActive(true);
        UIController.instance.ShowMultipleGameScreen();
    }

    /// <summary>
    /// Ends whichever bot animation panel is open through its BotAnim.OnFinish.
    /// </summary>
    public void MakeBotMoveAfterAnimation()
    {
        if(botAnimationPanel.activeSelf)
        {
            botAnimationPanel.GetComponent<BotAnim>().OnFinish();
        }
        else if(wordenAnimationPanel.activeSelf)
        {
            wordenAnimationPanel.GetComponent<BotAnim>().OnFinish();
        }
    }

    /// <summary>
    /// Writes the user object to "playerInfo.dat".
    /// </summary>
    public void SaveData()
    {
        JSONObject uo = User.GetUserObject();
        Util.WriteToFile("playerInfo.dat", uo);
    }

    /// <summary>
    /// Loads "playerInfo.dat" into User when the file gives a result.
    /// </summary>
    public void LoadData()
    {
        object j = Util.LoadFromFile("playerInfo.dat");
        if (j != null)
        {
            JSONObject jso = (JSONObject)j;
            User.LoadLocal(jso);
        }
    }

    /// <summary>
    /// Builds the word and score maps from the two parallel arrays of the asset and collects the
    /// "good" words. It has to run before CheckForValidWord can look words up.
    /// </summary>
    public static void LoadWordDictionaryNew(DictionaryScriptableObject obj)
    {
        // Capacity is set up front so the maps do not resize while loading.
        wordIndexDictMap = new Dictionary<string, int>(200000);
        scoreIndexDictMap = new Dictionary<string, int>(200000);
        int i = 0;
        for (i = 0; i < obj.words.Length; i++)
        {
            // Ids start at 1, so GetWordId's -1 can never be a real id. A repeated word keeps the
            // id and score of its last entry.
            wordIndexDictMap[obj.words[i]] = i + 1;
            scoreIndexDictMap[obj.words[i]] = obj.scores[i];
            // Good words are 4 to 6 letters long with a score above 110.
            if ((obj.words[i].Length > 3) && (obj.words[i].Length < 7) && obj.scores[i] > 110)
            {
                UIController.instance.goodWords.Add(obj.words[i]);
            }
        }
        Debug.Log("Total entried loaded = "+scoreIndexDictMap.Keys.Count);
    }

    /// <summary>
    /// Finds a word by id with a linear scan of the map. A missing id gives null, the key of the
    /// default pair.
    /// </summary>
    public static string GetWordForIndex(int index)
    {
        System.Collections.Generic.KeyValuePair<string, int> kp = wordIndexDictMap.FirstOrDefault(x => x.Value == index);
        return kp.Key;
    }
    /// <summary>
    /// Matches case-insensitively only because the word is lowercased before lookup.
    /// </summary>
    public static bool CheckIfWordExists(string word)
    {
        return wordIndexDictMap.ContainsKey(word.ToLower());
    }

    /// <summary>
    /// Returns the word's id, or -1 when it is not in the map.
    /// </summary>
    public static int GetWordId(string word)
    {
        word = word.ToLower();
        int id = -1;
        if (CheckIfWordExists(word))
        {
            id = GameController.wordIndexDictMap[word];
        }
        return id;
    }

    public void ShuffleTiles()
    {
        foreach (GameObject uiTile in UITiles)
        {
            Debug.Log("Use Local Jump Method");
        }
    }

    /// <summary>
    /// Stages a bot word on the board, then runs it through the same checks as a human move. A pass
    /// code in Word passes at once.
    /// </summary>
    public void PlayBotMove(Move m)
    {
        // Any pending human tiles are recalled first, so PreApply sees only the bot's letters.
        CancelLetters();
        Debug.Log("Playing word " + m.Word + " " + m.X + " " + m.Y + " " + m.IsAcross + " score: " + m.Score);
        if (m.Word == Util.PASS_MOVE_CODE.ToString())
        {
            currentGame.ResetTileColor();
            currentGame.NewLetterIds = null;
            currentGame.PlayTurn(Util.PASS_MOVE_CODE);
            return;
        }
        // Board and rack letters are compared in upper case.
        m.Word = m.Word.ToUpper();

        origBotRack = currentGame.BotRack;

        this.botTiles = new List<GameObject>();

        if (m.IsAcross)
        {
            for (int i = 0; i < m.Word.Length; i++)
            {
                // Across words run along row m.X: slot m.X * 15 + m.Y + i. For example, "CAT" at X
                // = 7, Y = 6 uses slots 111, 112 and 113.
                int column = m.Y + i;
                int Id = m.X * 15 + column;
                BoardSlot slot = BoardSlots[Id].GetComponent<BoardSlot>();
                // Letters already on a completed slot belong to the word but use no rack letter.
                if (slot.completed)
                {
                    continue;
                }
                slot.X = m.X;
                slot.Y = column;
                int score = 0;
                bool isJoker = false;

                // A letter missing from the rack uses a "*" joker and scores 0. For example, rack
                // "CE*RSO" playing C then T becomes "E*RSO" then "ERSO".
                if (!currentGame.BotRack.Contains(m.Word[i]))
                {
                    int index = currentGame.BotRack.IndexOf("*");
                    currentGame.BotRack = currentGame.BotRack.Remove(index, 1);
                    isJoker = true;
                }
                else
                {
                    score = Alphabet.data.GetLetterScore(m.Word[i] + string.Empty);
                    int index = currentGame.BotRack.IndexOf(m.Word[i]);
                    currentGame.BotRack = currentGame.BotRack.Remove(index, 1);
                }
                
                // Tiles are created as new (not completed), so PreApply counts them as this move's
                // letters.
                GameObject tile = CreateNewBoardTile(m.Word[i] + string.Empty, score);
                tile.transform.position = BoardSlots[Id].transform.position;
                tile.transform.parent = BoardSlots[Id].transform;
                tile.GetComponent<BoardTile>().isJoker = isJoker;
                slot.free = false;
                currentGame.UpdateGrid(m.X, column, m.Word[i]);
                botTiles.Add(tile);

            }
        }
        else
        {
            // Down words run along column m.Y: slot (m.X + i) * 15 + m.Y.
            for (int i = 0; i < m.Word.Length; i++)
            {
                int row = m.X + i;
                int Id = row * 15 + m.Y;
                BoardSlot slot = BoardSlots[Id].GetComponent<BoardSlot>();
                if (slot.completed)
                {
                    continue;
                }
                slot.X = row;
                slot.Y = m.Y;
                int score = 0;
                bool isJoker = false;

                if (!currentGame.BotRack.Contains(m.Word[i]))
                {
                    int index = currentGame.BotRack.IndexOf("*");
                    currentGame.BotRack = currentGame.BotRack.Remove(index, 1);
                    isJoker = true;
                }
                else
                {
                    score = Alphabet.data.GetLetterScore(m.Word[i] + string.Empty);
                    int index = currentGame.BotRack.IndexOf(m.Word[i]);
                    currentGame.BotRack = currentGame.BotRack.Remove(index, 1);
                }
                
                GameObject tile = CreateNewBoardTile(m.Word[i] + string.Empty, score);
                tile.transform.position = BoardSlots[Id].transform.position;
                tile.transform.parent = BoardSlots[Id].transform;
                tile.GetComponent<BoardTile>().isJoker = isJoker;
                slot.free = false;
                currentGame.UpdateGrid(row, m.Y, m.Word[i]);
                botTiles.Add(tile);
            }
        }
        Debug.Log("bot rack status " + currentGame.BotRack);
        // PreApply sets isValidWord, so it has to run before the branch below.
        PreApply();
        CheckTextInFtue();
        // A move that PreApply rejected is undone once, as a pass, and does not reach ApplyTurn,
        // which would check it again and show its error to the user.
        if (isValidWord)
        {
            ApplyTurn();
        }
        else if (currentGame.LastPlayedBy == User.RefId)
        {
            ResetBotMove();
        }


        // botTiles is cleared only here, because a rejected word calls ResetBotMove, and
        // ResetBotMove iterates this list.
        this.botTiles = null;
        // Cleared together with botTiles once the bot word is finished.
        origBotRack = string.Empty;
    }

    /// <summary>
    /// Removes the staged bot word: each tile's parent slot is freed and its grid cell reset, the
    /// rack is restored from origBotRack, and the bot passes instead.
    /// </summary>
    void ResetBotMove()
    {
        foreach(GameObject obj in botTiles)
        {
            Debug.Log("bottile is: " + obj);
            BoardSlot slot =  obj.transform.parent.GetComponent<BoardSlot>();
            slot.free = true;
            currentGame.UpdateGrid(slot.X, slot.Y, '?');
            Destroy(obj);
        }
        currentGame.BotRack = origBotRack;
        currentGame.ResetTileColor();
        currentGame.NewLetterIds = null;
        currentGame.PlayTurn(Util.PASS_MOVE_CODE);
    }

    /// <summary>
    /// Opens the More panel after closing any open dialog. It is blocked in the tutorial, during
    /// bot animations and once the game is over.
    /// </summary>
    public void MoreButtonClicked()
    {
        Debug.Log("More Button Clicked");
        if (FTUE.Ftue && FTUE.GameIndex == 2 && FTUE.MoveIndex == 1 && FTUE.ScreenIndex < 8)
        {
            FTUE.instance.ShowNextFtueScreen();
            CancelLetters();
            return;
        }
        if (FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked && FTUE.MoveIndex < 3)
        {
            return;
        }
       if (FTUE.FtueStarted && FTUE.GameIndex == 2 && FTUE.ScreenIndex == 10)
       {
            return;
       }
        if (wordenAnimationPanel.activeSelf || botAnimationPanel.activeSelf)
        {
            return;
        }
        // The bot waiting banner is slid away so the panel can be used.
        if(botMoveUI.activeSelf)
        {
            HideBotMoveUI();
        }
        if (currentGame.GameOver)
        {
            return;
        }
        if (tileBagViewer.activeSelf && emptyPanel.activeSelf)
        {
            tileBagViewer.SetActive(false);
            emptyPanel.SetActive(false);
        }

        if (confirmationDialog.activeSelf)
        {
            confirmationDialog.SetActive(false);
        }
        if(ErrorAlert.activeSelf)
        {
            ErrorAlert.SetActive(false);
            emptyPanel.SetActive(false);
        }
        if (SwapBlock.activeSelf)
        {
            DisableSwapMode();
        }
        // The panel slides to y -559. LessButtonClicked moves it back to -1159, and
        // ResignButtonClicked to -279.
        morePanelAlertBox.SetActive(true);
        lessButton.SetActive(true);
        moreButton.SetActive(false);
        nextGameButton.GetComponent<Button>().enabled = false;
        swapButton.GetComponent<Button>().enabled = false;
        shuffleButton.GetComponent<Button>().enabled = false;
        recallButton.GetComponent<Button>().enabled = false;
        passButton.GetComponent<Button>().enabled = false;
        morePanel.transform.DOLocalMoveY(-559f, 0.1f);
        paused = true;
        DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject);
        ToggleSwapPassButton(false);
        emptyPanel.SetActive(true);
    }

    /// <summary>
    /// Closes the More panel and restores the buttons. Swap and Pass come back only when it is
    /// still the local player's turn.
    /// </summary>
    public void LessButtonClicked()
    {
        morePanel.transform.DOLocalMoveY(-1159f, 0.1f);
        morePanelAlertBox.SetActive(false);
        lessButton.SetActive(false);
        moreButton.SetActive(true);
        playButton.GetComponent<Button>().enabled = true;
        nextGameButton.GetComponent<Button>().enabled = true;
        swapButton.GetComponent<Button>().enabled = true;
        shuffleButton.GetComponent<Button>().enabled = true;
        recallButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = true;
        paused = false;
        if (nextGameButton.activeSelf || newGameButton.activeSelf)
        {
            ToggleSwapPassButton(false);
            emptyPanel.SetActive(false);
            shuffleButton.SetActive(true);
        }
        else
        {
            DisablePlayButton(playButton.transform.GetChild(0).GetChild(0).gameObject, true);
            ToggleSwapPassButton(true);
            emptyPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the More panel and asks for resign confirmation. Tutorial variant 2 ends the tutorial
    /// here, and variant 1 moves to its resign step.
    /// </summary>
    public void ResignButtonClicked()
    {
        Track.TrackCounter("game", currentGame.GameId, "more", "resign", string.Empty, string.Empty, currentGame.GetOpponentRefId());
        morePanel.transform.DOLocalMoveY(-279f, 0.1f);
        morePanelAlertBox.SetActive(false);
        lessButton.SetActive(false);
        moreButton.SetActive(true);
        if (FTUE.FtueVariant == 2)
        {
            FTUE.Ftue = false;
            FTUE.FtueStarted = false;
        }
        if (FTUE.Ftue && FTUE.FtueVariant == 1)
        {
            FTUE.ScreenIndex = 10; // This activates the pointer of the resign button
            FTUE.instance.ShowNextFtueScreen();
        }
        if (!UIController.instance.CheckForInternet() && currentGame.GetOpponentRefId() != "%BOT%")
        {
            ShowErrorAlert(11, string.Empty);
            return;
        }
        this.trackResign = true;
        ShowConfirmationDialog("Resign");
    }

    /// <summary>
    /// Records the resignation from the local player's side. RESIGN_STATE_1 means Player1 resigned,
    /// which GetGameStatus shows as "YOU RESIGNED" to that player.
    /// </summary>
    public void ResignOptionSelected()
    {
        if (User.RefId == currentGame.Player1RefId)
        {
            Debug.Log("PLayer1 is: " + currentGame.Player1Info["nm"]);
            currentGame.GameStatus = Util.RESIGN_STATE_1;
            currentGame.Results = true;
        }
        else
        {
            Debug.Log("PLayer2 is: " + currentGame.Player2Info["nm"]);
            currentGame.GameStatus = Util.RESIGN_STATE_2;
            currentGame.Results = true;
        }
        // The board screen id is set again, so Escape no longer goes to the chat's back action.
        Util.curScreen = Util.SCREEN_BOARD;
        GameOver(currentGame);
        TogglePlayButton();
        playButton.GetComponent<Button>().enabled = true;
        nextGameButton.GetComponent<Button>().enabled = true;
        swapButton.GetComponent<Button>().enabled = true;
        shuffleButton.GetComponent<Button>().enabled = true;
        recallButton.GetComponent<Button>().enabled = true;
        passButton.GetComponent<Button>().enabled = true;
        Track.TrackCounter("dialog", currentGame.GameId, string.Empty, "resign", "yes");
        string oopponentRefId = currentGame.GetOpponentRefId();
        Track.TrackCounter("game", currentGame.GameId, "end", Friends.typeOfFriend(oopponentRefId), "resign", "lost", oopponentRefId);
    }

    /// <summary>
    /// Opens chat. The first time the panel is activated; later it is shown through its instance.
    /// Setting POSSIBLEWORDS makes Escape close the chat.
    /// </summary>
    public void ShowChatScreen()
    {
        Track.TrackCounter("game", currentGame.GameId, "chat", "view", string.Empty, string.Empty,
            currentGame.GetOpponentRefId());
        paused = true;
        if (ChatScreen.instance == null)
        {
            chatPanel.SetActive(true);
        }
        else
        {
            ChatScreen.instance.Show();
        }
        Util.curScreen = Util.POSSIBLEWORDS;
        ChatScreen.instance.PostShow();
    }

    /// <summary>
    /// Applies a game that was updated from outside: pending tiles are recalled, currentGame
    /// becomes a clone of mp, and the board, scores, letters and buttons are refreshed. It returns
    /// what UpdateMpGameList returns.
    /// </summary>
    public bool UpdateGameBoard(MultiPlayerGame mp)
    {
        currentGame.ResetTileColor();
        Debug.Log("Updating the gameBoard in realtime"+mp.GetMultiplayerGameObject().Print());
        CancelLetters();
        // A clone is used, so later local changes do not touch the object passed in.
        currentGame = mp.Clone();
        SwitchHeaders();
        // true animates the newly placed tiles instead of only colouring them.
        DisplayGridMatrix(true);
        if(User.RefId == currentGame.Player1RefId)
            flipP2Text.text = opponentScore.text = currentGame.Player2Info["sc"];
        else
            flipP2Text.text = opponentScore.text = currentGame.Player1Info["sc"];
        UIController.instance.SetLastPlayedString(currentGame, string.Empty);
        Alphabet.data.UpdateLettersList(currentGame.LetterBag);
        PreApply();
        CheckTextInFtue ();
        if (mp.GameOver || CheckForGameOver(currentGame))
        {
            GameOver(currentGame);
        }
        TogglePlayButton();
        bool answer = false;
        answer =  UIController.instance.UpdateMpGameList(mp, false);
        // When the update was accepted and the opponent moved last, the camera zooms out to show
        // the board.
        if(answer == true && mp.LastPlayedBy != User.RefId)
        {
            CameraScale.instance.ZoomOut();
        }
        return answer;
    }

    /// <summary>
    /// Updates the last-played text for mpGame through UIController.
    /// </summary>
    public void UpdateLastWordPlayedTemp(MultiPlayerGame mpGame)
    {
        UIController.instance.SetLastPlayedString(mpGame, string.Empty);
    }
    /// <summary>
    /// After the local player's move the flip header shows; on the local player's own turn the
    /// simple one does.
    /// </summary>
    private void SwitchHeaders()
    {
        if (currentGame.LastPlayedBy == User.RefId)
        {
            flipPlayerScorePanel.SetActive(true);
            simplePlayerScorePanel.SetActive(false);
        }
        else
        {
            flipPlayerScorePanel.SetActive(false);
            simplePlayerScorePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the bot animation until Game.BotAnimShown reaches Runtime.BotAnimToShow. After that
    /// the bot move is scheduled 60 ahead on Util.GetCurrentTimestamp's scale and the waiting UI is
    /// shown instead.
    /// </summary>
    public void ShowBotAnim()
    {
        if (Game.BotAnimShown < Runtime.BotAnimToShow)
        {
            // An opponent named "Worden" gets its own animation panel.
            if (currentGame.GetOpponentName() == "Worden")
            {
                wordenAnimationPanel.SetActive(true);
            }
            else
            {
                botAnimationPanel.SetActive(true);
            }
            BotAnim.instance.PostShow();
        }
        else
        {
            this.botMoveInProgress = false;
            currentGame.timeForMove = Util.GetCurrentTimestamp() + 60;
            ShowBotMoveUI();
        }
        // Counted whichever branch ran.
        Game.BotAnimShown += 1;
    }

    /// <summary>
    /// In the first two moves of tutorial game 1, shows the centre hint while the centre is free
    /// and the letters-left count once it is filled.
    /// </summary>
    public void CheckTextInFtue()
    {
        if (FTUE.FtueStarted && FTUE.GameIndex == 1 && FTUE.MoveIndex < 3)
        {
            if (data.BoardSlots[112].GetComponent<BoardSlot>().free)
            {
                data.letterLeftTxt.text = "Your first word must cover the center square";
                data.centreGridIcon.SetActive(true);
            }
            else
            {
                letterLeftTxt.text = Alphabet.data.LettersFeed.Count + " letters left  ";
                data.centreGridIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the bot waiting banner with the bot's info and a countdown to timeForMove, then slides
    /// it away after 5 seconds.
    /// </summary>
    public void ShowBotMoveUI()
    {
        // Puts it back at 0, since HideBotMoveUI only slides it down and leaves it active.
        botMoveUI.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f, 0f);

        botMoveUI.SetActive(true);

        Dictionary<string, string> playerData;

        if (User.RefId == currentGame.Player1RefId)
        {
            playerData = currentGame.Player2Info;
        }
        else
        {
            playerData = currentGame.Player1Info;
        }

        BotWaitAnim.instance.PostShow(playerData);

        Timer t = botMoveUI.GetComponentInChildren<Timer>();
        t.forBotMove = true;
        t.finalTime = currentGame.timeForMove;

        Invoke("HideBotMoveUI", 5f);
    }

    public void DismissBotMoveUI()
    {
        if(botMoveUI.activeSelf)
        {
            botMoveUI.SetActive(false);
        }
    }

    /// <summary>
    /// Slides the banner down to y -470 without deactivating it; DismissBotMoveUI is the one that
    /// deactivates it.
    /// </summary>
    public void HideBotMoveUI()
    {
        botMoveUI.transform.DOLocalMoveY(-470f, 0.15f);
    }

}
