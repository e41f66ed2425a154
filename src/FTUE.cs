/*
 * Runs the first-time tutorial as a numbered sequence of steps. ShowFTUEScreen resets the step
 * counter and calls ShowNextFtueScreen, which advances the static screenIndex and, for each step,
 * toggles overlay objects, locks or opens slots on the 15x15 board and enables one UI tile at a
 * time. While a step is active, each placed tile calls NextTileMoveFtue, which walks boardId up to
 * boardIdEnd and then advances the sequence itself. Progress lives in static fields so it outlives
 * this component, and a PlayerPrefs key read in Awake decides whether the tutorial runs at all.
 * The experiment variant (1 or 2) chooses between home-screen hints and a delayed popup near the
 * end.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System;
using Firebase.Database;

/// <summary>
/// Awake stores the most recently woken component in FTUE.instance, and EnableNextBoardSlot reads
/// its tile range back through that field.
/// </summary>
public class FTUE : MonoBehaviour
{

    public static FTUE instance;
    /// <summary>
    /// Current tutorial step. ShowFTUEScreen sets it to 0 just before advancing to 1, and any value
    /// past 9 sends ShowNextFtueScreen to its default branch, which ends the tutorial.
    /// </summary>
    private static int screenIndex = 0;
    public GameObject ftueAfterPlay;
    public GameObject tileTapEffect;
    public GameObject ftueAfterRandom;
    public GameObject ftueBeforeRandom;
    public GameObject ftueCreateGame;
    public GameObject ftuePart1Bg;
    public GameObject ftuePart2Bg;
    public GameObject ftueHeaderFlip;
    public GameObject ftueHeaderPanel;
    public GameObject ftueLetterTile;
    public GameObject ftueOutlineTile1;
    public GameObject ftueOutlineTile2;
    public GameObject ftuePanel;
    public GameObject ftueHandClickObject;
    public GameObject ftuePanelWithoutPlay;
    public GameObject ftuePanelWithPlay;
    public GameObject ftueTile1;
    public GameObject ftueTile2;
    public GameObject ftueHeaderBg;
    /// <summary>
    /// Index into GameController.data.uiTiles whose local x places the tap hint. It is reset to 1
    /// at steps 3 and 8 and advanced with each placed tile.
    /// </summary>
    private int ftueUIIndex = 1;
    public List<GameObject> screens;
    /// <summary>
    /// First board slot of the current scripted word. Slots are numbered row*15+col, so 112 is row
    /// 7, column 7, the centre of the 15x15 board.
    /// </summary>
    private int boardIdStart = 112;

    /// <summary>
    /// Chooses how steps 2 and 4 lock the word's slots: a run of consecutive ids when true, or only
    /// the ids in boardIdStart's column when false.
    /// </summary>
    private bool isHorizontal = false;
    /// <summary>
    /// Which scripted game the tutorial is on; the default branch sets it to 0 when the tutorial
    /// ends.
    /// </summary>
    private static int gameIndex = 1;
    private static int moveIndex = 1;
    /// <summary>
    /// Scripted moves built at step 1 and exposed through BotMoves; null until step 1 has run.
    /// </summary>
    private List<Move> botMoves;
    /// <summary>
    /// Whether the tutorial should run. Awake sets it from PlayerPrefs, and the default branch of
    /// ShowNextFtueScreen clears it.
    /// </summary>
    private static bool ftue = true;
    private static bool ftueStarted = true;
    private static bool ftueResumed = false;
    /// <summary>
    /// Variant recorded by StartFTUEGame. The FtueVariant property does not read this field; it
    /// queries the experiment again.
    /// </summary>
    private static int ftueVariant = -1;
    public int uiId = 1;
    /// <summary>
    /// Next board slot the player must fill. NextTileMoveFtue increments it and ends the step once
    /// it equals boardIdEnd.
    /// </summary>
    public static int boardId = 112;
    /// <summary>
    /// Exclusive end of the current word's slots; 117 after step 1 means slots 112 to 116.
    /// </summary>
    private static int boardIdEnd = 117;
    /// <summary>
    /// Ids of the 3x3 block around the open slot, rebuilt by CalculateTileRange for each new slot.
    /// </summary>
    private List<int> tileRange;

    private string ftueGameId = string.Empty;
    public GameObject tileDragAnimation;
    /// <summary>
    /// Starts true so the variant 2 popup stays off until step 5 clears it; ShowFTUEVar2PopUp sets
    /// it back so the popup appears only once.
    /// </summary>
    public static bool ftuePopupShown = true;
    public GameObject ftuePopupScreen;
    /// <summary>
    /// Local x of the UI tile the hint points at. EnableNextUITile moves tileTapEffect there, so it
    /// must be set before that call.
    /// </summary>
    public float arrowUiXdir = 0;
    /// <summary>
    /// Start sets this to -0.83, and NextTileMoveFtue raises it by 1 per placed tile.
    /// </summary>
    public float arrowBoardXdir;

    /// <summary>
    /// Queries the experiment on every read instead of returning the cached ftueVariant.
    /// </summary>
    public static int FtueVariant { get { return GetFTUEVariant(); } }

    public static bool FtueResumed
    {
        get
        {
            return ftueResumed;
        }
        set
        {
            ftueResumed = value;
        }
    }

    public List<Move> BotMoves
    {
        get
        {
            return botMoves;
        }
    }

    public static int GameIndex
    {
        get
        {
            return gameIndex;
        }
    }

    public static int MoveIndex
    {
        get
        {
            return moveIndex;
        }
        set
        {
            moveIndex = value;
        }
    }

    public static int ScreenIndex
    {
        get
        {
            return screenIndex;
        }
        set
        {
            screenIndex = value;
        }
    }

    public static bool Ftue { get => ftue; set => ftue = value; }

    public string FtueGameId
    {
        get
        {
            return ftueGameId;
        }
        set
        {
            ftueGameId = value;
        }
    }

    public static bool FtueStarted
    {
        get
        {
            return ftueStarted;
        }
        set
        {
            ftueStarted = value;
        }
    }

    public static int BoardIdEnd
    {
        get
        {
            return boardIdEnd;
        }
    }

    public List<int> TileRange
    {
        get
        {
            return tileRange;
        }
        set
        {
            tileRange = value;
        }
    }

    /// <summary>
    /// Decides from the FTUE PlayerPrefs key whether the tutorial runs. StartFTUEGame writes that
    /// key, so every later Awake turns the tutorial off. ftueStarted is reset on each Awake, so a
    /// new scene begins with the tutorial not yet started.
    /// </summary>
    void Awake()
    {
        FTUE.instance = this;

        FTUE.ftueStarted = false;
        if (!PlayerPrefs.HasKey("FTUE"))
        {
            Debug.Log("FTUE will be played");
            FTUE.ftue = true;
        }
        else
        {
            Debug.Log("FTUE will not be played");
            FTUE.ftue = false;
        }

    }

    void Start()
    {
        arrowBoardXdir = -0.83f;
    }

    /// <summary>
    /// Reads the chosen variant of the "ftue" experiment each time it is called, so the result
    /// follows the experiment rather than any stored value.
    /// </summary>
    public static int GetFTUEVariant()
    {
        Experiment experiment = ExperimentWrapper.GetExperiment("ftue");
        return experiment.getChosenVariant();
    }


    /// <summary>
    /// Marks the tutorial as started and writes both PlayerPrefs keys, saving them at once so they
    /// persist, then asks UIController to create the bot game the tutorial is played in.
    /// </summary>
    public void StartFTUEGame()
    {
        Experiment experiment = ExperimentWrapper.GetExperiment("ftue");
        FTUE.ftueVariant = experiment.getChosenVariant();
        FTUE.ftueStarted = true;
        PlayerPrefs.SetInt("FTUE", 1);
        PlayerPrefs.SetInt("FTUE_MID_RESUME", 1);
        PlayerPrefs.Save();
        UIController.instance.CreateNewBotGame("create_screen", "create", true, false);
    }

    /// <summary>
    /// Re-enters the tutorial without resetting screenIndex. Setting ftueResumed makes step 9 skip
    /// its screen when the player is not on the board.
    /// </summary>
    public void ResumeFTUE()
    {
        this.ftuePanel.SetActive(true);
        FTUE.ftue = true;
        FTUE.ftueStarted = true;
        FTUE.ftueResumed = true;
    }

    /// <summary>
    /// Turns on the first-part overlay, sets screenIndex to 0 and calls ShowNextFtueScreen, so step
    /// 1 always runs next. arrowUiXdir is read first because step 1's EnableNextUITile uses it to
    /// place the tap hint.
    /// </summary>
    public void ShowFTUEScreen()
    {
        this.ftuePanel.SetActive(true);
        this.ftuePart1Bg.SetActive(true);
        this.tileTapEffect.SetActive(true);
        this.ftuePanelWithoutPlay.SetActive(true);
        this.ftueLetterTile.SetActive(true);
        this.ftueHeaderBg.SetActive(true);
        this.ftueTile1.SetActive(true);
        this.ftueTile2.SetActive(true);
        ftueOutlineTile1.GetComponent<Image>().color = Constants.COLOR_TILE_OUTLINE;
        ftueOutlineTile2.GetComponent<Image>().color = Constants.COLOR_TILE_OUTLINE;
        this.tileDragAnimation.SetActive(true);
        FTUE.screenIndex = 0;
        this.arrowUiXdir = GameController.data.uiTiles[this.ftueUIIndex].transform.localPosition.x;
        this.ShowNextFtueScreen();
    }

    /// <summary>
    /// Advances screenIndex by one and runs that step. Each step relies on fields set by earlier
    /// steps, so they must run in order. Steps index screens by screenIndex, and the board path of
    /// step 9 reaches screens[10].
    /// </summary>
    public void ShowNextFtueScreen()
    {
        FTUE.screenIndex = FTUE.screenIndex + 1;
        switch (FTUE.screenIndex)
        {
            // Step 1 scripts the first word on slots 112 to 116 of row 7; with 117 as the
            // exclusive end, the player places five tiles.
            case 1:
                Debug.Log("screen 1");
                screens[FTUE.screenIndex].SetActive(true);
                gameIndex = 1;
                moveIndex = 1;
                boardIdStart = 112;
                boardId = boardIdStart;
                boardIdEnd = 117;
                uiId = 1;
                isHorizontal = true;
                // Two scripted bot moves, exposed through BotMoves.
                botMoves = new List<Move>();
                Move move1 = new Move();
                move1.X = 4;
                move1.Y = 11;
                move1.Score = 8;
                move1.Word = "battle";
                botMoves.Add(move1);
                Move move2 = new Move();
                move2.X = 9;
                move2.Y = 10;
                move2.Score = 18;
                move2.Word = "luck";
                botMoves.Add(move2);
                // Marks all 225 slots completed; EnableNextBoardSlot then reopens only slot 112.
                for (int j = 0; j < 225; j++)
                {
                    GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = true;
                }
                Track.TrackCounter("ftue", "ftue_1", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                this.EnableNextBoardSlot(boardId);
                this.EnableNextUITile(uiId);
                break;
            // Step 2 runs after the fifth tile of the first word and locks that word in place.
            case 2:
                Debug.Log("screen 2");
                screens[FTUE.screenIndex - 1].SetActive(false);
                screens[FTUE.screenIndex].SetActive(true);
                // After five NextTileMoveFtue calls uiId is 6, so this disables UiTiles[5], the
                // last tile that was enabled.
                GameController.data.UiTiles[uiId - 1].GetComponent<BoxCollider2D>().enabled = false;
                this.tileTapEffect.SetActive(false);
                this.ftueHandClickObject.SetActive(true);
                this.ftuePanelWithPlay.SetActive(true);
                this.ftuePanelWithoutPlay.SetActive(false);
                this.ftueTile1.SetActive(false);
                this.ftueTile2.SetActive(false);
                this.tileDragAnimation.SetActive(false);
                Track.TrackCounter("ftue", "ftue_2", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                // In horizontal mode, slots 112 to 116 become occupied (free false) and every
                // other slot is freed and unlocked. In vertical mode, only ids in the range that
                // share the start column (checked with j % 15) are occupied.
                for (int j = 0; j < 225; j++)
                {
                    if (isHorizontal)
                    {
                        if(j >= boardIdStart && j < BoardIdEnd)
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = false;
                        }
                        else
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = true;
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = false;
                        }
                    }
                    else
                    {
                        if(j >= boardIdStart && j < BoardIdEnd &&( j % 15 == (boardIdStart % 15)))
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = false;
                        }
                        else
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = true;
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = false;
                        }
                    }
                }
                break;
            // Step 3 scripts the second word on slots 141 to 145 (row 9, columns 6 to 10), again
            // five tiles.
            case 3:
                Debug.Log("screen 3");
                moveIndex = 2;
                boardIdStart = 141;
                boardId = boardIdStart;
                boardIdEnd = 146;
                uiId = 1;
                isHorizontal = true;

                screens[FTUE.screenIndex].SetActive(true);
                this.ftuePart1Bg.SetActive(false);
                this.ftuePart2Bg.SetActive(true);
                this.tileTapEffect.SetActive(true);
                this.ftuePanelWithoutPlay.SetActive(true);
                this.ftuePanelWithPlay.SetActive(false);
                this.ftueLetterTile.SetActive(true);
                // As the first sibling, the letter tile is drawn behind the other children; step 4
                // moves it back to last.
                this.ftueLetterTile.transform.SetAsFirstSibling();
                this.ftueHeaderBg.SetActive(true);
                this.ftueTile1.SetActive(true);
                this.ftueTile2.SetActive(true);
                ftueUIIndex = 1;
                arrowUiXdir = GameController.data.uiTiles[ftueUIIndex].transform.localPosition.x;
                this.tileDragAnimation.SetActive(true);


                // From here the event names run one ahead of the step number: step 3 reports
                // ftue_4.
                Track.TrackCounter("ftue", "ftue_4", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                // Locks every slot again so that only the slot reopened by EnableNextBoardSlot
                // accepts a tile.
                for (int j = 0; j < 225; j++)
                {
                    GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = true;
                }
                this.EnableNextBoardSlot(boardId);
                this.EnableNextUITile(uiId);
                break;
            // Step 4 locks the second word like step 2 does. Its else branch changes only slots
            // that are still free, so slots 112 to 116, occupied in step 2, stay occupied.
            case 4:
                Debug.Log("screen 4");
                screens[FTUE.screenIndex - 1].SetActive(false);
                screens[FTUE.screenIndex].SetActive(true);
                // uiId is again 6 after the second word's five tiles, so this disables UiTiles[5].
                GameController.data.UiTiles[uiId - 1].GetComponent<BoxCollider2D>().enabled = false;
                this.ftuePart2Bg.SetActive(false);
                this.tileTapEffect.SetActive(false);
                this.tileDragAnimation.SetActive(false);
                this.ftuePanelWithPlay.SetActive(true);
                this.ftuePanelWithoutPlay.SetActive(false);
                this.ftueLetterTile.SetActive(false);
                this.ftueLetterTile.transform.SetAsLastSibling();
                this.ftueHeaderBg.SetActive(false);
                this.ftueTile1.SetActive(false);
                this.ftueTile2.SetActive(false);
                for (int j = 0; j < 225; j++)
                {
                    if (isHorizontal)
                    {
                        if (j >= boardIdStart && j < BoardIdEnd)
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = false;
                        }
                        else
                        {
                            if (GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free)
                            {
                                GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = true;
                                GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = false;
                            }
                        }
                    }
                    else
                    {
                        if (j >= boardIdStart && j < BoardIdEnd && (j % 15 == (boardIdStart % 15)))
                        {
                            GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = false;
                        }
                        else
                        {
                            if (GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free)
                            {
                                GameController.data.BoardSlots[j].GetComponent<BoardSlot>().free = true;
                                GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = false;
                            }
                        }

                    }
                }
                break;
            // Variant 2 ends the practice overlay here and arms the delayed popup by clearing
            // ftuePopupShown. Other variants show screen 5 and disable New Game, which step 6
            // re-enables.
            case 5:
                if (GetFTUEVariant() == 2)
                {
                    ftuePopupShown = false;
                    screens[FTUE.screenIndex - 1].SetActive(false);
                    GameController.data.ToggleCamera(true);
                    HideFTUEScreen();
                }
                else
                {
                    Debug.Log("screen " + FTUE.screenIndex);
                    this.ftuePanelWithoutPlay.SetActive(false);
                    this.ftuePanelWithPlay.SetActive(false);
                    screens[FTUE.screenIndex - 1].SetActive(false);
                    screens[FTUE.screenIndex].SetActive(true);
                    Track.TrackCounter("ftue", "ftue_6", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    GameController.data.DisableNewGame();
                }
                break;
            case 6:
                Debug.Log("screen 6");
                screens[FTUE.screenIndex - 1].SetActive(false);
                HideFTUEScreen();
                // Step 6 closes the practice overlay, then shows the home-screen hints for variant
                // 1 and re-enables New Game, which case 5 disabled (a resumed tutorial comes here
                // from home, where the board may never have been opened).
                CheckAndShowHomeFtue();
                if (GameController.data != null)
                    GameController.data.EnableNewGame();
                break;
            // Step 7 starts the second scripted game, with the play button's Button component
            // disabled.
            case 7:
                Debug.Log("screen 7");
                gameIndex = 2;
                moveIndex = 1;
                screens[FTUE.screenIndex].SetActive(true);
                Track.TrackCounter("ftue", "ftue_8", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                GameController.data.playButton.GetComponent<Button>().enabled = false;
                break;
            // Step 8 sets up slots 112 to 116 again, fixes the camera at orthographic size 9 with
            // CameraScale off, and relies on DismissFtueScreen to switch CameraScale back on.
            case 8:
                Debug.Log("screen 8");
                screens[FTUE.screenIndex].SetActive(true);
                this.ftueUIIndex = 1;
                this.ftuePart1Bg.SetActive(true);
                this.arrowUiXdir = GameController.data.uiTiles[this.ftueUIIndex].transform.localPosition.x;
                this.tileTapEffect.transform.localPosition = new Vector3(this.arrowUiXdir, 0, 0);
                this.tileTapEffect.SetActive(true);
                this.ftuePanelWithoutPlay.SetActive(true);
                this.ftueLetterTile.SetActive(true);
                this.ftueLetterTile.transform.SetAsFirstSibling();
                this.ftueHeaderBg.SetActive(true);
                this.ftueTile1.SetActive(true);
                this.ftueTile2.SetActive(true);
                ftueOutlineTile1.GetComponent<Image>().color = Constants.COLOR_TILE_OUTLINE;
                ftueOutlineTile2.GetComponent<Image>().color = Constants.COLOR_TILE_OUTLINE;
                for (int j = 0; j < 225; j++)
                {
                    // Only slots outside 112 to 116 are marked completed, so the word row stays
                    // placeable.
                    if (j < 112 || j >= 117)
                    {
                        GameController.data.BoardSlots[j].GetComponent<BoardSlot>().completed = true;
                    }
                }
                Track.TrackCounter("ftue", "ftue_9", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                gameIndex = 2;
                moveIndex = 1;
                boardIdStart = 112;
                boardId = boardIdStart;
                boardIdEnd = 112;
                uiId = 1;
                isHorizontal = true;
                GameController.data.playButton.GetComponent<Button>().enabled = false;
                GameController.data.cameraScale.GetComponent<CameraScale>().enabled = false;
                GameController.data.cameraScale.GetComponent<Camera>().orthographicSize = 9f;
                GameController.data.cameraScale.GetComponent<Camera>().transform.position = new Vector3(0f, 0f, -12.87f);
                break;
            case 9:
                // On the board screen, step 9 is skipped: the index is bumped to 10, that
                // screen is shown, and the game is paused.
                if (Util.curScreen == Util.SCREEN_BOARD)
                {
                    FTUE.screenIndex = FTUE.screenIndex + 1;
                    moveIndex = 3;
                    screens[FTUE.screenIndex].SetActive(true);
                    Track.TrackCounter("ftue", "ftue_10", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                    GameController.data.paused = true;
                    Debug.Log("screen 10");
                    break;
                }
                else
                {
                    // When resumed off the board, the recursive call moves to step 10, which falls
                    // into the default branch and ends the tutorial.
                    if (!ftueResumed)
                    {
                        screens[FTUE.screenIndex].SetActive(true);
                        Debug.Log("screen 9");
                    }
                    else
                    {
                        ShowNextFtueScreen();
                    }
                    break;
                }

            // Any step past the scripted ones ends the tutorial: the panel is hidden and the
            // static progress fields are cleared. The PlayerPrefs keys written by StartFTUEGame
            // are left untouched.
            default:
                ftuePanel.SetActive(false);
                gameIndex = 0;
                moveIndex = 0;
                ftue = false;
                ftueStarted = false;
                break;
        }
    }

    /// <summary>
    /// Undoes the overlay. It hides the tutorial objects, restores the outline colours, and
    /// re-enables New Game, Next Game and every UI tile collider that ShowAfterPlayFtuePanel,
    /// EnableNextUITile and steps 2 and 4 disabled. The GameController.data check lets it run when
    /// no board controller exists.
    /// </summary>
    public void HideFTUEScreen()
    {
        this.ftuePart1Bg.SetActive(false);
        this.ftuePart2Bg.SetActive(false);
        this.ftueLetterTile.SetActive(false);
        this.ftuePanelWithoutPlay.SetActive(false);
        this.ftuePanelWithPlay.SetActive(false);
        this.ftueTile1.SetActive(false);
        this.ftueTile2.SetActive(false);
        ftueOutlineTile1.GetComponent<Image>().color = Constants.COLOR_TEXT_WHITE;
        ftueOutlineTile2.GetComponent<Image>().color = Constants.COLOR_TEXT_WHITE;
        this.ftueHeaderBg.SetActive(false);
        if (GameController.data != null)
        {
            GameController.data.newGameButton.GetComponent<Button>().enabled = true;
            GameController.data.nextGameButton.GetComponent<Button>().enabled = true;
            foreach (GameObject tiles in GameController.data.UITiles)
            {
                tiles.GetComponent<BoxCollider2D>().enabled = true;
            }
        }
        this.tileTapEffect.SetActive(false);
        this.tileDragAnimation.SetActive(false);
    }

    /// <summary>
    /// Unlocks one slot by clearing completed (steps 1 and 3 set every slot completed) and stores
    /// the slot's neighbourhood in tileRange. It then logs each id through the shared instance,
    /// which is this component once Awake has run.
    /// </summary>
    void EnableNextBoardSlot(int id)
    {
        GameController.data.BoardSlots[id].GetComponent<BoardSlot>().completed = false;
        tileRange = CalculateTileRange(id);

        foreach (int item in instance.TileRange)
        {
            print("Range is: " + item);
        }
    }

    /// <summary>
    /// Builds the 3x3 block of slot ids centred on id by splitting it into row and column on the
    /// 15-wide board. For id 112, row 7 and column 7 give 96, 97, 98, 111, 112, 113, 126, 127 and
    /// 128. It replaces the tileRange field as well as returning the list.
    /// </summary>
    private List<int> CalculateTileRange(int id)
    {
        tileRange = new List<int>();
        int row = id / 15;
        int col = id % 15;

        int startRow = row - 1;
        int startCol = col - 1;
        int endRow = row + 1;
        int endCol = col + 1;
        for (int currentRow = startRow; currentRow <= endRow; currentRow++)
        {
            for (int currentCol = startCol; currentCol <= endCol; currentCol++)
            {
                int currentTileID = (currentRow * 15) + currentCol;
                tileRange.Add(currentTileID);
            }
        }
        return tileRange;
    }

    /// <summary>
    /// Leaves only the collider at index id enabled, so only that UI tile responds, then moves the
    /// tap hint to arrowUiXdir. If id is not below UiTiles.Count, every collider ends up disabled.
    /// </summary>
    void EnableNextUITile(int id)
    {
        for (int i = 0; i < GameController.data.UiTiles.Count; i++)
        {
            if (i != id)
            {
                GameController.data.UiTiles[i].GetComponent<BoxCollider2D>().enabled = false;
            }
            else
            {
                GameController.data.UiTiles[i].GetComponent<BoxCollider2D>().enabled = true;
            }
        }
        this.tileTapEffect.transform.localPosition = new Vector3(this.arrowUiXdir, 0, 0);
    }

    /// <summary>
    /// Handles one placed tile: advances boardId and the UI indices, points the hint at the next UI
    /// tile, then either ends the step or opens the next slot. In step 1, boardId goes from 112 to
    /// 117 over five calls while uiId goes from 1 to 6; the fifth call reaches boardIdEnd and moves
    /// on to step 2.
    /// </summary>
    public void NextTileMoveFtue()
    {
        boardId++;
        uiId = uiId + 1;
        ftueUIIndex = ftueUIIndex + 1;
        // Reading uiTiles is allowed only for uiId up to 6; at 7 the method calls
        // Util.ThrowException instead.
        if (uiId < 7)
        {
            this.arrowUiXdir = GameController.data.uiTiles[this.uiId].transform.localPosition.x;
        }
        else
        {
            Util.ThrowException("UIID out of range in NextTileMove");
        }
        arrowBoardXdir = arrowBoardXdir + 1;
        if (boardId == boardIdEnd)
        {
            ShowNextFtueScreen();
        }
        else
        {
            this.tileTapEffect.SetActive(true);
            this.tileDragAnimation.SetActive(true);
            EnableNextBoardSlot(boardId);
            EnableNextUITile(uiId);
        }

    }

    /// <summary>
    /// Shows the post-play hint and disables New Game and Next Game; HideFTUEScreen is what
    /// re-enables them.
    /// </summary>
    public void ShowAfterPlayFtuePanel()
    {
        this.ftueAfterPlay.SetActive(true);
        this.ftueHeaderFlip.SetActive(true);
        Track.TrackCounter("ftue", "ftue_3", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        GameController.data.newGameButton.GetComponent<Button>().enabled = false;
        GameController.data.nextGameButton.GetComponent<Button>().enabled = false;
        this.ftueTile1.SetActive(false);
        this.ftueTile2.SetActive(false);
    }

    /// <summary>
    /// When the tutorial is active and the variant is 1, shows the before-random or after-random
    /// hint according to MpGameList's ftueRandomClicked and freezes vertical scrolling of the list.
    /// Otherwise it hides both hints and restores scrolling. Both branches need MpGameList.instance
    /// to be set.
    /// </summary>
    public void CheckAndShowHomeFtue()
    {
        if (ftue && GetFTUEVariant() == 1)
        {
            if (!MpGameList.instance.ftueRandomClicked)
            {
                Track.TrackCounter("ftue", "ftue_7", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                this.ftueBeforeRandom.SetActive(true);
            }
            else
                if (MpGameList.instance.ftueRandomClicked)
            {
                this.ftueAfterRandom.SetActive(true);
                Track.TrackCounter("ftue", "ftue_11", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            MpGameList.instance.scrollView.vertical = false;
        }
        else
        {
            this.ftueAfterRandom.SetActive(false);
            this.ftueBeforeRandom.SetActive(false);
            MpGameList.instance.scrollView.vertical = true;
        }
    }

    /// <summary>
    /// Hides the current screen. On the first dismissal at step 8, while moveIndex is 1, it
    /// re-enables CameraScale with size 7.111111 and raises moveIndex to 2, so the restore runs
    /// only once.
    /// </summary>
    public void DismissFtueScreen()
    {
        screens[FTUE.screenIndex].SetActive(false);
        if (screenIndex == 8 && moveIndex == 1)
        {
            GameController.data.cameraScale.GetComponent<CameraScale>().enabled = true;
            GameController.data.cameraScale.GetComponent<CameraScale>().currentSize = 7.111111f;
            moveIndex = moveIndex + 1;
        }
    }

    /// <summary>
    /// Schedules ShowFTUEVar2PopUp two seconds later. Invoke finds the method by its string name,
    /// so the string must match the method name exactly.
    /// </summary>
    public void ShowPopupForFtueVariant2()
    {
        Invoke("ShowFTUEVar2PopUp", 2);
    }

    /// <summary>
    /// Shows the variant 2 popup only if step 5 cleared ftuePopupShown, then sets the flag so it
    /// shows once. It advances screenIndex, turns the camera off and pauses the game.
    /// </summary>
    void ShowFTUEVar2PopUp()
    {
        Debug.Log("Method called after one second");
        if (!ftuePopupShown)
        {
            ftuePopupShown = true;
            Track.TrackCounter("ftue",
                "ftue_12",
                "view",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty);
            FTUE.screenIndex = FTUE.screenIndex + 1;
            GameController.data.ToggleCamera(false);
            this.ftuePopupScreen.SetActive(true);

            GameController.data.paused = true;
        }
    }

    /// <summary>
    /// The popup's new-game choice: logs it, hides the popup, restores the camera and calls
    /// BackButtonClicked. Unlike DismissFtuePopup, it leaves paused as it is.
    /// </summary>
    public void StartHomeFtueForVariant2()
    {
        Track.TrackCounter("ftue",
                "ftue_12",
                "new_game",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty);
        this.ftuePopupScreen.SetActive(false);
        GameController.data.ToggleCamera(true);
        GameController.data.BackButtonClicked();
    }

    /// <summary>
    /// Shows the create-game hint and logs the ftue_13 view event.
    /// </summary>
    public void ShowHomeFtueForVariant2()
    {
        Debug.Log("HOME FTUE CALLED");
        Track.TrackCounter("ftue",
        "ftue_13",
        "view",
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty,
        string.Empty);
        this.ftueCreateGame.SetActive(true);
    }

    /// <summary>
    /// The popup's keep-practicing choice: hides the popup, restores the camera and clears the
    /// pause set by ShowFTUEVar2PopUp.
    /// </summary>
    public void DismissFtuePopup()
    {
        Track.TrackCounter("ftue",
            "ftue_12",
            "keep_practicing",
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty);
        this.ftuePopupScreen.SetActive(false);
        GameController.data.ToggleCamera(true);
        GameController.data.paused = false;
    }
}
