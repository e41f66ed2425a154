/*
 * Runs the app's menu-level flow as a Unity singleton. On launch it builds the dictionary trie on
 * a background worker, restores the saved user, open games and completed games from disk or
 * requests them from the server, and switches between login, home list, create, friends, profile,
 * start and board screens, recording the active one in Util.curScreen. Open games sit in
 * mlGameList and are split into the static your-move and their-move lists, while completed games
 * sit in compGameList and are split into result and completed lists; the update methods write both
 * back to binary files. Bot moves are generated on background workers, queued in gamesToPerform
 * and delivered from Update one per frame, either played at once or sent as a scheduled local
 * notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using AlgoLib;
using Firebase;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the controller that woke last; other code, including the banner click
    /// listener added in PerformBotMove, reaches the controller through this field.
    /// </summary>
    public static UIController instance;
    public Connection conn;
    public GameObject fbLoginScreen;
    public GameObject gameStartScreen;
    public GameObject loadingScreen;
    public GameObject loadingAnimationPanel;
    public GameObject multiplayerScreen;
    public GameObject profileScreen;
    public GameObject mfsScreen;
    public GameObject quitScreen;
    public OpenGames openGames;
    public int timerCount;
    public GameObject playerListPrefab;
    public GameObject scrabblePrefab;
    public GameObject mainCamera;
    public GameObject mainCanvas;
    public GameObject scrabblePrefabContainer;
    public Image orgColor;
    /// <summary>
    /// Open games whose last move was not made by the user; MakeYmTmLists rebuilds it from
    /// mlGameList, and UpdateMpGameList and UpdateGameAsCompleted patch it one game at a time.
    /// </summary>
    public static List<MultiPlayerGame> ymList = new List<MultiPlayerGame>();
    /// <summary>
    /// Open games whose last move was made by the user; kept sorted with CompareToDecreasing, and
    /// the bot games among them are the ones queued for move generation.
    /// </summary>
    public static List<MultiPlayerGame> tmList = new List<MultiPlayerGame>();
    /// <summary>
    /// Completed games whose Results flag is still false; MakeGrCmList only adds to it, and
    /// UpdateGameAsCompleted moves games out of it once their result has been seen.
    /// </summary>
    public static List<MultiPlayerGame> grList = new List<MultiPlayerGame>();
    /// <summary>
    /// Completed games whose Results flag is set; UpdateGameAsCompleted keeps it at no more than
    /// ten entries by dropping the oldest from the front.
    /// </summary>
    public static List<MultiPlayerGame> cmpList = new List<MultiPlayerGame>();
    public static List<Library.FriendListInfo> flList = new List<Library.FriendListInfo>();
    /// <summary>
    /// Every open game known to the controller; it is the source for ymList and tmList and is
    /// written to openGames.dat by SaveAllOpenGames.
    /// </summary>
    public List<MultiPlayerGame> mlGameList = new List<MultiPlayerGame>();
    /// <summary>
    /// Opponent ref ids of the games in mlGameList, added and removed together with them;
    /// StartRandomGame reads it to skip opponents the user already has an open game with.
    /// </summary>
    public HashSet<string> openGameRidMap = new HashSet<string>();
    /// <summary>
    /// Completed games, written to completedGames.dat; GetScreenNo-independent and not cleared by
    /// MakeGrCmList, so the derived lists must be kept in step by hand.
    /// </summary>
    public List<MultiPlayerGame> compGameList = new List<MultiPlayerGame>();
    public List<MultiPlayerGame> gameResults = new List<MultiPlayerGame>();
    public string lastWordPlayedString;
    /// <summary>
    /// Static copy of the last status that GetGameStatus read.
    /// </summary>
    public static int gameStatus;
    public GameObject ftueBottomPanel;
    public GameObject anonymousLoginScreen;
    public GameObject facebookList;
    public GameObject createScreen;
    private JSONObject fbFriendsJson;
    public GameObject bottomPanel;
    public GameObject gameOverScreen;
    private bool userIsNetworkConnected;
    public GameObject homeCanvas;
    public GameObject notifCanvas;
    public GameObject notifCanvasProfileImage;
    public GameObject notifCanvasText;
    public bool internetAvailable;
    public ProfileManager pdm;
    private string letterText;
    private string letterScore;
    public TextAsset dictionary;
    public Button gamesButton;
    public Button createButton;
    public Button friendsButton;
    public Button profileButton;
    public bool dontShowGameOver;
    public Texture2D notifImageTex;
    public Sprite notifProfileImage;
    public Messenger messenger = Messenger.getMessenger();
    /// <summary>
    /// String-to-string map loaded from dummyPic.dat in InitialLoad and written back whole by
    /// SaveFbImages.
    /// </summary>
    public Dictionary<string, string> imageDictionary = new Dictionary<string, string>();
    public Texture botSpriteSheet;
    private bool friendsButtonFloating;
    /// <summary>
    /// Set by PopulateMultiplayerGameList so that the next MakeYmTmLists queues every bot game in
    /// tmList, even those that already have a scheduled notification; MakeYmTmLists clears it when
    /// done.
    /// </summary>
    private bool rescheduleBotMove;
    /// <summary>
    /// Set by LoadTrie on the worker thread once GameController.DictionaryTrie is assigned; Update,
    /// OnApplicationPause and PerformBotMove wait for it before running work that needs the
    /// dictionary.
    /// </summary>
    public bool dictionaryLoaded;

    /// <summary>
    /// Bot games waiting for background move generation; TriggerBotMoveForGames takes them from the
    /// front, one worker at a time.
    /// </summary>
    private List<MultiPlayerGame> gamesToSchedule;
    /// <summary>
    /// Games whose candidate moves are ready; Update hands the first one to ScheduleBotMove when no
    /// bot move is running on the board.
    /// </summary>
    private List<MultiPlayerGame> gamesToPerform;

    private MultiPlayerGame botGameToSchedule;
    
    /// <summary>
    /// JSON array of candidate opponents; StartRandomGame and ShowInPlayNotif read each entry's "r"
    /// ref id, "n" name and "fb" id, and an optional "t" field is logged.
    /// </summary>
    public JSONObject randomPlayersFromServer = new JSONObject();
    public JSONObject randomOpponentList = new JSONObject();
    private List<string> returningPanelGameIds;
    public DictionaryScriptableObject dictionaryScriptableObject;
    /// <summary>
    /// Screen number captured with GetScreenNo just before Util.curScreen is switched to the
    /// start-game screen, so the start screen is tracked against the screen the user came from.
    /// </summary>
    private int screenNo;
    // The in-play notification's running animation, which the close button stops.
    private IEnumerator notifAnimation;
    /// <summary>
    /// Timestamp of the last resume; it is zero until the first OnApplicationPause(false), which
    /// Awake triggers, so the resume-only work is skipped on that first call.
    /// </summary>
    public long appResume;
    /// <summary>
    /// Set at the end of Start; together with dictionaryLoaded it gates the one-time launch work in
    /// Update.
    /// </summary>
    private bool appLoaded;
    /// <summary>
    /// Guards the launch block in Update so notifications and bot move generation are started once
    /// per run.
    /// </summary>
    private bool launchStuffDone;
    
    public bool AppLoaded
    {
        get { return appLoaded; }
    }

    [HideInInspector]
    public List<string> goodWords;

    [HideInInspector]
    public bool firstLaunch;

    /// <summary>
    /// Holds the text of the last word found by GetLastWordScrore, or Util.PASS_WORD_TAG or
    /// Util.SWAP_WORD_TAG for a pass or swap.
    /// </summary>
    public string LetterText 
    { 
        get { return letterText; }
        set { letterText = value; }
    }

    /// <summary>
    /// Points for the last word, taken by GetLastWordScrore from the last entry of a score list;
    /// pass and swap leave the previous value in place.
    /// </summary>
    public string LetterScore {
        get { return letterScore; }
        set { letterScore = value; }
    }

    public List<string> ReturningPanelGameIds{
        get{
            // The list is created on first read, so callers get an empty list rather than null
            // unless null was assigned through the setter.
            if(returningPanelGameIds == null){
                returningPanelGameIds = new List<string>();
            }
            return returningPanelGameIds;
        }
        set{
            returningPanelGameIds = value;
        }
    }

    private void Awake()
    {
        instance = this;
        // On the first run the LAST_LAUNCH_TIME flag is absent, so the launch time is seeded with
        // the current timestamp and the flag is saved to mark it as set.
        if (!PlayerPrefs.HasKey("LAST_LAUNCH_TIME"))
        {
            Debug.Log("LastLaunchTime is: "+Game.LastLaunchTime);
            Game.LastLaunchTime = Util.GetCurrentTimestamp();
            PlayerPrefs.SetInt("LAST_LAUNCH_TIME", 1);
            PlayerPrefs.Save();
        } else {
            // On later runs the stored launch time is moved forward only when it is less than
            // three days old; an older value is left as it is for other code to act on.
            if(Util.GetCurrentTimestamp() - Game.LastLaunchTime < 3 * Util.ONE_DAY) { 
                Debug.Log("$$$$Setting last game launch time");
                Game.LastLaunchTime = Util.GetCurrentTimestamp();
            } else {
                Debug.Log("Time should be set, once the popup has been shown");
            }
        }
        // The trie is built off the main thread so Awake returns at once; dictionaryLoaded reports
        // when it is ready.
        LoadTrieInBackground();
        // Running the resume handler here records appResume, clears local notifications and
        // refreshes the launch time; since appResume is still zero, the returning-player and rate
        // popups are not checked.
        OnApplicationPause(false);
    }

    private void LoadTrieInBackground()
    {
        // BackgroundWorker runs LoadTrie on a thread-pool thread; nothing waits on its completion
        // event, so readiness is signalled only through dictionaryLoaded.
        var backgroundWorker = new BackgroundWorker();
        backgroundWorker.DoWork += LoadTrie;
        backgroundWorker.RunWorkerAsync();
    }

    void Start() 
    {
        Setup();
        // CheckForInternet returns the field's current value before its coroutine finishes, so
        // this assignment keeps the existing value and the coroutine updates it later.
        internetAvailable = CheckForInternet();
        GameController.LoadWordDictionaryNew(dictionaryScriptableObject);
            
        // A FIRST_LAUNCH key means an earlier session got far enough to load local data, so the
        // saved data is loaded and the home screen shown; without it the login screen is shown.
        if (PlayerPrefs.HasKey("FIRST_LAUNCH"))
        {
            Debug.Log("Not first launch, will try loading local data");
            CheckAndLoadLocalData(true);
        } else {
            Debug.Log("first launch, show login screen");
            // INITIAL_DATA is set by CheckAndLoadLocalData once user data has been loaded, so a
            // first launch that already has it loads data quietly and marks two syncs as done;
            // otherwise best-match players and user data are requested from the server.
            if(PlayerPrefs.HasKey("INITIAL_DATA")){
                User.syncsDone = 2;
                CheckAndLoadLocalData(false);
            }else{
                Game.GetBestMatchPlayers();
                User.SyncUserData();
            }
            ShowFbLoginScreen();
        }

        // The server syncs need a user ref id, so they run only for a user who has one.
        if(User.RefId != null && User.RefId != string.Empty){
            InitialSyncs();
        }

        // Initial footer state: child 2 of a button is its selected look and child 1 its normal
        // look, the same convention UpdateBottomPanel uses; games starts selected and disabled,
        // create normal and enabled.
        gamesButton.enabled = false;
        createButton.enabled = true;
        gamesButton.transform.GetChild(2).gameObject.SetActive(true);
        gamesButton.transform.GetChild(1).gameObject.SetActive(false);
        createButton.transform.GetChild(1).gameObject.SetActive(true);
        createButton.transform.GetChild(2).gameObject.SetActive(false);
        // Lets Update run the launch work once the dictionary has also loaded.
        appLoaded = true;
    }

    public void Setup()
    {
        UnityEngine.Debug.unityLogger.logEnabled = true;
        // gamesToSchedule is recreated on every call, while gamesToPerform is created only when
        // null, so moves that are already computed survive a repeated Setup.
        gamesToSchedule = new List<MultiPlayerGame>();
        if(gamesToPerform == null){
            gamesToPerform = new List<MultiPlayerGame>();
        }
    }

    public void InitialSyncs(){
        // Three sync calls run in sequence and nothing here waits for their results.
        ExperimentWrapper.syncToServer(false);
        Runtime.syncToServer();        
        Quests.Get().syncToServer();
    }

    public void InitialLoad()
    {
        // Util.LoadFromFile returns null when there is nothing to load, in which case the empty
        // dictionary from the field initializer stays.
        object dp = Util.LoadFromFile("dummyPic.dat");
        if (dp != null)
        {
            imageDictionary = (Dictionary<string, string>)dp;
        }
        // A null result means no saved open games, so the list starts empty and the data is
        // requested from the server; otherwise openGameRidMap is rebuilt from the loaded games.
        mlGameList = LoadAllOpenGames();
        if (mlGameList == null)
        {
            mlGameList = new List<MultiPlayerGame>();
            MultiPlayerGame.GetOpenMultiPlayerGamesData();
        }
        else {
            foreach(MultiPlayerGame game in mlGameList){
                openGameRidMap.Add(game.GetOpponentRefId());
            }
        }
        // LoadAllCompletedGames returns null only when completedGames.dat is missing, which
        // triggers a server request for completed games.
        compGameList = LoadAllCompletedGames();
        if (compGameList == null)
        {
            compGameList = new List<MultiPlayerGame>();
            MultiPlayerGame.GetCompletedGamesData();
        }
        Friends.load();
        ExperimentWrapper.Load();
        Runtime.Load();
        messenger.Load();
        // getOpenGames is called with true here and with false in PopulateCompletedGames; the
        // instance kept in openGames is resubscribed on every resume.
        openGames = OpenGames.getOpenGames(true);
        pdm = ProfileManager.Get();
        pdm.SyncAllPlayerProfiles();
    }
    
    public void CheckAndLoadLocalData(bool showScreen = true)
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN;
        // Loading user data succeeds only when saved user data exists; that success is recorded as
        // INITIAL_DATA, which both Start and OnApplicationPause check.
        bool loaded = User.LoadUserData();
        if (loaded)
        {
            PlayerPrefs.SetInt("INITIAL_DATA", 1);
            PlayerPrefs.Save();
            // Saved game data is used when present, and a server sync is started when it is
            // missing.
            loaded = Game.LoadGameData();
            if (!loaded)
            {
                Game.SyncGameData();
            }
            Game.GetBestMatchPlayers();
            // InitialLoad must run before MakeYmTmLists and MakeGrCmList, which build their lists
            // from the mlGameList and compGameList it fills.
            InitialLoad();
            MakeYmTmLists();
            MakeGrCmList();
            
            // With showScreen false the data is loaded but the screen is left as it is, which is
            // how Start preloads data on a first launch before showing the login screen.
            if (showScreen)
            {
                bottomPanel.SetActive(true);
                ShowMultipleGameScreen();
            }
        }
        else
        {
            Game.GetBestMatchPlayers();
            if (showScreen)
            {
                ShowFbLoginScreen();
            }
        }
    }

    void HideLoadingScreen()
    {
        loadingScreen.SetActive(false);
    }

    public void ShowFbLoginScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN;
        // Until the login screen has an instance, activating its object is what shows it; after
        // that the existing instance's Show is used. The other Show methods follow the same
        // pattern.
        if (FbLogin.instance == null)
        {
            fbLoginScreen.SetActive(true);
        }
        else
        {
            FbLogin.instance.Show();
        }
    }

    public void ShowAnonymousLoginScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_ANONYMOUS_LOGIN;
        if (AnonymousLogin.instance == null)
        {
            anonymousLoginScreen.SetActive(true);
        }
        else
        {
            AnonymousLogin.instance.Show();
        }
    }

    /// <summary>
    /// Reads GameController.currentGame.GameId for tracking, so currentGame must be set before this
    /// is called.
    /// </summary>
    public void ShowGameOverScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_GAMEOVER;
        if (GameOverScreen.instance == null)
        {
            gameOverScreen.SetActive(true);
        }
        else
        {
            GameOverScreen.instance.Show();
        }
        AdNetwork.instance.HideBannerAd();
        Track.TrackCounter("dialog", GameController.currentGame.GameId, "", "game_over", "view", "main", "", "", "");
    }

    public void ShowGameStartScreen(MultiPlayerGame obj, int screenNo = 0, Boolean fromBestMatch = false, Boolean rematch = false)
    {
        bottomPanel.SetActive(false);
        // Every caller that passes a screen number gets it converted by Util.CheckTrackingScreen;
        // the default of 0 is converted the same way.
        var trackingScreen = Util.CheckTrackingScreen(screenNo);
        if (GameStartScreen.instance == null)
        {
            gameStartScreen.SetActive(true);
        }
        else
        {
            GameStartScreen.instance.Show();
        }
        // The tracking label is "best_match" or "rematch" when those flags are set, and otherwise
        // the opponent's friend type, checked in that order.
        if (fromBestMatch) {
            Track.TrackCounter("game", obj.GameId, "start", "best_match", trackingScreen, Friends.typeOfFriend(obj.GetOpponentRefId()), obj.GetOpponentRefId(), "", "");
        } else if (rematch) {
            Track.TrackCounter("game", obj.GameId, "start", "rematch", "rematch", Friends.typeOfFriend(obj.GetOpponentRefId()), obj.GetOpponentRefId(), "", "");
        } else {
            Track.TrackCounter("game", obj.GameId, "start", Friends.typeOfFriend(obj.GetOpponentRefId()), trackingScreen, Friends.typeOfFriend(obj.GetOpponentRefId()), obj.GetOpponentRefId(), "","");
        }
        // The preparation coroutine belongs to the start screen instance but runs on this
        // controller, so it keeps running while the start screen object is inactive.
        StartCoroutine(GameStartScreen.instance.PrepareShowStartGame(obj));
        AdNetwork.instance.HideBannerAd();
    }

    public void ShowCreateGameScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_CREATE;
        if (CreateScreen.instance == null)
        {
            createScreen.SetActive(true);
        }
        else
        {
            CreateScreen.instance.Show();
        }
        CreateScreen.instance.PostShow();
        UpdateBottomPanel();
    }

    public void ShowMultipleGameScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_HOME;
        // The first visit builds the game panels and the best-match list from
        // randomPlayersFromServer; later visits reuse the existing panels.
        if (MpGameList.instance == null)
        {
            multiplayerScreen.SetActive(true);
            MpGameList.instance.PanelMaker();
            MpGameList.instance.MakeBestMatchList(randomPlayersFromServer);
        }
        else
        {
            MpGameList.instance.Show();
        }
        // Slides the home panel back to x 0 over 0.1 seconds on every visit, since other flows may
        // have moved it.
        multiplayerScreen.transform.DOLocalMoveX(0f, 0.1f);
        MpGameList.instance.PostShow();
        UpdateBottomPanel();
        Track.TrackCounter("main", "footer", "games", "view", "", "", "", "", "");
    }

    public void ShowProfileScreen()
    {
        Util.curScreen = Util.SCREEN_MULTIPLAYER_PROFILE;
        if (ProfileScreen.instance == null)
        {
            profileScreen.SetActive(true);
        }
        else
        {
            ProfileScreen.instance.Show();
        }
        ProfileScreen.instance.PostShow(false, null);
        UpdateBottomPanel();
    }

    public void ShowMFSScreen()
    {
        FbFriendList.instance.Hide();
        Util.curScreen = Util.SCREEN_MULTIPLAYER_MFS;
        if (MFS.instance == null)
        {
            mfsScreen.SetActive(true);
        }
        else
        {
            MFS.instance.Show();
        }
        MFS.instance.PostShow();
    }

    public void UpdateBottomPanel()
    {
        // During the first-time flow the footer stays hidden unless the home list's FTUE screen is
        // showing.
        if (FTUE.Ftue && !MpGameList.instance.ftueScreen.activeSelf)
        {
            bottomPanel.SetActive(false);
            return;
        }
        bottomPanel.SetActive(true);
        SetFtueBottomPanel(FTUE.Ftue);
        
        // All four footer buttons are reset to enabled with their normal child shown, and then
        // only the button matching Util.curScreen is disabled and given its selected look; any
        // other screen leaves all four enabled.
        createButton.enabled = true;
        createButton.transform.GetChild(1).gameObject.SetActive(true);
        createButton.transform.GetChild(2).gameObject.SetActive(false);

        gamesButton.enabled = true;
        gamesButton.transform.GetChild(1).gameObject.SetActive(true);
        gamesButton.transform.GetChild(2).gameObject.SetActive(false);

        friendsButton.enabled = true;
        friendsButton.transform.GetChild(1).gameObject.SetActive(true);
        friendsButton.transform.GetChild(2).gameObject.SetActive(false);
        
        profileButton.enabled = true;
        profileButton.transform.GetChild(1).gameObject.SetActive(true);
        profileButton.transform.GetChild(2).gameObject.SetActive(false);
       
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) 
        {
            gamesButton.enabled = false;
            gamesButton.transform.GetChild(1).gameObject.SetActive(false);
            gamesButton.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
        {
            friendsButton.enabled = false;
            friendsButton.transform.GetChild(1).gameObject.SetActive(false);
            friendsButton.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
        {
            createButton.enabled = false;
            createButton.transform.GetChild(1).gameObject.SetActive(false);
            createButton.transform.GetChild(2).gameObject.SetActive(true);
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
        {
            profileButton.enabled = false;
            profileButton.transform.GetChild(1).gameObject.SetActive(false);
            profileButton.transform.GetChild(2).gameObject.SetActive(true);
        }
    }

    public void SetFtueBottomPanel(bool value)
    {
        ftueBottomPanel.SetActive(value);
    }

    /// <summary>
    /// Replaces dummyPic.dat with the whole imageDictionary through BinaryFormatter; InitialLoad
    /// reads it back with Util.LoadFromFile.
    /// </summary>
    public void SaveFbImages()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.persistentDataPath + "/dummyPic.dat", FileMode.Create);
        bf.Serialize(file, imageDictionary);
        file.Close();
    }
    
    
    /// <summary>
    /// The argument is not read; the result comes from Util.curScreen alone. Home becomes the
    /// floating-screen number while the floating screen is showing, the create, game-over, friends
    /// and 9 values pass through, and every other screen gives 0.
    /// </summary>
    public int GetScreenNo(int number)
    {
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) 
        {
            if (MpGameList.instance.floatingScreen.activeSelf) {
                return Util.SCREEN_MULTIPLAYER_FLOATING;
            } 
        
            return Util.SCREEN_MULTIPLAYER_HOME;
        } 
        
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE) 
        {
            return Util.SCREEN_MULTIPLAYER_CREATE;
        } 
        
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_GAMEOVER) 
        {
            return Util.SCREEN_MULTIPLAYER_GAMEOVER;
        } 
        
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3) 
        {
            return Util.SCREEN_MULTIPLAYER_FRIENDS3;
        } 
        
        if (Util.curScreen == 9) 
        {
            return 9;
        } 
        
        return 0;
    }

    /// <summary>
    /// Must run before Util.curScreen changes, because GetScreenNo reads the screen the user is
    /// leaving.
    /// </summary>
    public void StartNewGame(Library.FriendListInfo fObj, Boolean fromBestMatch = false)
    {
        AdNetwork.instance.HideBannerAd();
        MultiPlayerGame newGame = new MultiPlayerGame();
        // Ref ids beginning with %BOT select the bot-game constructor, which takes the same three
        // values.
        if (fObj.refId.StartsWith("%BOT"))
        {
            newGame.CreateNewBotGame(fObj.refId, fObj.fbId, fObj.name);
        }
        else
        {
            newGame.CreateNewGame(fObj.refId, fObj.fbId, fObj.name);
        }
        screenNo = GetScreenNo(Util.curScreen);
        GameController.currentGame = newGame;
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        // The first game started on this install fires the first_initiate event once and stores
        // the new game's id, and the first-time login popup flag is cleared.
        if (!PlayerPrefs.HasKey("first_initiate_id"))
        {
            Library.FirebaseEvents.FireFirebaseEvent("first_initiate");
            PlayerPrefs.SetString("first_initiate_id", newGame.GameId);
            PlayerPrefs.Save();
            FbLoginPopup.firstTimePopupShown = false;
        }
        ShowGameStartScreen(newGame, screenNo, fromBestMatch);
    }

    public void StartRandomGame(string track_c="", string track_k="main", Boolean fromFloating = false, Boolean fromFtue = false)
    {
        // Uses the connection result from the previous check, because CheckForInternet returns
        // before its own request finishes.
        if (!CheckForInternet())
        {
            ShowInPlayNotif("", "noInternet");
            return;
        }
        AdNetwork.instance.HideBannerAd();
        var random_players = randomPlayersFromServer.list.ToArray();
        MultiPlayerGame game = new MultiPlayerGame();
        Boolean playRandomBot = false;
        // A bot game is forced while the user has fewer than two open games against named bots,
        // and also when the server list has one player or none.
        var bot_game_count = GetMultiPlayerBotGameCount();
        if (bot_game_count < 2) {
            playRandomBot = true;
        }
        string random_opp_refid="";
        // Candidates are scanned from the front, rejecting the user, anyone with an open game, and
        // anyone played within fifteen days; the first candidate left wins. With entries me, A
        // (open game), B (played three days ago) and C, index 3 is chosen.
        if (!playRandomBot && random_players.Length > 1)
        {
            bool availableLuckyGame = false;
            int luckyOpponentIndex = 0;
            while ((randomPlayersFromServer.Count > 0) && (luckyOpponentIndex < randomPlayersFromServer.Count)
                    && (!availableLuckyGame))
            {
                if (((random_players[luckyOpponentIndex].GetField("r").str == User.RefId)) || (openGameRidMap.Contains(random_players[luckyOpponentIndex].GetField("r").str)))
                {
                    // reject games with "me" and players already in an open game
                    availableLuckyGame = false;
                }
                else
                {
                    // The PlayerPrefs key is "random_opponent" followed by the ref id, and its
                    // value is the timestamp of the last random game against that player.
                    random_opp_refid = "random_opponent" + random_players[luckyOpponentIndex].GetField("r").str;
                    if (PlayerPrefs.HasKey(random_opp_refid))
                    {
                        int playedTime = PlayerPrefs.GetInt(random_opp_refid);
                        if (Util.GetCurrentTimestamp() - playedTime < 15 * Util.ONE_DAY)
                        {
                            availableLuckyGame = false;
                            luckyOpponentIndex++;
                            continue;
                        }
                    }
                    availableLuckyGame = true;
                    break;
                }
                luckyOpponentIndex++;
            }

            // When every candidate is rejected, an index is drawn uniformly over the whole list
            // with none of the checks above applied.
            if (!availableLuckyGame)
            {
                Debug.Log("Unable to find any game starting with a random player");
                luckyOpponentIndex = UnityEngine.Random.Range(0, randomPlayersFromServer.Count);
            }
            random_opp_refid = "random_opponent" + random_players[luckyOpponentIndex].GetField("r").str;
            // The chosen opponent is stamped with the current time so the fifteen-day rule skips
            // them next time; the timestamp is stored as an int.
            PlayerPrefs.SetInt(random_opp_refid, (int)Util.GetCurrentTimestamp());
            PlayerPrefs.Save();
            Debug.Log("Starting game with " + random_players[luckyOpponentIndex].GetField("n").str);
            if (random_players[luckyOpponentIndex].HasField("t")) {
                Debug.Log("Type of player = " + random_players[luckyOpponentIndex].GetField("t").i);
            }
            Library.FriendListInfo obj = new Library.FriendListInfo(random_players[luckyOpponentIndex].GetField("n").str,
                                                 random_players[luckyOpponentIndex].GetField("fb").str,
                                                 random_players[luckyOpponentIndex].GetField("r").str);
            game.CreateNewGame(obj.refId, obj.fbId, obj.name);
        }
        else
        {
            // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
            // TOTAL_MP_BOTS minus 1.
            int randomIndex = UnityEngine.Random.Range(0, Constants.TOTAL_MP_BOTS);
            var bot_info = Constants.GET_BOT_INFO(randomIndex);
            game.CreateNewBotGame(bot_info["refid"], bot_info["pic"], bot_info["name"]);
            Game.RandomGameStarts++;
        }
        if (fromFtue)
        {
            if (FTUE.Ftue && MpGameList.instance.ftueRandomClicked)
            {
                // The first-time flow gets a fixed rack, and each rack letter is taken out of the
                // bag by its offset from 'A'; for example 'R' - 'A' is 17.
                game.Rack = "RMUCSIE";
                foreach (char c in game.Rack)
                {
                    game.LetterBag[c - 'A']--;
                }
            }

            string firstRandomMoveKey = "first_random_move_id";
            // Only the first first-time random game's id is stored.
            if (!PlayerPrefs.HasKey(firstRandomMoveKey))
            {
                PlayerPrefs.SetString(firstRandomMoveKey, game.GameId);
                PlayerPrefs.Save();
            }
        }
        else if (!PlayerPrefs.HasKey("first_initiate_id"))
        {
            Library.FirebaseEvents.FireFirebaseEvent("first_initiate");
            PlayerPrefs.SetString("first_initiate_id", game.GameId);
            PlayerPrefs.Save();
            FbLoginPopup.firstTimePopupShown = false;
        }
        GameController.currentGame = game;
        // The floating-screen number is forced when the call comes from the floating screen,
        // because Util.curScreen still reads as home there.
        if (fromFloating)
        {
            screenNo = Util.SCREEN_MULTIPLAYER_FLOATING;
        }
        else
        {
            screenNo = GetScreenNo(Util.curScreen);
        }
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        ShowGameStartScreen(game, screenNo);
        Track.TrackCounter(track_k, "start", track_c, "random", Friends.typeOfFriend(game.Player2RefId), game.Player2RefId, "","", "");
    }
    

    public void CreateNewGame(Library.FriendListInfo obj)
    {
        // Unlike StartNewGame, this always uses the human-game constructor and fires no
        // first-initiate event.
        MultiPlayerGame newGame = new MultiPlayerGame();
        newGame.CreateNewGame(obj.refId, obj.fbId, obj.name);
        GameController.currentGame = newGame;
        screenNo = GetScreenNo(Util.curScreen);
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        ShowGameStartScreen(newGame, screenNo);
    }

    public void CreateNewGameWithFbFriend(Friend2 obj)
    {
        AdNetwork.instance.HideBannerAd();
        MultiPlayerGame game = new MultiPlayerGame();
        game.CreateNewGame(obj.RefId, obj.FbId, obj.Name);
        GameController.currentGame = game;
        screenNo = GetScreenNo(Util.curScreen);
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        ShowGameStartScreen(game, screenNo);
    }

    /// <summary>
    /// The game object passed in is reused as it is, without creating or cloning a game.
    /// </summary>
    public void CreateNewGameFromReturningPopup(MultiPlayerGame obj){
        AdNetwork.instance.HideBannerAd();
        GameController.currentGame = obj;
        screenNo = GetScreenNo(Util.curScreen);
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        ShowGameStartScreen(obj, screenNo);
    }

    public void CreateNewBotGame(string track_c="", string track_k="main", Boolean isFtue = false, Boolean fromFloating=false)
    {
        AdNetwork.instance.HideBannerAd();
        Debug.Log("Inside create new bot game");
        MultiPlayerGame game = new MultiPlayerGame();
        Dictionary<string, string> bot_info;
        // The first-time flow plays against a fixed bot index, and every other call against the
        // trainer bot.
        if (isFtue)
        {
            bot_info = Constants.GET_BOT_INFO(Constants.WORDEN_INDEX);
        }
        else
        {
            bot_info = Constants.GET_BOT_INFO(Constants.TRAINER_BOT); 
        }        
        game.CreateNewBotGame(bot_info["refid"], bot_info["pic"], bot_info["name"]);
        
        GameController.currentGame = game;
        
        if (fromFloating)
        {
            screenNo = Util.SCREEN_MULTIPLAYER_FLOATING;
        }
        else
        {
            screenNo = GetScreenNo(Util.curScreen);
        }

        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        // Tracked as "solo" and called before the first-time branch, so first-time games are
        // counted too.
        Track.TrackCounter("main", "start", track_c, "solo", Friends.typeOfFriend(game.Player2RefId), game.Player2RefId, "", "", "");
        if (isFtue){ 
            GameController.currentGame.Rack = "IFIRSTE";
            foreach (char c in GameController.currentGame.Rack)
            {
                GameController.currentGame.LetterBag[c - 'A']--;
            }
            GameController.currentGame.BotRack = "EBATXLE";
            foreach (char c in GameController.currentGame.BotRack)
            {
                GameController.currentGame.LetterBag[c - 'A']--;
            }
            ShowGameScreen();
        }else{
            if (!PlayerPrefs.HasKey("first_initiate_id"))
            {
                Library.FirebaseEvents.FireFirebaseEvent("first_initiate");
                PlayerPrefs.SetString("first_initiate_id", game.GameId);
                PlayerPrefs.Save();
                FbLoginPopup.firstTimePopupShown = false;
            }
            ShowGameStartScreen(game, screenNo);
        }
    }
    public void PopulateMultiplayerGameList(List<MultiPlayerGame> list)
    {
        // An empty server list leaves the current open games untouched; a non-empty one replaces
        // mlGameList and openGameRidMap entirely, but the home panels are not rebuilt here.
        if (list.Count > 0)
        {
            mlGameList.Clear();
            openGameRidMap.Clear();
            foreach (MultiPlayerGame obj in list)
            {
                mlGameList.Add(obj);
                openGameRidMap.Add(obj.GetOpponentRefId());
            }
            // Forces the following MakeYmTmLists to queue every bot game in tmList for move
            // generation, even those already scheduled.
            rescheduleBotMove = true;
            SaveAllOpenGames();
            MakeYmTmLists();
        }
        else
        {
            Debug.Log("Cannot update screen");
        }
        
        
    }
    public void MakeYmTmLists()
    {
        // Both lists are cleared before the rebuild, so the Contains checks only stop duplicate
        // entries inside mlGameList, compared by the game type's equality.
        tmList.Clear();
        ymList.Clear();
        List<MultiPlayerGame> gamesExpired = new List<MultiPlayerGame>();
        
        foreach (MultiPlayerGame obj in mlGameList)
        {
            if (obj.LastPlayedBy == User.RefId && !tmList.Contains(obj))
            {
                tmList.Add(obj);

                // Only bot games where the user moved last are queued, and only when a reschedule
                // was requested or no notification is scheduled for that game yet.
                if (rescheduleBotMove || !LocalNotifHandler.instance.CheckIfGameScheduled(obj.GameId))
                {
                    if (obj.Bot)
                    {
                        gamesToSchedule.Add(obj);
                    }
                }
            }
            else if (!ymList.Contains(obj))
            {
                ymList.Add(obj);
            }
            
            long currTime = Util.GetCurrentTimestamp();

            // A game expires when its last move is older than Runtime.DaysToForfeit days; with a
            // value of 3, a game last played 3 days and one second ago is expired.
            if ((currTime - obj.LastPlayed) > (Runtime.DaysToForfeit * Util.ONE_DAY))
            {
                gamesExpired.Add(obj);
            }
        }

        // Experiment variant 1 sorts your-move games in decreasing order outside the first-time
        // flow; any other variant, or a missing experiment, sorts them in increasing order.
        // Their-move games are always sorted decreasing.
        Experiment experiment = ExperimentWrapper.GetExperiment("ym_order");
        int experimentVariant = 0;
        if(experiment != null){
            experimentVariant = experiment.getChosenVariant();
        }

        if(experimentVariant == 1 && !FTUE.Ftue){
            ymList.Sort(MultiPlayerGame.CompareToDecreasing);
        }else{
            ymList.Sort(MultiPlayerGame.CompareToIncreasing);
        }
        tmList.Sort(MultiPlayerGame.CompareToDecreasing);
        rescheduleBotMove = false;
        // Expired games are forfeited after sorting and remain in ymList and tmList at this point.
        ForfeitExpiredGames(gamesExpired);
    }

    /// <summary>
    /// The forfeit status is written from Player1's point of view: whoever failed to answer loses.
    /// User moved last as Player1 gives WIN_FORFEIT, and as Player2 gives LOSS_FORFEIT; opponent
    /// moved last with the user as Player1 gives LOSS_FORFEIT, and with the user as Player2 gives
    /// WIN_FORFEIT.
    /// </summary>
    public void ForfeitExpiredGames(List<MultiPlayerGame> gamesExpired){
        foreach(MultiPlayerGame obj in gamesExpired){
            if (obj.LastPlayedBy == User.RefId)
            {
                if (obj.Player1RefId == User.RefId)
                    obj.GameStatus = Util.WIN_FORFEIT;
                else
                    obj.GameStatus = Util.LOSS_FORFEIT;
            }
            else
            {
                if (obj.Player1RefId == User.RefId)
                    obj.GameStatus = Util.LOSS_FORFEIT;
                else
                    obj.GameStatus = Util.WIN_FORFEIT;
            }
            
            string refId = obj.GetOpponentRefId();
            Track.TrackCounter("game", obj.GameId, "end", Friends.typeOfFriend(refId),
                                "forfeit", "lost", refId, "", "");
            // Marking both GameOver and Results before the sync means the forfeit is stored as a
            // result that has already been seen.
            obj.GameOver = true;
            obj.Results = true;
            obj.SyncCurrentGame(true, false);
        }
    }

    /// <summary>
    /// Takes the front game and starts generation for it; a game that has left tmList since it was
    /// queued is dropped, and the call moves straight on to the next. The chain continues from
    /// RunSchedulerForBotMove, so only one worker runs at a time.
    /// </summary>
    public void TriggerBotMoveForGames()
    {
        if (gamesToSchedule.Count > 0){
            MultiPlayerGame g = gamesToSchedule[0];
            gamesToSchedule.RemoveAt(0);
            if(tmList.Contains(g)){
                TriggerBotMove(g);
            }else{
                TriggerBotMoveForGames();
            }
        }
    }

    public void TriggerBotMove(MultiPlayerGame mObj)
    {
        // The grid is decoded on the calling thread before the worker starts, so GenerateBotMoves
        // works on the decoded grid.
        mObj.DecodeGrid();
        var backgroundWorker = new BackgroundWorker();
        backgroundWorker.DoWork += mObj.GenerateBotMoves;
        backgroundWorker.RunWorkerCompleted += RunSchedulerForBotMove;
        backgroundWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Relies on GenerateBotMoves putting the game into e.Result; the finished game is queued for
    /// Update, and the next queued game is then started.
    /// </summary>
    public void RunSchedulerForBotMove(object sender, RunWorkerCompletedEventArgs e)
    {
        Debug.Log("bot moves computed");
        gamesToPerform.Add((MultiPlayerGame)e.Result);

        TriggerBotMoveForGames();
    }

    public void PopulateCompletedGames(string data)
    {
        Debug.Log("Populating Completed Game Data List");
        // The payload is read as "d" then "mpGames", a JSON string whose backslashes are stripped
        // before it is parsed again as JSON.
        var rawGameList = new JSONObject(data);
        JSONObject finalPayload = rawGameList.GetField("d");
        string completedGameListString = finalPayload.GetField("mpGames").str.Replace("\\", "");
        JSONObject completedGameList = new JSONObject(completedGameListString);
        Debug.Log("JSON is: " + completedGameList.Print());
        OpenGames open_games = OpenGames.getOpenGames(false);
        // A list that prints as "null" means no completed games; the open-games state is set to 1
        // in both cases.
        if(completedGameList.Print() != "null")
        {
            
            // Each server game is appended to compGameList without checking whether it is already
            // there, and the open-game record's last-played value is updated from it.
            foreach (JSONObject obj in completedGameList.list)
            {
                MultiPlayerGame mObj = new MultiPlayerGame();
                mObj.LoadGameObjServer(obj);
                compGameList.Add(mObj);
                open_games.UpdateLastPLayedForGame(mObj);
                
                // if not processed to completedGamesList
                string refId = mObj.GetOpponentRefId();
                // The game leaves the open list only when both its opponent and the game itself
                // are found there, and that opponent's ref id is then freed for random matching.
                if(openGameRidMap.Contains(refId) && mlGameList.Contains(mObj)){
                    mlGameList.Remove(mObj);
                    openGameRidMap.Remove(refId);
                }
            }

            SaveAllCompletedGames();
            MakeGrCmList();
        }
        else
        {
            Debug.Log("Completed Game List is Empty");
        }
        
        open_games.setState(1);
    }

    /// <summary>
    /// Adds to grList and cmpList without clearing them, so repeated calls rely on the Contains
    /// checks to avoid duplicates.
    /// </summary>
    void MakeGrCmList()
    {
        foreach (MultiPlayerGame obj in compGameList)
        {
            
            if (!obj.Results && !grList.Contains(obj))
            {
                grList.Add(obj);
            }
            else if (!cmpList.Contains(obj)) {
                cmpList.Add(obj);
            }
        }
        Debug.Log("Game Result List contians.. : "+ grList.Count);
        Debug.Log("Completed Game List contains.. :"+cmpList.Count);
    }

    void SetResultValue(MultiPlayerGame obj)
    {
        Debug.Log("Changing the result value");
        obj.Results = true;
        // Uses SyncCurrentGame's default arguments, unlike the other callers here, which pass them
        // explicitly.
        obj.SyncCurrentGame();
    }

    void LoadCompletedGame(MultiPlayerGame obj)
    {
        GameController.currentGame = obj;
        ShowGameScreen();
    }

    public bool UpdateMpGameList(MultiPlayerGame mpGameObj, bool forceUpdate=false)
    {
        // When the board is showing this same game, its last-word label is refreshed before the
        // lists change.
        if(Util.curScreen == Util.SCREEN_BOARD && GameController.currentGame.GameId == mpGameObj.GameId)
        {
            Debug.Log("ALso updating the last word played string and text");
            GameController.data.UpdateLastWordPlayedTemp(mpGameObj);
        }

        bool yourMove = false;
        bool existingGameUpdated = true;
        // Looks for a stored copy with the same id; replacing it needs a higher turn count or a
        // changed status. For example, stored turn 5 and incoming turn 5 with the same status
        // returns false, while incoming turn 6 replaces it. An id that is not stored is added as a
        // new game.
        foreach (MultiPlayerGame game in mlGameList)
        {
            if (game.GameId == mpGameObj.GameId)
            {
                if(mpGameObj.GameStatus != game.GameStatus){
                    forceUpdate = true;
                }
                if((mpGameObj.TurnCount > game.TurnCount) || forceUpdate)
                {
                    // The stored copy leaves the list that matches its own last mover, and the
                    // section header is hidden when that list becomes empty; yourMove records
                    // which panel list the existing panel must leave.
                    mlGameList.Remove(game);
                    openGameRidMap.Remove(game.GetOpponentRefId());
                    if (game.LastPlayedBy == User.RefId){
                        tmList.Remove(game);
                        if (tmList.Count == 0)
                        {
                            MpGameList.instance.theirMoveType.SetActive(false);
                        }
                    }
                    else {
                        ymList.Remove(game);
                        yourMove = true;
                        if (ymList.Count == 0)
                        {
                            MpGameList.instance.yourMoveType.SetActive(false);
                        }
                    }
                }
                else {
                    existingGameUpdated = false;
                    Debug.Log("current game is already updated, no need to refresh the data:" + mpGameObj.TurnCount + ":" + game.TurnCount);
                }
                // Leaving the loop right after removing from mlGameList keeps the enumeration from
                // going on over the changed list.
                break;
            }
        }

        if(!existingGameUpdated){
            return false;
        }

        mlGameList.Add(mpGameObj);
        openGameRidMap.Add(mpGameObj.GetOpponentRefId());
        LocalNotifHandler.instance.ManageForfeitNotif(mpGameObj);
        
        // Both files are rewritten, so the saved completed list matches memory as well.
        SaveAllOpenGames();
        SaveAllCompletedGames();
        GameObject g;
        Dictionary<string, GameObject> mapToUse = MpGameList.instance.HomePanelMap;
        // An existing panel is detached and taken out of its old panel list so it can be inserted
        // again in sorted position; a game with no panel gets a new one from the prefab.
        if (!mapToUse.ContainsKey(mpGameObj.GameId))
        {
            g = Instantiate(playerListPrefab);
            mapToUse.Add(mpGameObj.GameId, g);
        }
        else
        {
            mapToUse.TryGetValue(mpGameObj.GameId, out g);
            g.transform.SetParent(null);
            if (yourMove)
            {
                MpGameList.instance.yourMovePanels.Remove(g);
            }
            else
            {
                MpGameList.instance.theirMovePanels.Remove(g);
            }

        }
        Experiment experiment = ExperimentWrapper.GetExperiment("ym_order");
        int experimentVariant = 0;
        if(experiment != null){
            experimentVariant = experiment.getChosenVariant();
        }

        int index = -1;
        if (mpGameObj.LastPlayedBy == User.RefId)
        {

            // The panel list is kept in the same order as the sorted game list: the game's sorted
            // index is its panel index, and an index at or past the end appends. For example,
            // index 2 in a list of 5 panels inserts at 2.
            MpGameList.instance.PopulateTheirMovePanel(g, mpGameObj);
            tmList.Add(mpGameObj);
            tmList.Sort(MultiPlayerGame.CompareToDecreasing);
            index = tmList.IndexOf(mpGameObj);
            if (index >= MpGameList.instance.theirMovePanels.Count)
            {
                MpGameList.instance.theirMovePanels.Add(g);
            }
            
            else
            {
                MpGameList.instance.theirMovePanels.Insert(index, g);
            }
        } else {

            MpGameList.instance.PopulateYourMovePanel(g, mpGameObj);
            ymList.Add(mpGameObj);
            if(experimentVariant == 1 && !FTUE.Ftue){
                ymList.Sort(MultiPlayerGame.CompareToDecreasing);
            }else{
                ymList.Sort(MultiPlayerGame.CompareToIncreasing);
            }
            index = ymList.IndexOf(mpGameObj);
            if (index >= MpGameList.instance.yourMovePanels.Count)
            {
                MpGameList.instance.yourMovePanels.Add(g);
            }
            else
            {
                MpGameList.instance.yourMovePanels.Insert(index, g);
            }
        }
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            // The visible list is rebuilt only while home is showing; other screens pick up the
            // panel lists when home is shown again.
            MpGameList.instance.RepopulateMainList();
        }
        return true;
    }

    public List<MultiPlayerGame> GetYourMoveList()
    {
        // Returns the live static list, so callers see and share later changes.
        return ymList;
    }

    public void SetLastPlayedString(MultiPlayerGame obj, string word = "")
    {
        // The info block read is the last mover's: the user's own block when the user moved last,
        // and the opponent's block otherwise. The user is Player1 in this branch and Player2 in
        // the one below.
        if (User.RefId == obj.Player1RefId)
        {

            if(obj.LastPlayedBy == User.RefId)
            {
                GetLastWordScrore(obj.Player1Info["wl"], obj.Player1Info["sl"], obj);
                // An empty "wl" word list means the last mover has played nothing yet, so the
                // label reads as the user's turn.
                if (obj.Player1Info["wl"] != string.Empty)
                {
                    if (letterText == Util.PASS_WORD_TAG)
                    {
                        lastWordPlayedString = "You Passed your turn";
                    }else if (letterText == Util.SWAP_WORD_TAG)
                    {
                        lastWordPlayedString = "You used Swap";
                    }
                    else
                    {
                        lastWordPlayedString = "You played " + this.letterText + " for " + this.letterScore + " points";
                    }
                }
                else
                {
                    lastWordPlayedString = "It's your turn to play";
                }
            }
            else
            {
                GetLastWordScrore(obj.Player2Info["wl"], obj.Player2Info["sl"], obj);
                if (obj.Player2Info["wl"] != string.Empty)
                {
                    if (letterText == Util.PASS_WORD_TAG)
                    {
                        // The opponent is named by the first space-separated part of "nm"; "Ann
                        // Lee" becomes "Ann".
                        lastWordPlayedString = Regex.Split(obj.Player2Info["nm"], " ")[0] + " Passed their turn";
                    }
                    else if (letterText == Util.SWAP_WORD_TAG)
                    {
                        lastWordPlayedString = Regex.Split(obj.Player2Info["nm"], " ")[0] + " used Swap";
                    }
                    else
                    {
                        lastWordPlayedString = Regex.Split(obj.Player2Info["nm"], " ")[0] + " played " + this.letterText + " for " + this.letterScore + " points";
                    }
                }
                else
                {
                    lastWordPlayedString = "It's your turn to play";
                }
            }
        }
        else
        {
            if (obj.LastPlayedBy == User.RefId)
            {
                GetLastWordScrore(obj.Player2Info["wl"], obj.Player2Info["sl"], obj);
                if (obj.Player2Info["wl"] != string.Empty)
                {
                    if (letterText == Util.PASS_WORD_TAG)
                    {
                        lastWordPlayedString = "You Passed your turn";
                    }
                    else if (letterText == Util.SWAP_WORD_TAG)
                    {
                        lastWordPlayedString = "You used Swap";
                    }
                    else
                    {
                        lastWordPlayedString = "You played " + this.letterText + " for " + this.letterScore + " points";
                    }
                }
                else
                {
                    lastWordPlayedString = "It's your turn to play";
                }
            }
            else
            {
                GetLastWordScrore(obj.Player1Info["wl"], obj.Player1Info["sl"], obj);
                if (obj.Player1Info["wl"] != string.Empty)
                {
                    if (letterText == Util.PASS_WORD_TAG)
                    {
                        lastWordPlayedString = Regex.Split(obj.Player1Info["nm"], " ")[0] + " Passed their turn";
                    }
                    else if (letterText == Util.SWAP_WORD_TAG)
                    {
                        lastWordPlayedString = Regex.Split(obj.Player1Info["nm"], " ")[0] + " used Swap";
                    }
                    else
                    {
                        lastWordPlayedString = Regex.Split(obj.Player1Info["nm"], " ")[0] + " played " + this.letterText + " for " + this.letterScore + " points";
                    }
                }
                else
                {
                    lastWordPlayedString = "It's your turn to play";
                }
            }
        }
        // The label is written only when the board controller exists; lastWordPlayedString is kept
        // in any case.
        if(GameController.data != null)
        {
            GameController.data.LastWordPlayed.text = lastWordPlayedString;
            Debug.Log("last word played is: "+ lastWordPlayedString);
        }
        
    }

    /// <summary>
    /// wordList is a comma-separated list of moves, each move a colon-separated list of word ids;
    /// only the last move is read, and score is the matching comma-separated score list.
    /// </summary>
    public void GetLastWordScrore(string wordList, string score, MultiPlayerGame obj)
    {
        if (wordList == string.Empty)
        {
            this.letterText = string.Empty;
            return;
        }
        string[] sArray = wordList.Split(',');
        string[] scoreArray = score.Split(',');
        string lastWord = sArray[sArray.Length-1];
        string[] wListCode = lastWord.Split(':');
        // A last id equal to the pass or swap code sets the matching tag and returns without
        // touching letterScore.
        if (wListCode[wListCode.Length - 1] == (Util.PASS_MOVE_CODE).ToString()) 
        {
            this.letterText = Util.PASS_WORD_TAG;
            return;
        }
        if (wListCode[wListCode.Length - 1] == (Util.SWAP_MOVE_CODE).ToString())
        {
            this.letterText = Util.SWAP_WORD_TAG;
            return;
        }
        string[] actLWord = new string[wListCode.Length];
        this.letterScore = scoreArray[scoreArray.Length - 1];
        for (int i = 0; i < actLWord.Length; i++)
        {
            Debug.Log("last word is : " + wListCode[i]);
            // Each word id is turned back into its word; GameController.GetWordForIndex is
            // expected to return lowercase text, matching the lowercase comparison below.
            actLWord[i] = GameController.GetWordForIndex(Convert.ToInt32(wListCode[i]));
            Debug.Log(actLWord[i]); 
        }

        // The last NewLetterIds entry repeats the one before it, as PerformBotMove and
        // CreateRequestForBotGame store it, so it is skipped. Each id is split into row id /
        // TileCount and column id % TileCount; with 15 tiles, 112 is row 7, column 7.
        string[] newLetterList = new string[obj.NewLetterIds.Length - 1];
        for (int i = 0; i < obj.NewLetterIds.Length-1; i++)
        {
            newLetterList[i] = obj.GridMatrix[obj.NewLetterIds[i] / Runtime.TileCount, obj.NewLetterIds[i] % Runtime.TileCount].ToString();
            Debug.Log("New Letter id is: " + newLetterList[i]);
        }

        List<int> wordScoreList = new List<int>();
        foreach (var item in actLWord)
        {
            Debug.Log("wd is: " + item);
            int newLetterCount = 0;
            for (int j = 0; j < newLetterList.Length; j++)
            {
                // Each placed tile counts once if its letter occurs in the word; with new tiles C,
                // A and T, "cat" scores 3 and "at" scores 2.
                if (item.Contains(newLetterList[j].ToLower()))
                {
                    newLetterCount = newLetterCount + 1;
                }
            }
            wordScoreList.Add(newLetterCount);
        }

        // Assume max score index is 0
        int maxScoreIndex = 0;

        // Find the index of maximum word score
        for (int i = 0; i < wordScoreList.Count; i++)
        {
            // A plain scan for the largest count; the strict comparison keeps the earlier word on
            // a tie, so "cat" is chosen over a later word that also scores 3.
            if (i == wordScoreList.Count-1)
            {
                break;
            }
            if (wordScoreList[maxScoreIndex] < wordScoreList[i+1])
            {
                maxScoreIndex = i + 1;
            }
        }

        this.letterText = actLWord[maxScoreIndex].ToUpper();

    }
    
    public void ContinueGame(MultiPlayerGame obj)
    {
        if (GameController.data != null)
        {
            // A bot move waiting on the board's animation is started before another game is
            // opened.
            GameController.data.MakeBotMoveAfterAnimation();
        }
        
        if (FTUE.Ftue && MpGameList.instance.ftueRandomClicked){
            // When ftue continues
            FTUE.instance.ftueAfterRandom.SetActive(false);
            FTUE.instance.ShowNextFtueScreen();
        }
        // When the banner is showing, this call came from clicking it: the banner is stopped and
        // the screen under it is hidden, since the board is about to replace it.
        if (instance.notifCanvas.activeSelf)
        {
            CrossButtonClickedOnInPlayNotif();
            if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                Track.TrackCounter("push", "click", "your_turn", "main", "", "", "", "", "");
            } else if (Util.curScreen == Util.SCREEN_BOARD) { 
                Track.TrackCounter("push", "view", "your_turn", "game", "", "", "", "", "");
            }
            HideCurrentScreen(Util.curScreen);
            Debug.Log("Hiding the IN-Play Notif");
        }
        Util.curScreen = Util.SCREEN_BOARD;
        // The board works on a clone, so changes made during play do not reach the copy held in
        // the game lists.
        GameController.currentGame = obj.Clone();
        if (obj.GameOver)
        {
            Debug.Log("Game is Over Will show the game over screen ");
            ShowGameOverScreen();
            dontShowGameOver = true;
            GameOverScreen.instance.PopulateScreenAndAttachButton(obj);
            // The first viewing of a finished game marks its result as seen and syncs it; later
            // viewings are only tracked.
            if(!obj.Results){
                obj.Results = true;
                obj.SyncCurrentGame(false, false);
            }
            else{
                if (User.RefId == obj.Player1RefId) {
                    Track.TrackCounter("main", "play", "completed", "view", "", Friends.typeOfFriend(obj.Player2RefId), obj.Player2RefId, "", "");
                } else {
                    Track.TrackCounter("main", "play", "completed", "view", "", Friends.typeOfFriend(obj.Player1RefId), obj.Player1RefId, "", "");
                }
            }
        }
        else
        {
            string track_c = "";
            if (obj.isMyMove()) {
                track_c = "your_move";
            } else {
                track_c = "their_move";
            }
            Track.TrackCounter("main", "play", track_c, "view", "", obj.GameId, obj.GetOpponentRefId(), "", "");
            // When the user is Player2 and the game still has status 0, the start screen is shown
            // instead of the board, with Util.curScreen set to 9 so GetScreenNo passes 9 through.
            if (obj.Player2RefId == User.RefId && obj.GameStatus == 0)
            {
                Debug.Log("Game status is: " + obj.GameStatus);
                Util.curScreen = 9;
                screenNo = GetScreenNo(Util.curScreen);
                Debug.Log("MP GAME ID IS: " + obj.GameId);
                if (scrabblePrefabContainer.activeSelf)
                {
                    scrabblePrefabContainer.SetActive(false);
                }
                mainCamera.SetActive(true);
                mainCanvas.SetActive(true);
                ShowGameStartScreen(obj, screenNo);
            }
            else
            {
                scrabblePrefabContainer.SetActive(false);
                mainCamera.SetActive(true);
                mainCanvas.SetActive(true);
                ShowGameScreen();
            }
        }
    }
    
    /// <summary>
    /// The argument is not read; the screen to hide is chosen from Util.curScreen, and screens
    /// other than these four stay as they are.
    /// </summary>
    private void HideCurrentScreen(int currScreen){
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            MpGameList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
        {
            CreateScreen.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
        {
            FbFriendList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
        {
            ProfileScreen.instance.Hide();
        }
    }
    /// <summary>
    /// Statuses are stored from Player1's point of view, so Player2 gets mirrored labels; WIN_STATE
    /// reads "YOU WON" for Player1 and "YOU LOST" for Player2. A status that matches none gives an
    /// empty string.
    /// </summary>
    public string GetGameStatus(MultiPlayerGame obj)
    {
        if (User.RefId == obj.Player1RefId)
        {
            gameStatus = obj.GameStatus;
            if (gameStatus == Util.NOT_INITIALIZED_STATE_1)
            {
                return "YOU DECLINED";
            }
            else if (gameStatus == Util.NOT_INITIALIZED_STATE_2)
            {
                return "THEY DECLINED";
            }
            else if (gameStatus == Util.WIN_STATE)
            {
                return "YOU WON";
            }
            else if (gameStatus == Util.LOSS_STATE)
            {
                return "YOU LOST";
            }
            else if (gameStatus == Util.RESIGN_STATE_1)
            {
                return "YOU RESIGNED";
            }
            else if (gameStatus == Util.RESIGN_STATE_2)
            {
                return "THEY RESIGNED";
            }
            else if (gameStatus == Util.DRAW_STATE)
            {
                return "IT'S A DRAW";
            }
            else if (gameStatus == Util.LOSS_FORFEIT)
            {
                return "GAME EXPIRED";
            }
            else if (gameStatus == Util.WIN_FORFEIT)
            {
                return "YOU WON";
            }
        }
        else
        {
            gameStatus = obj.GameStatus;
            Debug.Log("Inside gr panel maker2" + gameStatus);
            if (gameStatus == Util.NOT_INITIALIZED_STATE_1)
            {
                return "THEY DECLINED";
            }
            else if (gameStatus == Util.NOT_INITIALIZED_STATE_2)
            {
                return "YOU DECLINED";
            }
            else if (gameStatus == Util.WIN_STATE)
            {
                return "YOU LOST";
            }
            else if (gameStatus == Util.LOSS_STATE)
            {
                return "YOU WON";
            }
            else if (gameStatus == Util.RESIGN_STATE_1)
            {
                return "THEY RESIGNED";
            }
            else if (gameStatus == Util.RESIGN_STATE_2)
            {
                return "YOU RESIGNED";
            }
            else if (gameStatus == Util.DRAW_STATE)
            {
                return "IT'S A DRAW";
            }
            else if (gameStatus == Util.LOSS_FORFEIT)
            {
                return "YOU WON";
            }
            else if (gameStatus == Util.WIN_FORFEIT)
            {
                return "GAME EXPIRED";
            }
        }
        return "";

    }

    public void ShowGameScreen()
    {
        Util.curScreen = Util.SCREEN_BOARD;
        // The menu camera and canvas are turned off while the board container is on, so only one
        // of the two is shown at a time.
        mainCamera.SetActive(false);
        mainCanvas.SetActive(false);
        scrabblePrefabContainer.SetActive(true);
        SetLastPlayedString(GameController.currentGame);
    }

    public void RematchButtonClicked(MultiPlayerGame obj)
    {
        // The rematch source is chosen by which game-over view is open: the board's game-over
        // screen, the board's restart button, or the menu game-over screen. In each case the new
        // opponent is the other player, and a ref id containing %BOT% selects the bot constructor.
        if (gameOverScreen.activeSelf)
        {
            GameOverScreen.instance.Close();
        }
        MultiPlayerGame newGame = new MultiPlayerGame();
        if (GameController.data != null && GameController.data.gameOverScreen.activeSelf)
        {
            GameController.data.gameOverScreen.SetActive(false);
            scrabblePrefabContainer.SetActive(false);
            mainCamera.SetActive(true);
            mainCanvas.SetActive(true);
            if (User.RefId == obj.Player1RefId)
            {
                if (obj.GetOpponentRefId().Contains("%BOT%"))
                {
                    newGame.CreateNewBotGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                }
                else
                {
                    newGame.CreateNewGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                }
            }
            else
            {
                if (obj.GetOpponentRefId().Contains("%BOT%"))
                {
                    newGame.CreateNewBotGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                }
                else
                {
                    newGame.CreateNewGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                }
            }
            Track.TrackCounter("dialog", obj.GameId, "", "game_over", "rematch", "", "","", "");
            GameController.currentGame = newGame;
            screenNo = GetScreenNo(Util.curScreen);
            Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
            ShowGameStartScreen(newGame, screenNo);
        }
        else if (GameController.data!=null && GameController.data.restartMatchButton.activeSelf)
        {
            scrabblePrefabContainer.SetActive(false);
            mainCamera.SetActive(true);
            mainCanvas.SetActive(true);
            if (User.RefId == obj.Player1RefId) {
                if (obj.GetOpponentRefId().Contains("%BOT%")) {
                    newGame.CreateNewBotGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                } else {
                    newGame.CreateNewGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                }
                Track.TrackCounter("game", newGame.GameId, "rematch", "", "", "", obj.Player2RefId, "", "");
            } else {
                if (obj.GetOpponentRefId().Contains("%BOT%")) {
                    newGame.CreateNewBotGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                } else {
                    newGame.CreateNewGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                }
                Track.TrackCounter("game", newGame.GameId, "rematch", "", "", "", obj.Player1RefId, "", "");
            }
            
            GameController.currentGame = newGame;
            screenNo = GetScreenNo(Util.curScreen);
            Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
            // Passes the start-game screen number itself and sets the rematch flag, so this start
            // is tracked as "rematch" rather than against a previous screen.
            ShowGameStartScreen(newGame, Util.curScreen, false, true);
        }
        else 
        {
            if (User.RefId == obj.Player1RefId)
            {
                if (obj.GetOpponentRefId().Contains("%BOT%"))
                {
                    newGame.CreateNewBotGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                }
                else
                {
                    newGame.CreateNewGame(obj.Player2RefId, obj.Player2Info["fid"], obj.Player2Info["nm"]);
                }
            }
            else
            {
                if (obj.GetOpponentRefId().Contains("%BOT%"))
                {
                    newGame.CreateNewBotGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                }
                else
                {
                    newGame.CreateNewGame(obj.Player1RefId, obj.Player1Info["fid"], obj.Player1Info["nm"]);
                }
            }
            Track.TrackCounter("dialog", obj.GameId, "", "game_over", "rematch", "", "", "", "");
            GameController.currentGame = newGame;
            Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
            // The menu game-over path passes no screen number, so the default 0 is tracked.
            ShowGameStartScreen(newGame);


        }
    }

    void SaveAllOpenGames()
    {
        // Sorting uses MultiPlayerGame's own comparison and reorders mlGameList in memory, not
        // only in the file.
        mlGameList.Sort();
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.persistentDataPath + "/openGames.dat", FileMode.Create);
        bf.Serialize(file, mlGameList);
        file.Close();
    }

    List<MultiPlayerGame> LoadAllOpenGames()
    {

        // Util.LoadFromFile gives null when nothing is loaded, which InitialLoad treats as having
        // no saved open games.
        object returnObtained = Util.LoadFromFile("openGames.dat");
        if (returnObtained != null) {
            return (List<MultiPlayerGame>)returnObtained;
        }
        return null;
    }

    public void UpdateGameAsCompleted(MultiPlayerGame mpGameObj, bool force = false)
    {
        
        bool yourMove = false, theirMove = false, gameResult = false;
        // The game is taken out of the open lists, with flags recording which panel list its panel
        // belongs to.
        foreach (MultiPlayerGame gObj in mlGameList)
        {
            if (gObj.GameId == mpGameObj.GameId)
            {
                openGameRidMap.Remove(gObj.GetOpponentRefId());
                mlGameList.Remove(gObj);
                if (gObj.LastPlayedBy == User.RefId)
                {
                    tmList.Remove(gObj);
                    theirMove = true;
                    if (tmList.Count == 0)
                    {
                        MpGameList.instance.theirMoveType.SetActive(false);
                    }
                }
                else
                {
                    ymList.Remove(gObj);
                    yourMove = true;
                    if (ymList.Count == 0)
                    {
                        MpGameList.instance.yourMoveType.SetActive(false);
                    }
                }
                break;
            }
        }
        foreach (MultiPlayerGame mObj in compGameList)
        {
            if (mObj.GameId == mpGameObj.GameId)
            {
                // A game still in grList moves on to the completed lists; one already in cmpList
                // is replaced only when force is set. Otherwise the method returns here, after the
                // open-list removal above and before any save.
                if (grList.Contains(mObj))
                {
                    grList.Remove(mObj);
                    gameResult = true;
                    if (grList.Count == 0)
                    {
                        MpGameList.instance.gameResultType.SetActive(false);
                    }
                } 
                else if(force){
                    cmpList.Remove(mObj);
                } 
                else 
                {
                    return;
                }
                compGameList.Remove(mObj);
                break;
            }
        }
        // The incoming object replaces any stored copy, so later lookups see its status and result
        // flags.
        compGameList.Add(mpGameObj);
        LocalNotifHandler.instance.ManageForfeitNotif(mpGameObj);
        GameObject g;
        Dictionary<string, GameObject> mapToUse = MpGameList.instance.HomePanelMap;
        if (!mapToUse.ContainsKey(mpGameObj.GameId))
        {
            g = Instantiate(playerListPrefab);
            mapToUse.Add(mpGameObj.GameId, g);
        }
        else
        {
            mapToUse.TryGetValue(mpGameObj.GameId, out g);
            if (yourMove)
            {
                MpGameList.instance.yourMovePanels.Remove(g);
            } 
            else if (theirMove)
            {
                MpGameList.instance.theirMovePanels.Remove(g);
            }
            else if (gameResult)
            {
                MpGameList.instance.gameResultPanels.Remove(g);
            }
            else 
            {
                MpGameList.instance.completedGamesPanels.Remove(g);
            }
        }
        // A forfeited game needs no result screen, so it is marked as seen and synced before it is
        // filed.
        if (mpGameObj.GameStatus == Util.LOSS_FORFEIT ||
            mpGameObj.GameStatus == Util.WIN_FORFEIT)
        {
            if(!mpGameObj.Results) {
                mpGameObj.Results = true;
                mpGameObj.SyncCurrentGame(false, false);
            }
        }
        // Games whose result has been seen go to the completed panels and update the win, loss and
        // draw totals; others go to the result panels.
        if (mpGameObj.Results) 
        {
            cmpList.Add(mpGameObj);
            MpGameList.instance.PopulateCompletedGamesPanel(g, mpGameObj);
            MpGameList.instance.completedGamesPanels.Add(g);
            Game.UpdateWinParameters(mpGameObj);
            Game.UpdateLossParameters(mpGameObj);
            Game.UpdateDrawParameters(mpGameObj);

            // Keeps the ten newest completed games by dropping the front of cmpList, which assumes
            // completedGamesPanels is in the same order. With 13 entries, indexes 2, 1 and 0 are
            // removed from compGameList, their panels are detached and destroyed, and the first
            // three entries of both lists are cut.
            if (cmpList.Count > 10) 
            {
                var extraCount = cmpList.Count - 10;
                for (int i = extraCount-1; i >= 0; i--) 
                {
                    compGameList.Remove(cmpList[i]);
                    MpGameList.instance.completedGamesPanels[i].transform.SetParent(null);
                    Destroy(MpGameList.instance.completedGamesPanels[i]);
                }
                cmpList.RemoveRange(0, extraCount);
                MpGameList.instance.completedGamesPanels.RemoveRange(0, extraCount);
            }
        }
        else 
        {
            grList.Add(mpGameObj);
            MpGameList.instance.PopulateGameResultsPanel(g, mpGameObj);
            MpGameList.instance.gameResultPanels.Add(g);
        }

        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            MpGameList.instance.RepopulateMainList();
        }

        SaveAllOpenGames();
        SaveAllCompletedGames();
    }

    /// <summary>
    /// Replaces the file with the whole compGameList on each call.
    /// </summary>
    void SaveAllCompletedGames()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.persistentDataPath + "/completedGames.dat", FileMode.Create);
        bf.Serialize(file, compGameList);
        file.Close();
    }

    List<MultiPlayerGame> LoadAllCompletedGames()
    {
        // The using declaration disposes the stream when the block ends, after the explicit Close,
        // so a failed deserialize does not leave the file open.
        if (File.Exists(Application.persistentDataPath + "/completedGames.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using FileStream file = File.Open(Application.persistentDataPath + "/completedGames.dat", FileMode.OpenOrCreate);
            List<MultiPlayerGame> ret = (List<MultiPlayerGame>)bf.Deserialize(file);
            file.Close();
            return ret;
        }
        return null;
    }

    public void ShowFacebookFriendsList(Boolean fromPanel = false, Boolean fromFloating = false)
    {
        if (FbFriendList.instance == null)
        {
            facebookList.SetActive(true);
        }
        else
        {
            FbFriendList.instance.Show();
        }
        // The screen to return to is recorded before Util.curScreen changes; the floating screen
        // is stored explicitly because Util.curScreen reads as home there.
        if (fromFloating)
        {
            FbFriendList.instance.LastScreen = Util.SCREEN_MULTIPLAYER_FLOATING;
        }
        else
        {
            FbFriendList.instance.LastScreen = Util.curScreen;
        }
        Util.curScreen = Util.SCREEN_MULTIPLAYER_FRIENDS3;
        // Opened from the footer, the footer stays and highlights friends; from anywhere else the
        // footer is hidden.
        if (fromPanel)
        {
            UpdateBottomPanel();
        }
        else
        {
            bottomPanel.SetActive(false);
        }
        
        FbFriendList.instance.PostShow();
    }

    void CreateNewFbGame(Friend2 obj)
    {
        if (!CheckForInternet())
        {
            ShowInPlayNotif("", "noInternet");
            return;
        }

        MultiPlayerGame newGame = new MultiPlayerGame();
        // The friend's ref id is taken from the first game-friend entry with the same name, and
        // the argument object is updated; with no match it keeps the ref id it arrived with.
        foreach (Friend2 friend in Friends.psFriends)
        {
            if (obj.Name == friend.Name)
            {
                obj.RefId = friend.RefId;
                break;
            }
        }
        newGame.CreateNewGame(obj.RefId, obj.FbId, obj.Name);
        GameController.currentGame = newGame;
        screenNo = GetScreenNo(Util.curScreen);
        Util.curScreen = Util.SCREEN_MULTIPLAYER_START_GAME;
        ShowGameStartScreen(newGame, screenNo);
    }

    public void CreateScreenButtonClicked(Boolean fromMain = false)
    {
        // In FTUE variant 2, a run that has not resumed moves on to the next FTUE step, while a
        // run with FTUE_MID_RESUME set ends the first-time flow. Both clear FTUE_MID_RESUME and
        // then go on to the create screen.
        if (FTUE.Ftue && FTUE.FtueVariant == 2 && !FTUE.FtueResumed) {
            Track.TrackCounter("ftue", "ftue_13", "create_game", "", "", "", "", "", "");
            FTUE.instance.ftueCreateGame.SetActive(false);
            PlayerPrefs.DeleteKey("FTUE_MID_RESUME");
            PlayerPrefs.Save();
            FTUE.instance.ShowNextFtueScreen();
        } else if (FTUE.FtueVariant == 2 && PlayerPrefs.HasKey("FTUE_MID_RESUME")) {
            Track.TrackCounter("ftue", "ftue_13", "create_game", "", "", "", "", "", "");
            FTUE.instance.ftueCreateGame.SetActive(false);
            PlayerPrefs.DeleteKey("FTUE_MID_RESUME");
            PlayerPrefs.Save();
            FTUE.Ftue = false;
        }
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            MpGameList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
        {
            FbFriendList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
        {
            ProfileScreen.instance.Hide();
        }
        if (fromMain) {
            Track.TrackCounter("main", "footer", "game", "create", "", "", "", "", "");
        } else {
            Track.TrackCounter("main", "footer", "create", "view", "", "", "", "", "");
        }
        Track.TrackCounter("create_game", "view", "main", "", "", "", "", "", "");
        ShowCreateGameScreen();
    }
    public void FriendsButtonClicked()
    {
        // While Fb permissions are still listed, the button starts a login instead of opening the
        // list.
        if (FaceBookInitializer.PermissionList.Count > 0)
        {
            FaceBookInitializer.instance.Login();
            return;
        }
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            MpGameList.instance.Hide();

        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
        {
            CreateScreen.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
        {
            ProfileScreen.instance.Hide();
        }
        Track.TrackCounter("main", "footer", "friends", "view", "", "", "", "", "");
        ShowFacebookFriendsList(true);
    }
    public void GamesButtonClicked()
    {
        // The home screen is not hidden here, since ShowMultipleGameScreen shows it again.
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
        {
            CreateScreen.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
        {
            FbFriendList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
        {
            ProfileScreen.instance.Hide();
        }
        ShowMultipleGameScreen();
    }

    public void CloseButtonPressed()
    {
        gameOverScreen.SetActive(false);
    }

    IEnumerator CheckInternet(Action<bool> done)
    {
        // The result is passed to the callback once the request finishes; any request error counts
        // as no connection.
        WWW www = new WWW("http://www.google.com");
        yield return www;
        if (www.error != null)
        {
            Debug.Log("NO internet" + www.error);
            done(false);
        }
        else
        {
            done(true);
        }
    }

    /// <summary>
    /// Starts a fresh check and returns the result of the previous one, because the coroutine fills
    /// internetAvailable only when its request ends; before any check has ended the field's default
    /// of false is returned.
    /// </summary>
    public bool CheckForInternet()
    {
        StartCoroutine(CheckInternet((connected) =>
        {
            if (connected)
            {
                internetAvailable = true;
            }
            else
            {
                internetAvailable = false;
                Debug.Log("Internet NO");
            }
        }));
        return internetAvailable;
    }

    public void ShowInPlayNotif(string refId, string msgTypeOrMessage)
    {
        Debug.Log("in-Play notif is getting called");
        // Old click listeners are removed so an earlier banner's action cannot fire; callers add
        // the new listener after this call, as PerformBotMove does.
        notifCanvas.GetComponent<Button>().onClick.RemoveAllListeners();
        if (msgTypeOrMessage == "chat" || msgTypeOrMessage == "moveNotif" || msgTypeOrMessage == "nudgeNotif")
        {
            string fbId="";
            string name="";
            // The sender's name and id come from the first open game with that ref id, then from
            // the server's random-player list, and fall back to "Someone".
            foreach (MultiPlayerGame mpGame in mlGameList)
            {
                if (mpGame.Player1RefId == refId)
                {
                    fbId = mpGame.Player1Info["fid"];
                    name = mpGame.Player1Info["nm"];
                    break;
                }
                else if (mpGame.Player2RefId == refId)
                {
                    fbId = mpGame.Player2Info["fid"];
                    name = mpGame.Player2Info["nm"];
                    break;
                }
                name = "";
            }
            if(name == "" || name == ""){
                foreach (var rp in randomPlayersFromServer.list){
                    if (rp.GetField("r").str == refId){
                        fbId = rp.GetField("fb").str;
                        name = rp.GetField("n").str;
                        break;
                    }
                }
            }
            if (name == "" || name == "")
            {
                name = "Someone";
            }
            StartCoroutine(notifCanvasProfileImage.GetComponent<LoadImage>().LoadUserData(fbId, name, ""));
            if (msgTypeOrMessage == "chat")
            {
                notifCanvasText.GetComponent<Text>().text = name + " messaged you";
                if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                    Track.TrackCounter("push", "view", "chat", "main", "", "", "", "", "");
                } else if (Util.curScreen == Util.SCREEN_BOARD) { 
                    Track.TrackCounter("push", "view", "chat", "game", "", "", "", "", "");
                }
            }
            else if (msgTypeOrMessage == "moveNotif")
            {
                Debug.Log("Showing Move in-play notif");
                notifCanvasText.GetComponent<Text>().text = name + " played their move";
                if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                    Track.TrackCounter("push", "view", "your_turn", "main", "", "", "", "", "");
                } else if (Util.curScreen == Util.SCREEN_BOARD) { 
                    Track.TrackCounter("push", "view", "your_turn", "game", "", "", "", "", "");
                }
            }
            // The running animation is kept in notifAnimation so the close button can stop it.
            StartCoroutine(notifAnimation = PlayNotifAnimation());
        }
        else if (msgTypeOrMessage == "noInternet")
        {
            notifCanvasText.GetComponent<Text>().text = "No internet detected";
            StartCoroutine(notifAnimation = PlayNotifAnimation());
        }
        else if (msgTypeOrMessage == "internetConnected")
        {
            notifCanvasText.GetComponent<Text>().text = "Connected to internet";
            StartCoroutine(notifAnimation = PlayNotifAnimation());
        }
        else 
        {
            // Any message type not listed above is shown as the banner text itself.
            notifCanvasText.GetComponent<Text>().text = msgTypeOrMessage;
            StartCoroutine(notifAnimation = PlayNotifAnimation());
        }
    }

    IEnumerator PlayNotifAnimation()
    {
        Debug.Log("Playing In-Play Notif");
        notifCanvas.SetActive(true);
        // A lower drop position is used on the board, while loading, or with ads variant 0.
        // Otherwise the banner drops further.
        if (Util.curScreen == Util.SCREEN_BOARD || loadingAnimationPanel.activeSelf)
        {
            notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(-81f, 0.3f);
        }
        else if (AdNetwork.instance.adsVariant == 0)
        {
            notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(-81f, 0.3f);
        }
        else
        {
            notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(-210f, 0.3f);
        }
        // After three seconds the banner starts sliding back to y 92 and is hidden 0.1 seconds
        // later, before the 0.3 second slide ends, and then the default profile sprite is restored
        // for the next banner.
        yield return new WaitForSeconds(3);
        notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(92f, 0.3f);
        yield return new WaitForSeconds(0.1f);
        notifCanvasProfileImage.GetComponent<Image>().sprite = notifProfileImage;
        notifCanvas.SetActive(false);
    }

    IEnumerator PlayInternetNotifAnimation()
    {
        // Waits one second, starts the slide up and hides the banner in the same frame.
        yield return new WaitForSeconds(1);
        notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(92f, 0.3f);

        notifCanvas.SetActive(false);
    }

    public void CrossButtonClickedOnInPlayNotif()
    {
        // Stops the animation stored by the last ShowInPlayNotif call and resets the banner the
        // way the animation's end would.
        StopCoroutine(notifAnimation);
        notifCanvas.SetActive(false);
        notifCanvas.GetComponent<RectTransform>().DOAnchorPosY(92f, 0.3f);
        notifCanvasProfileImage.GetComponent<Image>().sprite = notifProfileImage;
    }
    
    void Update()
    {
        // Nothing in Update runs while an Fb login is in progress, including the launch work and
        // bot moves.
        if (FaceBookInitializer.fbLogInProgress) {
            return;
        }
        // Runs once after both Start has finished and the background trie has loaded, whichever
        // happens later; received notifications and the bot generation queue need the dictionary.
        if (appLoaded && dictionaryLoaded && !launchStuffDone)
        {
            launchStuffDone = true;
            FirebaseNotificationInitializer.instance.HandleAllReceivedNotifs();
            LocalNotifHandler.instance.TriggerLocalNotif();
            TriggerBotMoveForGames();
        }
        // The back key is ignored during the first-time flow; on other screens it closes the top
        // popup or goes back, and on home with nothing open, or on the login screen, it asks to
        // quit.
        if (Input.GetKeyDown(KeyCode.Escape) && (!FTUE.Ftue))
        {
            if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
            {
                if (MpGameList.instance.FloatingScreenActive)
                {
                    MpGameList.instance.FloatingButtonClicked();
                }
                else if (MpGameList.instance.rateUsPopup.activeSelf)
                {
                    RatePopup.instance.Hide();
                }
                else if (MpGameList.instance.returningPlayerPopup.activeSelf)
                {
                    ReturningPlayer.instance.Hide();
                }
                else
                {
                    ShowExitGamePopup();
                }
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN)
            {
                ShowExitGamePopup();
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
            {
                GamesButtonClicked();
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
            {
                FbFriendList.instance.Back();
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_ANONYMOUS_LOGIN)
            {
                AnonymousLogin.instance.Back();
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_PROFILE)
            {
                GamesButtonClicked();
            }
            else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_MFS)
            {
                MFS.instance.Back();
            }
        }
        
        // Delivers at most one computed bot move per frame, and only when the board is not running
        // a bot move. In the first-time flow moves are held back unless random play was clicked,
        // or the flow is variant 2 past move index 2, since && binds tighter than ||.
        if (gamesToPerform.Count > 0){
            if(GameController.data == null || !GameController.data.BotMoveInProgress){
                if(!FTUE.Ftue || MpGameList.instance.ftueRandomClicked || FTUE.FtueVariant == 2 && FTUE.MoveIndex > 2){
                    ScheduleBotMove(gamesToPerform[0]);
                    gamesToPerform.RemoveAt(0);
                }
            }
        }
    }
    public void ShowExitGamePopup()
    {
        if (QuitScreen.instance == null)
        {
            quitScreen.SetActive(true);
        }
        else
        {
            QuitScreen.instance.Show();
        }
        // The exit popup receives the screen it covers before Util.curScreen changes to the exit
        // prompt.
        QuitScreen.instance.PostShow(Util.curScreen);
        Util.curScreen = Util.SCREEN_MULTIPLAYER_EXIT_PROMPT;

    }
    public void ProfileButtonClicked()
    {
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME)
        {
            MpGameList.instance.Hide();

        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_FRIENDS3)
        {
            FbFriendList.instance.Hide();
        }
        else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
        {
            CreateScreen.instance.Hide();
        }
        Track.TrackCounter("main", "footer", "profile", "view", "", "", "", "", "");
        ShowProfileScreen();
    }

    public void ComingSoonButtonClicked(string track_c) {
        Track.TrackCounter("main", "footer", track_c, "view", "", "", "", "", "");
        Util.ShowMessage("Coming Soon!");
    }
    public void LoadImageToObject(GameObject g, string fbId, string name, string fbUrl = "")
    {
        // The object must carry a LoadImage component, and the load runs as a coroutine on this
        // controller.
        StartCoroutine(g.transform.GetComponent<LoadImage>().LoadUserData(fbId, name, fbUrl));
    }
    public void ResetData()
    {
        mlGameList.Clear();
        openGameRidMap.Clear();
        compGameList.Clear();
        ymList.Clear();
        tmList.Clear();
        cmpList.Clear();
        grList.Clear();
        // Panels are detached before being destroyed, and the home list gets fresh panel
        // containers so no reference to a destroyed object remains.
        if (MpGameList.instance != null)
        {
            foreach (KeyValuePair<string, GameObject> entry in MpGameList.instance.HomePanelMap)
            {
                entry.Value.transform.SetParent(null);
                Destroy(entry.Value);
            }
            MpGameList.instance.HomePanelMap = new Dictionary<string, GameObject>();
            MpGameList.instance.completedGamesPanels = new List<GameObject>();
            MpGameList.instance.gameResultPanels = new List<GameObject>();
            MpGameList.instance.theirMovePanels = new List<GameObject>();
            MpGameList.instance.yourMovePanels = new List<GameObject>();
        }
    }

    public void PlayWithBestMatch(BestMatchPanel bObj)
    {
        if (!CheckForInternet())
        {
            ShowInPlayNotif("", "noInternet");
            return;
        }
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
            Track.TrackCounter("main", "footer", "game", "best_match", "", "", "", "", "");
            MpGameList.instance.Hide();
        } else if (Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE) {
            Track.TrackCounter("create", "start", "create_game", "best_match", "", "", "", "", "");
            CreateScreen.instance.Hide();
        }
        // The panel's position in the best-match list is used only for tracking.
        int index = bObj.Index;
        Library.FriendListInfo obj = bObj.Info;
        if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
            Track.TrackCounter("main", "start", "best_match", "play", $"{index}", Friends.typeOfFriend(obj.refId), obj.refId, "", "");
        } else {
            Track.TrackCounter("create", "best_match", "play", $"{index}", Friends.typeOfFriend(obj.refId), obj.refId, "", "", "");
            Track.TrackCounter("create", "start", "create_game", "best_match", "", "", "", "", "");    
        }
        
        // Passes fromBestMatch so the start is tracked as a best-match game.
        StartNewGame(obj, true);
    }

    private void OnApplicationPause(bool pause)
    {
        // On pause, game data is saved and synced, and notifications are scheduled for the
        // platform.
        if (pause) {
            AdNetwork.adShown = false;
            Game.SaveGameData();
            Game.SyncGameData();
            UnityEngine.Debug.Log("app paused" + PlayerPrefs.HasKey("FIRST_LAUNCH") + " "
                    + !PlayerPrefs.HasKey("MPBOT_START"));

            // Without INITIAL_DATA the FIRST_LAUNCH key is removed, so the next Start takes the
            // first-launch path again.
            if(!PlayerPrefs.HasKey("INITIAL_DATA")){
                PlayerPrefs.DeleteKey("FIRST_LAUNCH");
                PlayerPrefs.Save();
            }

            // The bot-start notification is scheduled once per install, after a session that has
            // FIRST_LAUNCH.
            if (PlayerPrefs.HasKey("FIRST_LAUNCH") && !PlayerPrefs.HasKey("MPBOT_START")) {
                LocalNotification.ScheduleMpBotStartGame();
                PlayerPrefs.SetInt("MPBOT_START", 1);
                PlayerPrefs.Save();
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                LocalNotification.RescheduleAllNotifsIos();
            } else if (Application.platform == RuntimePlatform.Android) {
                Debug.Log("Scheduling daily notif");
                LocalNotifHandler.instance.ExportNotifInfo();
                LocalNotification.ScheduleDailyForfeitAlarm();
            }
            
            // Fires a minimize event once per install, with the current screen number appended to
            // the event name.
            if (!PlayerPrefs.HasKey("minimize")) {
                Library.FirebaseEvents.FireFirebaseEvent("minimize" + Util.curScreen);
                PlayerPrefs.SetInt("minimize", 1);
                PlayerPrefs.Save();
            }
        }
        else
        {
            // Skipped on the call from Awake, where appResume is still zero; later resumes check
            // local notifications and, on the home screen outside the first-time flow, show the
            // returning-player popup or check for the rate popup.
            if (appResume != 0)
            {
                // Local notifications are triggered only when the app and dictionary are ready;
                // otherwise the launch block in Update handles them.
                if (LocalNotifHandler.instance != null && appLoaded && dictionaryLoaded)
                {
                    LocalNotifHandler.instance.TriggerLocalNotif();
                }
                if (!FTUE.Ftue) {
                    if (MpGameList.instance != null && Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME){
                        if(ReturningPlayer.CheckForReturningPlayer()){
                            if(ReturningPlayer.TempList == null){
                                Game.LoadRandomPlayersFromLocal();
                            }
                            MpGameList.instance.returningPlayerPopup.SetActive(true);
                        }else{
                            RatePopup.CheckForRatePopUp();
                        }
                        ReturningPlayer.SetLastLaunchTime();
                    }
                }
                Game.GetBestMatchPlayers();
                
            }
            appResume = Util.GetCurrentTimestamp();
            Util.ClearLocalNotifications();
            if (openGames != null)
            {
                // subscribe again
                openGames.subscribeForNewData(User.RefId);
            }

            // Same three-day rule as in Awake: a recent launch time is moved forward, and an older
            // one is kept.
            if (Util.GetCurrentTimestamp() - Game.LastLaunchTime < 3 * Util.ONE_DAY) {
                Debug.Log("$$$$Setting last game launch time");
                Game.LastLaunchTime = Util.GetCurrentTimestamp();
            }
        }
        
    }

    /// <summary>
    /// Picks one of the game's generated moves for the bot, or a pass when there are none, then
    /// either plays it now or schedules it as a local notification carrying the move.
    /// </summary>
    public void ScheduleBotMove(MultiPlayerGame currentGame)
    {
        Debug.Log("Bot rack " + currentGame.BotRack);
        System.Random rnd = new System.Random();
        Debug.Log("bot moves found " + currentGame.PossibleMoves.Count);
        Move finalMove;
        if (currentGame.PossibleMoves.Count == 0)
        {
            // No move played, bot would pass turn
            Debug.Log("passing the move");
            finalMove = new Move();
            finalMove.Score = 0;
            finalMove.X = -1;
            finalMove.Y = -1;
            finalMove.Word = Util.PASS_MOVE_CODE.ToString();
        }
        else
        {
            List<Move> possibleMoves = new List<Move>();
            float playerScore = 0;
            int botScore = 0;
            // The user's score is read from Player1Info and the bot's from Player2Info, and the
            // runtime percentages become fractions.
            float.TryParse(currentGame.Player1Info["sc"], out playerScore);
            int.TryParse(currentGame.Player2Info["sc"], out botScore);
            float botDefeatRange = Runtime.RandomBotRange / 100f;
            float minBotRange = Runtime.MinBotRange / 100f;
            float maxBotRange = Runtime.MaxBotRange / 100f;

            // The target band keeps the bot's new total between (1 - min) and (1 + max) times the
            // user's score. With user 100, bot 80, min 10 and max 20, the bounds are 90 and 120
            // and a move must score 10 to 40.
            int maxDefeatScore =(int) (playerScore*(1f-minBotRange));

            int maxDefeatLimit = (int) (playerScore * (1f + maxBotRange));

            int minWinScore =maxDefeatScore- botScore;
            int maxWinScore = maxDefeatLimit - botScore;
            // When the bot is already ahead, only moves from 1 up to, but not including,
            // maxDefeatScore are kept, and from those the lowest-scoring ones. With user 50, bot
            // 70 and min 10, moves scoring 1 to 44 qualify.
            if(playerScore<botScore)
            {
                minWinScore = 1;
                maxWinScore = maxDefeatScore;
                List<Move> temp = new List<Move>();
                foreach (var move in currentGame.PossibleMoves)
                {
                    int wordScore = GameController.ScoreDictMap[move.Word.ToLower()];
                    // Every filter also requires the word's entry in ScoreDictMap to be at least
                    // 110.
                    if (move.Score < maxWinScore && move.Score >= minWinScore && wordScore>=110) {
                        temp.Add(move); 
                    }
                } 
                int minWordScore = GetMinWordScore(temp);
                foreach (var move in temp)
                {
                    if (move.Score == minWordScore)
                    {
                        possibleMoves.Add(move);
                    }
                }
                
            }
            else
            {
                
                foreach (var move in currentGame.PossibleMoves)
                {
                    int wordScore = GameController.ScoreDictMap[move.Word.ToLower()];
                    if (move.Score >= minWinScore && move.Score <= maxWinScore && wordScore>=110)
                    {
                        possibleMoves.Add(move);
                    }
                }
                // With no move in the band, the bot takes the highest-scoring moves at or below
                // the band's lower bound, which keeps it from pulling ahead.
                if (possibleMoves.Count == 0)
                {
                    List<Move> temp = new List<Move>();
                    foreach(var move in currentGame.PossibleMoves)
                    {
                        int wordScore = GameController.ScoreDictMap[move.Word.ToLower()];
                        if(move.Score <= minWinScore &&  wordScore>=110)
                        {
                            temp.Add(move);
                        }
                    }
                    int maxWordScore = GetMaxWordScore(temp);
                    foreach(var move in temp)
                    {
                        if(move.Score == maxWordScore)
                        {
                            possibleMoves.Add(move);
                        }
                    }
                }

            }
            // When every filter leaves nothing, the bot picks freely among all generated moves,
            // which is not empty in this branch.
            if (possibleMoves.Count == 0)
            {
                finalMove = ChoseRandomMove(currentGame.PossibleMoves);
            }
            else
            {
                finalMove = ChoseRandomMove(possibleMoves);
            }
        }

        // Only the exact %BOT% opponent, and only while BotAnimShown has not passed
        // Runtime.BotAnimToShow, gets its move played immediately: animated when its game is open
        // on the board, and applied directly otherwise.
        if (currentGame.GetOpponentRefId() == "%BOT%" && Game.BotAnimShown <= Runtime.BotAnimToShow)
        {
            if (Util.curScreen == Util.SCREEN_BOARD || Util.curScreen == Util.POSSIBLEWORDS)
            {
                if (currentGame.GameId == GameController.data.CurrentGame.GameId)
                {
                    GameController.data.PlayBotMove(finalMove);
                    GameController.data.BotMoveInProgress = false;
                } else {
                    Debug.Log("Move = " + finalMove.X + ":" + finalMove.Y + ":" + finalMove.Score + ":" + finalMove.Word);
                    PerformBotMove(currentGame.GameId, finalMove);
                }
            } else {
                UnityEngine.Debug.Log("Move = " + finalMove.X + ":" + finalMove.Y + ":" + finalMove.Score + ":" + finalMove.Word);
                PerformBotMove(currentGame.GameId, finalMove);
            }
        }
        else
        {
            // Each game keeps one notification request code, so a newer bot move for the same game
            // reuses it; new games take the counter's next value.
            int requestCode = LocalNotifHandler.instance.RequestCodeCounter;
            if (LocalNotifHandler.instance.GameRequestCode.ContainsKey(currentGame.GameId))
            {
                requestCode = Convert.ToInt32(LocalNotifHandler.instance.GameRequestCode[currentGame.GameId]);
            }
            else
            {
                LocalNotifHandler.instance.GameRequestCode.Add(currentGame.GameId, requestCode.ToString());
                LocalNotifHandler.instance.RequestCodeCounter += 1;
            }

            string opponentName = currentGame.GetOpponentName();
            JSONObject data = finalMove.GetJsonObj();
            data.AddField("gameId", currentGame.GameId);
            data.AddField("notifType", Util.BOT_MOVE_NOTIF);
            data.AddField("title", "WordWars");
            data.AddField("message", opponentName + " played their turn!");
            TimeSpan ts;
            // Named bots reply after a random 2 to 6 minutes, since the int upper bound is
            // excluded; the %BOT% opponent uses the seconds left until its timeForMove.
            if(currentGame.GetOpponentRefId() != "%BOT%")
            {
                int random_delay = UnityEngine.Random.Range(2, 7);
                ts = new TimeSpan(0, random_delay, 0);
            } else {
                ts = new TimeSpan(0, 0, (int)(currentGame.timeForMove - Util.GetCurrentTimestamp()));
            }
            Debug.Log("Setting notif for multiplayer bot " + opponentName + " after " + ts.Seconds);
            // The move JSON, game id and notification type travel in the notification's data
            // string.
            LocalNotification.SendNotification(requestCode, ts, "WordWars", opponentName + " played their turn!", new Color32(0xff, 0xff, 0xff, 255), true, true, true, "app_icon", data.Print());
        }
    }

    /// <summary>
    /// The list must not be empty; Next's upper bound is excluded, so every index from 0 to count -
    /// 1 can be chosen.
    /// </summary>
    Move ChoseRandomMove(List<Move> moveList)
    {
        System.Random rnd = new System.Random();
        int count = moveList.Count;
        int index = rnd.Next(0, count);
        return moveList[index];
    }

    /// <summary>
    /// An empty list gives 0, which matches no move in the callers' filtered lists, so they fall
    /// back to a random move.
    /// </summary>
    int GetMinWordScore(List<Move> moveList)
    {
        if (moveList.Count == 0)
        {
            return 0;
        }
        int minScore = moveList[0].Score;
        foreach(var move in moveList)
        {
            if (minScore >= move.Score)
            {
                minScore = move.Score;
            }
        }

        return minScore;
    }
    int GetMaxWordScore(List<Move> moveList)
    {
        if (moveList.Count == 0)
        {
            return 0;
        }
        int maxScore = moveList[0].Score;
        foreach (var move in moveList)
        {
            if (maxScore <= move.Score)
            {
                maxScore = move.Score;
            }
        }
        Debug.LogWarning("Player was ahead so selecting a max word score which is: "+maxScore);
        return maxScore;
    }

    /// <summary>
    /// Applies a bot move to a clone of the stored open game; a game that is no longer open is
    /// ignored.
    /// </summary>
    public void PerformBotMove(string gameId, Move m)
    {
        Debug.Log("Performing bot move for game " + gameId);
        MultiPlayerGame tempGame = null;
        foreach (MultiPlayerGame mObj in mlGameList)
        {
            if (mObj.GameId == gameId)
            {
                tempGame = mObj.Clone();
                break;
            }
        }
        if (tempGame == null)
        {
            return;
        }
        string word;
        // A pass stores the pass code as the word, so GetLastWordScrore later reads it as a pass.
        if (m.Word == (Util.PASS_MOVE_CODE).ToString())
        {
            // Condition for passing turn of bot
            Debug.Log("Word chosen " + m.Word + " " + m.Score);
            Debug.Log("Bot rack " + tempGame.BotRack);
            word = m.Word;
        }
        else
        {
            tempGame.DecodeGrid();
            int x = m.X, y = m.Y, ind=0, bagIndex;
            m.Word = m.Word.ToUpper();
            Debug.Log("Word chosen " + m.Word + " " + m.Score);
            Debug.Log("Bot rack " + tempGame.BotRack);
            List<int> newIds = new List<int>();
            // Walks the word from (X, Y) along the row or column; only empty '?' cells take a tile
            // from the rack, and cells that already hold letters are passed over. New tiles are
            // recorded as TileCount * x + y.
            for (ind = 0; ind < m.Word.Length; ind++)
            {
                string letter = m.Word[ind].ToString();
                Debug.Log(letter);
                // An exact letter from the rack is used first, then a '*' tile, which is marked on
                // the board as a joker.
                if (tempGame.GridMatrix[x, y] == '?')
                {
                    // find index of that letter in our rack
                    if (tempGame.BotRack.Contains(letter))
                    {
                        tempGame.BotRack = tempGame.BotRack.Remove(tempGame.BotRack.IndexOf(letter), 1);
                        tempGame.UpdateJokerStatus(x, y, false);
                    }
                    else if (tempGame.BotRack.Contains("*"))
                    {
                        tempGame.BotRack = tempGame.BotRack.Remove(tempGame.BotRack.IndexOf('*'), 1);
                        tempGame.UpdateJokerStatus(x, y, true);
                    }
                    else
                    {
                        // Impossible scenario, why did the bot generate this score,
                        // this should not happen
                        if (gamesToPerform == null)
                        {
                            gamesToPerform = new List<MultiPlayerGame>();
                        }
                        // The rack cannot form the word, so the clone is put back on
                        // gamesToPerform and will be picked again in Update, and the generation
                        // queue is restarted when the dictionary is loaded.
                        gamesToPerform.Add(tempGame);
                        if (dictionaryLoaded)
                        {
                            TriggerBotMoveForGames();
                        }
                        return;
                    }
                    tempGame.GridMatrix[x, y] = m.Word[ind];
                    newIds.Add(Runtime.TileCount * x + y);
                }
                if (m.IsAcross)
                {
                    y = y + 1;
                }
                else
                {
                    x = x + 1;
                }
            }
            int sc;
            // The score is added to the side that is not the user.
            if (User.RefId == tempGame.Player1RefId)
            {
                sc = m.Score + Convert.ToInt32(tempGame.Player2Info["sc"]);
                tempGame.Player2Info["sc"] = sc.ToString();
            }
            else
            {
                sc = m.Score + Convert.ToInt32(tempGame.Player1Info["sc"]);
                tempGame.Player1Info["sc"] = sc.ToString();
            }
            
            int bagCount = 0;
            foreach (int count in tempGame.LetterBag)
            {
                bagCount += count;
            }
            // Refills the bot rack up to seven tiles while the bag has tiles. Each draw is
            // weighted by how many of each letter remain in the bag. One generator serves every
            // draw, since generators made in quick succession can share a time seed.
            System.Random random = new System.Random();
            while (tempGame.BotRack.Length < 7 && bagCount > 0) {

                // Construct a random number which will be index of total letters
                // This is a position among all remaining tiles, from 0 to bagCount-1. With counts
                // A=2 and B=1, bagCount is 3, and index 2 picks B.
                int randomIndex = (int)Math.Floor(bagCount * random.NextDouble());
                char letter = 'A';
                bagIndex = 0;
                for (; bagIndex < tempGame.LetterBag.Length; bagIndex++) 
                {
                    randomIndex -= tempGame.LetterBag[bagIndex];
                    if (randomIndex < 0)
                    {
                        break;
                    }
                    letter++;
                }
                // The bag's slot after the 26 letters is drawn as '*'.
                if (letter > 'Z') {
                    letter = '*';
                }
                
                if (bagIndex >= tempGame.LetterBag.Length)
                {
                    Util.ThrowException("Index in Letter bag out of range");
                    continue;
                }
                tempGame.LetterBag[bagIndex]--;
                tempGame.BotRack = tempGame.BotRack + letter;
                bagCount--;
            }

            // A move that placed no new tile stops here, without recording the move or syncing.
            if (newIds.Count == 0)
            {
                Debug.LogError("Move has been played by bot");
                return;
            }
            // The last id is repeated as a trailing entry, which GetLastWordScrore skips when
            // listing new tiles.
            int lastId = newIds[newIds.Count - 1];
            newIds.Add(lastId);
            tempGame.NewLetterIds = newIds.ToArray();
            int wordListIndex = GameController.GetWordId(m.Word.ToLower());
            word = wordListIndex.ToString();
        }
        {
            // The move is appended to the bot side's comma-separated word and score lists, with a
            // comma added only when the list is not empty, and the bot becomes the last mover.
            if (User.RefId == tempGame.Player1RefId)
            {
                tempGame.LastPlayedBy = tempGame.Player2RefId;
                if (tempGame.Player2Info["wl"] != string.Empty)
                {
                    tempGame.Player2Info["wl"] += ",";
                    tempGame.Player2Info["sl"] += ",";
                }
                tempGame.Player2Info["wl"] += word;
                tempGame.Player2Info["sl"] += m.Score.ToString();
            }
            else
            {
                tempGame.LastPlayedBy = tempGame.Player1RefId;
                if (tempGame.Player1Info["wl"] != string.Empty)
                {
                    tempGame.Player1Info["wl"] += ",";
                    tempGame.Player1Info["sl"] += ",";
                }
                tempGame.Player1Info["wl"] += word;
                tempGame.Player1Info["sl"] += m.Score.ToString();
            }
            tempGame.incrementTurnCount();
            // For the %BOT% opponent the clone is stamped with the current time and put into the
            // game lists here, so the home list moves it to the your-move section at once.
            if (tempGame.GetOpponentRefId() == "%BOT%")
            {
                tempGame.LastPlayed = Util.GetCurrentTimestamp();
                UpdateMpGameList(tempGame);
            }
            if (!FTUE.FtueStarted)
            {
                instance.ShowInPlayNotif(tempGame.GetOpponentRefId(), "moveNotif");
                // The banner click opens the updated clone through the singleton.
                instance.notifCanvas.GetComponent<Button>().onClick.AddListener(() => instance.ContinueGame(tempGame));
            }
            tempGame.SyncCurrentGame(true, false);
        }
    }

    /// <summary>
    /// Word ids start at 1: the word at array index i is stored under i + 1.
    /// </summary>
    public void LoadTrie(object sender,DoWorkEventArgs e)
    {
        Trie<int> trie = new Trie<int>();
        Debug.Log("*** loading trie");
        var startTime = Util.GetCurrentTimestampInMs();
        for (int i = 0; i < dictionaryScriptableObject.words.Length; i++)
        {
            trie.Add(dictionaryScriptableObject.words[i], i + 1);
        }
        Debug.Log("**total time taken dictionary = " + (Util.GetCurrentTimestampInMs() - startTime));
        // The trie is published before dictionaryLoaded is set, so code that checks the flag finds
        // it assigned.
        GameController.DictionaryTrie = trie;
        dictionaryLoaded = true;
    }

    public void ShowLoadingAnimation() {
        // The loading panel is shown at most once per install, tracked by the "loading" key.
        if (!PlayerPrefs.HasKey("loading")) {
            loadingAnimationPanel.SetActive(true);
            Library.FirebaseEvents.FireFirebaseEvent("loading");
            PlayerPrefs.SetInt("loading", 1);
            PlayerPrefs.Save();
        }
    }

    public void HideLoadingAnimation() {
        loadingAnimationPanel.SetActive(false);
    }

    /// <summary>
    /// Decides whether an incoming copy changes anything. An open copy needs updating when the
    /// incoming game is over, has a higher turn count or a different status; a completed copy when
    /// its status or Results flag differ; an unknown id always does.
    /// </summary>
    public bool CheckForUpdate(MultiPlayerGame mp)
    {
        bool needUpdate = false;
        MultiPlayerGame mGame = null;
        foreach (MultiPlayerGame m in mlGameList)
        {
            if (m.GameId == mp.GameId)
            {
                mGame = m;
                break;
            }
        }
        if (mGame == null)
        {
            foreach (MultiPlayerGame m in compGameList)
            {
                if (m.GameId == mp.GameId)
                {
                    mGame = m;
                    break;
                }
            }
            if (mGame == null) {
                needUpdate = true;
            } else if (mGame.GameStatus != mp.GameStatus || mGame.Results != mp.Results) {
                needUpdate = true;
            }
        } else if (mp.GameOver) {
            needUpdate = true;
        } else if (mp.TurnCount>mGame.TurnCount || mp.GameStatus != mGame.GameStatus) {
            needUpdate = true;
        }
        return needUpdate;
    }

    /// <summary>
    /// Counts open games against named bots: the opponent ref id contains %BOT% but is not exactly
    /// %BOT%.
    /// </summary>
    public int GetMultiPlayerBotGameCount(){
        int count=0;
        foreach(MultiPlayerGame m in mlGameList){
            if(m.GetOpponentRefId().Contains("%BOT%")){
                if(m.GetOpponentRefId() != "%BOT%"){
                    count ++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Builds a start request for a game the bot has already opened: a random bot, a random word
    /// from goodWords, and a random direction from the centre cell.
    /// </summary>
    public string CreateRequestForBotGame()
    {

        System.Random rand = new System.Random();
        int index = (int)Math.Floor(rand.NextDouble() * Constants.TOTAL_MP_BOTS);
        var bot_info = Constants.GET_BOT_INFO(index);
        MultiPlayerGame botGame = new MultiPlayerGame();
        botGame.CreateNewBotGameWithBotStart(bot_info["refid"], bot_info["pic"], bot_info["name"]);
        if (goodWords.Count <= 0)
        {
            GameController.LoadWordDictionaryNew(dictionaryScriptableObject);
        }
        string wordToPlay = goodWords[rand.Next(0, goodWords.Count)].ToUpper();
        Debug.Log("word scheduled "+ wordToPlay);
        bool horizontal = false;
        if (rand.Next() % 2 == 0)
        {
            horizontal = true;
        }
        
        // Both start coordinates are TileCount / 2, the centre index; with 15 tiles that is 7.
        int start_x = Runtime.TileCount / 2 + 1 - 1;
        int start_y = Runtime.TileCount / 2 + 1 - 1;
        int score = 0, multiplier = 1;
        List<int> indexs = new List<int>();
        foreach (char c in wordToPlay)
        {
            int ind = c - 'A';
            botGame.LetterBag[ind]--;
            botGame.GridMatrix[start_x, start_y] = c;
            // Each letter's value is multiplied by its cell's letter factor, and the cell word
            // factors multiply together. Letters worth 1, 2 and 1 on plain cells with one
            // double-word cell give (1 + 2 + 1) * 2 = 8.
            score += Constants.LETTER_SCORE[ind] * Constants.LETTER_FACTORS[start_x, start_y];
            multiplier *= Constants.WORD_FACTORS[start_x, start_y];
            indexs.Add(start_x*Runtime.TileCount+start_y);
            if (horizontal)
            {
                start_y = start_y + 1;
            }
            else
            {
                start_x = start_x + 1;
            }

        }
        // The last tile id is repeated, matching what PerformBotMove stores and GetLastWordScrore
        // skips.
        indexs.Add(indexs[indexs.Count - 1]);
        int wordIndex = GameController.GetWordId(wordToPlay);
        score = score * multiplier;
        botGame.Player1Info["wl"] += wordIndex.ToString();
        botGame.Player1Info["sl"] += score.ToString();
        botGame.Player1Info["sc"] = score.ToString();
        botGame.NewLetterIds = indexs.ToArray();
        // The bot is Player1 and has played turn 1, so the game reaches the user as their move;
        // the grid is encoded before the game is turned into JSON.
        botGame.LastPlayedBy = botGame.Player1RefId;
        botGame.TurnCount = 1;
        botGame.EncodeGrid();
        JSONObject mpObj = botGame.GetMultiplayerGameObject();
        mpObj = User.GetUserInfo(mpObj);
        JSONObject obj = new JSONObject();
        // The request wraps the game and user info under "d", with "c" and "a" naming the call,
        // and Connection builds the URL from it.
        obj.AddField("d", mpObj);
        obj.AddField("c", "mpgame");
        obj.AddField("a", "start");
        return Connection.Conn.GetRequestURL("https://game-server.example:13010/rest", obj);
    }
}
