/*
 * Holds one two-player word game on a 15x15 board, converts it to and from the server's JSON
 * fields, and drives each turn. The board travels as a compact string. EncodeGrid builds that
 * string from gridMatrix and isJoker, and DecodeGrid rebuilds the matrix from it;
 * DecodeMultiplayerJsonObject, LoadGameObjServer and Clone all finish by decoding. PlayTurn
 * updates the rack, the bag, the turn owner and the mover's word and score lists, then either runs
 * the local bot or calls SyncCurrentGame. The server's reply comes back through
 * MultiPlayerGameResponseHandler, keyed by action name. GeneratePossibleMoves fills possibleMoves
 * by a recursive search pruned by dictionary trie prefixes, and it shares the tempRack and min
 * fields with its helpers.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using Library;
using Firebase;

/// <summary>
/// Multi player game data that will sent to and received from server.
/// </summary>
[System.Serializable]
public class MultiPlayerGame : IComparable<MultiPlayerGame>
{
    // ------- Metadata for current multiplayer game -------
    private bool bot = false;                             // is it a against a bot
    private bool gameOver = false;                        // is the game over
	private string gameId = string.Empty;                 // game id


    /// <summary>
    /// Used for ordering in CompareTo and the sort helpers. LoadGameObjServer refuses any server
    /// object whose lp is older than this value.
    /// </summary>
    private long lastPlayed = 0;                          // timestamp of last played event
    /// <summary>
    /// Turn ownership comes from this field: it is the client's move whenever this differs from
    /// User.RefId. PlayTurn flips it between the two player ids.
    /// </summary>
    private string lastPlayedBy = string.Empty;           // who played last turn

    
    /// <summary>
    /// Not always the current user: CreateNewBotGameWithBotStart seats the user as player 2.
    /// </summary>
    private string player1RefId = string.Empty;           // person who initiated the request
    private string player2RefId = string.Empty;           //the recipicient

    /// <summary>
    /// Holds the keys nm, fid, sc, wl and sl. sc is the score as text, wl is a comma-separated list
    /// with one entry per move, and sl holds the matching move scores. ComputeMoveId counts wl
    /// entries.
    /// </summary>
    private Dictionary<string, string> player1Info = new Dictionary<string, string>();  // player1 general info
    private Dictionary<string, string> player2Info = new Dictionary<string, string>();  // player2 general info

    /// <summary>
    /// Rows are ended by '$' and runs of empty cells become counts, so fifteen '$' alone is an
    /// empty board.
    /// </summary>
    private string grid = null;                           // encoded grid value
    private string rack = null;                           // encoded rack value
    /// <summary>
    /// 27 counts. UpdateRackAndLetterBag rebuilds it from the letter feed, indexed through
    /// Util.GetLetterBagIndexForCharacter.
    /// </summary>
    private int[] letterBag = null;                       // count of letters remaining in bag

    /// <summary>
    /// Indexed [row, column], with '?' for an empty cell. This is the committed board that the move
    /// search and the scoring read. gridClone below takes placements through UpdateGrid and is
    /// copied back into this matrix by PlayTurn.
    /// </summary>
    private char[,] gridMatrix = null;                    // stores the tile values for corresponding position for
                                                          // on grid tile
    private char[,] gridClone = null;                     // copy of gridMatrix

    /// <summary>
    /// Set from '*' markers by DecodeGrid and directly by UpdateJokerStatus. A joker cell scores
    /// LETTER_SCORE[26] instead of its letter's value.
    /// </summary>
    private bool[,] isJoker = null;                       // keep a check weather the letter is a joker or not
    
    /// <summary>
    /// Rebuilt from empty on every GeneratePossibleMoves call; Clone gives the copy a new empty
    /// list.
    /// </summary>
    private List<Move> possibleMoves = null;              // all possible moves if game is against bot
    
    /// <summary>
    /// Starts at 5 in the constructor and is sent as gs. The updategame response compares it with
    /// the held game to decide whether to flag a notification.
    /// </summary>
    private int gameStatus;                               // gameStatus
    
    // ------- Additional fields required for bots -------
    private string botRack = null;
    /// <summary>
    /// Only read by the move tracking call in PlayTurn.
    /// </summary>
    public string lettersUsed = string.Empty;

    // ------- Additional fields required for game bonus -------
    public int dl = 0; // double letter count
    /// <summary>
    /// The four counts dl, tl, dw and tw are joined with spaces in that order, for example "1 0 2
    /// 0", into the grid definition that PlayTurn tracks with each move.
    /// </summary>
    public int tl = 0; // triple letter count
    public int dw = 0; // double word count
    public int tw = 0; // triple word count

    // ------- Additional fields required for animation -------
    public long timeForMove = -1;
    /// <summary>
    /// Board slot indices of newly placed tiles. ResetTileColor recolors these slots, and the array
    /// travels as ni.
    /// </summary>
    private int[] newLetterIds;

    // ------- Additional field for move id -------
    private string tempRack = string.Empty;
    /// <summary>
    /// PlayTurn adds one per call, and the value is sent as tc. The updategame response treats a
    /// different count on the held game as a new move.
    /// </summary>
    private int turnCount = 0;

    /// <summary>
    /// Loaded from the current user's own player entry (rs) in LoadGameObjServer.
    /// </summary>
    private bool results = false;

    public bool blockTileAnimation = false;

    /// <summary>
    /// Set to the anchor tile's column (across) or row (down) before each scan in
    /// GeneratePossibleMoves. When a move ends on a placed rack tile, HorRecurse and VerRecurse
    /// record it only if its last index is at least this value, so the word reaches the anchor.
    /// </summary>
    private int min;

    /// <summary>
    /// Builds a blank game: status 5, a copy of the default bag, and placeholder player entries
    /// with score "0" and empty word and score lists. The board is an all-'?' 15x15 matrix with no
    /// jokers.
    /// </summary>
    public MultiPlayerGame()
    {
        gameStatus = 5;
        bot = false;
        results = false;
        
        gameOver = false;
        gameId = string.Empty;
        lastPlayed = 0;
        lastPlayedBy = string.Empty;
        player1RefId = string.Empty;
        player2RefId = string.Empty;
        botRack = string.Empty;
        rack = string.Empty;
        // The bag is copied, so changes to this game's bag leave the shared default array
        // unchanged.
        letterBag = (int[])Constants.DEFAULT_LETTER_BAG.Clone();
        player1Info = new Dictionary<string, string>();
        player1Info.Add("nm", "Alex");
        player1Info.Add("fid", string.Empty);
        player1Info.Add("sc", "0");
        player1Info.Add("wl", string.Empty);
        player1Info.Add("sl", string.Empty);

        player2Info = new Dictionary<string, string>();
        player2Info.Add("nm", "Sam");
        player2Info.Add("fid", string.Empty);
        player2Info.Add("sc", "0");
        player2Info.Add("wl", string.Empty);
        player2Info.Add("sl", string.Empty);

        gridMatrix = new char[15, 15];
        gridClone = new char[15, 15];
        isJoker = new bool[15, 15];

        for (int i = 0; i < 15; i++) {
            for (int j = 0; j < 15; j++) {
                gridMatrix[i, j] = '?';
                gridClone[i, j] = '?';
                isJoker[i, j] = false;
            }
        }

        // Gives grid a value before anything reads it. An all-empty board encodes to fifteen '$',
        // because trailing empty runs are never written.
        EncodeGrid();

        possibleMoves = new List<Move>();

        blockTileAnimation = false;
        timeForMove = -1;
    }

    public int TurnCount
    {
        get
        {
            return turnCount;
        }
        set
        {
            Debug.Log("turn count update" + value);
            turnCount = value;
        }
    }

    public void incrementTurnCount()
    {
        ++turnCount;
    }

    public bool Bot
    {
        get
        {
            return bot;
        }
        set
        {
            bot = value;
        }
    }

    public string BotRack
    {
        get
        {
            return botRack;
        }
        set
        {
            botRack = value;
        }
    }

    public bool Results
    {
        get
        {
            return results;
        }
        set
        {
            results = value;
        }
    }

    public int GameStatus
    {
        get
        {
            return gameStatus;
        }
        set
        {
            gameStatus = value;
        }
    }

    public char[,] GridMatrix
    {
        get
        {
            return gridMatrix;
        }
        set
        {
            gridMatrix = value;
        }
    }

    public List<Move> PossibleMoves
    {
        get
        {
            return possibleMoves;
        }
        set
        {
            possibleMoves = value;
        }
    }

    public int[] NewLetterIds
    {
        get
        {
            return newLetterIds;
        }
        set
        {
            newLetterIds = value;
        }
    }

    /// <summary>
    /// Orders newest first: the argument's timestamp is compared with this one, so the game with
    /// the larger lastPlayed sorts earlier. Against null it returns -1, placing this game before
    /// the null.
    /// </summary>
    public int CompareTo(MultiPlayerGame mp)
    {
        if (mp == null)
            return -1;
        return mp.LastPlayed.CompareTo(this.LastPlayed);
    }

    /// <summary>
    /// Oldest first. With lastPlayed 100 and 200 it returns -1, so the 100 game comes first. If
    /// either argument is null it returns -1.
    /// </summary>
    public static int CompareToIncreasing(MultiPlayerGame obj1, MultiPlayerGame obj2)
    {
        if (obj1 == null || obj2 == null)
            return -1;

        return obj1.LastPlayed.CompareTo(obj2.LastPlayed);
    }

    /// <summary>
    /// Negates CompareToIncreasing to give newest first; when an argument is null this yields 1.
    /// </summary>
    public static int CompareToDecreasing(MultiPlayerGame obj1, MultiPlayerGame obj2)
    {
        return -1 * CompareToIncreasing(obj1, obj2);
    }

    /// <summary>
    /// Seats the current user as player 1 and the opponent as player 2. Marking player 2 as the
    /// last mover makes isMyMove true for the user at once. gameId stays empty, so the first
    /// SyncCurrentGame sends the start action.
    /// </summary>
    public void CreateNewGame(string oppRefId, string oppFbId, string oppName)
    {
        player1RefId = User.RefId; /// set the player one as the current user
        player1Info["nm"] = Game.Name;
        player1Info["fid"] = User.FbId;

        player2RefId = oppRefId; //the orher guy is player 2
        player2Info["nm"] = oppName;
        player2Info["fid"] = oppFbId;

        bot = false;

        gameOver = false;

        lastPlayedBy = player2RefId;
        // Fifteen '$' is the encoding of an empty board, the same string the constructor's
        // EncodeGrid produces.
        grid = "$$$$$$$$$$$$$$$";

        UIController.instance.lastWordPlayedString = string.Empty;
    }

    /// <summary>
    /// Same seating as CreateNewGame, but with bot set and an empty bot rack, which
    /// RepopulateBotRack later tops up to seven letters.
    /// </summary>
    public void CreateNewBotGame(string oppRefId, string oppFbId, string oppName)
    {
        player1RefId = User.RefId; /// set the player one as the current user
        player1Info["nm"] = Game.Name;
        player1Info["fid"] = User.FbId;

        player2RefId = oppRefId; //the orher guy is player 2
        player2Info["nm"] = oppName;
        player2Info["fid"] = oppFbId;

        bot = true;
        botRack = string.Empty;

        gameOver = false;

        lastPlayedBy = player2RefId;
        grid = "$$$$$$$$$$$$$$$";

        UIController.instance.lastWordPlayedString = string.Empty;
    }

    /// <summary>
    /// Swaps the seats: the opponent becomes player 1 and the user player 2. lastPlayedBy is still
    /// player 2, which is now the user, so isMyMove is false and the opponent moves first.
    /// </summary>
    public void CreateNewBotGameWithBotStart(string oppRefId, string oppFbId, string oppName)
    {
        player2RefId = User.RefId; /// set the player two as the current user
        player2Info["nm"] = Game.Name;
        player2Info["fid"] = User.FbId;

        player1RefId = oppRefId; //the orher guy is player 1
        player1Info["nm"] = oppName;
        player1Info["fid"] = oppFbId;

        bot = true;
        botRack = string.Empty;

        gameOver = false;

        lastPlayedBy = player2RefId;
        grid = "$$$$$$$$$$$$$$$";

        UIController.instance.lastWordPlayedString = string.Empty;
    }

    public bool GameOver {
        get {
            return gameOver;
        }
        set {
            gameOver = value;
        }
    }
	
	public string GameId {
		get {
			return gameId;
		}
		set {
			gameId = value;
		}
	}

	public long LastPlayed {
        get {
            return lastPlayed;
        }
        set {
            lastPlayed = value;
        }
    }

    public string LastPlayedBy {
        get {
            return lastPlayedBy;
        }
        set {
            lastPlayedBy = value;
        }
    }

    /// <summary>
    /// This methods checks if it is the clients turn or not
    /// </summary>
    /// <returns><c>true</c>, if it is the client's move, <c>false</c> otherwise.</returns>
    public bool isMyMove() {
        // Compares only with the last mover, so any other id, including an empty one, counts as
        // the user's turn.
        if (lastPlayedBy == User.RefId)
            return false;
        else
            return true;
    }

    public string Player1RefId {
        get {
            return player1RefId;
        }
        set {
            player1RefId = value;
        }
    }

    public string Player2RefId {
        get {
            return player2RefId;
        }
        set {
            player2RefId = value;
        }
    }

    public Dictionary<string, string> Player1Info {
        get {
            return player1Info;
        }
        set {
            this.player1Info = value;
        }
    }

    public Dictionary<string, string> Player2Info {
        get {
            return player2Info;
        }
        set {
            player2Info = value;
        }
    }

    public string Grid {
        get {
            return grid;
        }
        set {
            grid = value;
        }
    }

    public string Rack {
        get {
            return rack;
        }
        set {
            rack = value;
        }
    }

    public int[] LetterBag {
        get {
            return letterBag;
        }
        set {
            letterBag = value;
        }
    }

    public bool[,] IsJoker {
        get {
            return isJoker;
        }
    }

    /// <summary>
    /// returns the opponent's id for current game
    /// </summary>
    /// <returns>opponent's ref id</returns>
    public string GetOpponentRefId() {
        // If the user matches neither id, the first test fails and player 1's id is returned.
        if (player1RefId == User.RefId)
            return player2RefId;
        else
            return player1RefId;
    }

    /// <summary>
    /// Returns the opponent's name for current game
    /// </summary>
    /// <returns>opponent's name</returns>
    public string GetOpponentName() {
        // Follows the same rule as GetOpponentRefId: any user other than player 1 gets player 1's
        // name.
        if (player1RefId == User.RefId)
            return player2Info["nm"];
        else
            return player1Info["nm"];
    }

    /// <summary>
    /// Flattens the game into the server's string fields. Booleans and numbers become text, each
    /// player's info becomes an escaped inner JSON string, and the bag and the new letter ids go
    /// through Util.IntArrayToString. When the user matches neither player it calls
    /// Util.ThrowException and, if that returns, gives null; SyncCurrentGame then sends an empty
    /// object.
    /// </summary>
    public JSONObject GetMultiplayerGameObject() {
        JSONObject jDict = new JSONObject();

        jDict.AddField("id", GameId);

        jDict.AddField("b", bot.ToString());

        // add bot rack if applicable
        if (bot)
            jDict.AddField("br", botRack);
    
        // orc carries botRack for a non-bot game the server has not created yet.
        // DecodeMultiplayerJsonObject reads it back under the same condition.
        if(!bot && gameId == string.Empty) {
            jDict.AddField("orc",botRack);
        }

        jDict.AddField("go", Convert.ToString(GameOver));
        jDict.AddField("gr", Grid);

        jDict.AddField("lp", Convert.ToString(LastPlayed));
        jDict.AddField("lpb", LastPlayedBy);

        // the current user must be one of the players
        if (User.RefId != Player1RefId && User.RefId != Player2RefId) {
            Util.ThrowException("RefId " + User.RefId + " doesn't match any player with ids " + Player1RefId + "," + Player2RefId);
            return null;
        }

        jDict.AddField("pid", Player1RefId);
        jDict.AddField("oid", Player2RefId);

        // Serialize participants' info to inner data
        string player1jsonString = Util.StringifyInnerJson(new JSONObject(Player1Info));
        jDict.AddField("pm", player1jsonString);
        string player2jsonString = Util.StringifyInnerJson(new JSONObject(Player2Info));
        jDict.AddField("opm", player2jsonString);

        jDict.AddField("rc", Rack);
        jDict.AddField("lb", Util.IntArrayToString(letterBag));

        jDict.AddField("gs", GameStatus.ToString());

        jDict.AddField("rs", Results.ToString());

        // A missing array is sent as an empty ni field.
        if (newLetterIds != null) {
            jDict.AddField("ni", Util.IntArrayToString(newLetterIds));
        } else {
            jDict.AddField("ni", string.Empty);
        }

        jDict.AddField("tc", turnCount + string.Empty);

		jDict.AddField ("ver", "2");

        return jDict;
    }

    /// <summary>
    /// Reverses GetMultiplayerGameObject over the same keys. The text values are parsed with
    /// Convert, so malformed text throws. The '\"' replacement turns escaped quotes back into plain
    /// quotes before the player info is parsed. The final DecodeGrid brings gridMatrix in line with
    /// the new grid string.
    /// </summary>
    public void DecodeMultiplayerJsonObject(JSONObject jObj) {
        gameId = jObj.GetField("id").str;

        bot = Convert.ToBoolean(jObj.GetField("b").str);

        if (bot)
            botRack = jObj.GetField("br").str;

        // Mirrors the orc field written by GetMultiplayerGameObject for a not-yet-created non-bot
        // game.
        if(!bot && gameId == string.Empty) {
            botRack = jObj.GetField("orc").str;
        }

        gameOver = Convert.ToBoolean(jObj.GetField("go").str);
        grid = jObj.GetField("gr").str;

        lastPlayed = Convert.ToInt64(jObj.GetField("lp").str);
        lastPlayedBy = jObj.GetField("lpb").str;

        player1RefId = jObj.GetField("pid").str;
        player2RefId = jObj.GetField("oid").str;

        string player1str = jObj.GetField("pm").str;
        player1str = player1str.Replace("\\\"", "\"");
        player1Info = new JSONObject(player1str).ToDictionary();

        string player2str = jObj.GetField("opm").str;
        player2str = player2str.Replace("\\\"", "\"");
        player2Info = new JSONObject(player2str).ToDictionary();
    
        rack = jObj.GetField("rc").str;
        letterBag = Util.StringToIntArray(jObj.GetField("lb").str);
        
        gameStatus = Convert.ToInt32(jObj.GetField("gs").str);
        
        results = Convert.ToBoolean(jObj.GetField("rs").str);

        newLetterIds = Util.StringToIntArray(jObj.GetField("ni").str);

        turnCount = Convert.ToInt32(jObj.GetField("tc").str);

        DecodeGrid();
    }

    /// <summary>
    /// Builds a separate copy for the game lists. Player dictionaries are rebuilt through
    /// JSONObject, the letter bag array is copied, and gridMatrix and the joker map are rebuilt by
    /// DecodeGrid from the grid string. newLetterIds is the same array in both objects, and the
    /// copy's possibleMoves starts empty.
    /// </summary>
    public MultiPlayerGame Clone() {
        MultiPlayerGame data = new MultiPlayerGame();

        data.Bot = bot;
        data.GameOver = gameOver;
		data.GameId = gameId;
        data.LastPlayed = lastPlayed;
        data.LastPlayedBy = lastPlayedBy;

        data.Player1RefId = player1RefId;
        data.Player2RefId = player2RefId;
        data.Player1Info = new JSONObject(player1Info).ToDictionary();
        data.Player2Info = new JSONObject(player2Info).ToDictionary();

        data.Grid = (string)grid.Clone();
        data.Rack = (string)rack.Clone();
        data.LetterBag = (int[])letterBag.Clone();

        data.PossibleMoves = new List<Move>();
        data.GameStatus = gameStatus;
        data.BotRack = botRack;
        data.DecodeGrid();
        data.NewLetterIds = newLetterIds;
        
        data.turnCount = turnCount;
        data.blockTileAnimation = blockTileAnimation;
        data.timeForMove = timeForMove;

        return data;
    }

    /// <summary>
    /// Asks the server for one game by id. A reply with action fetchGame is handled by the last
    /// branch of MultiPlayerGameResponseHandler.
    /// </summary>
    public static void FetchNewGame(string gameId)
    {
        var info = new JSONObject();
        info = User.GetUserInfo(info);

        info.AddField("gameid", gameId);

        JSONObject jdataDict = new JSONObject();
        jdataDict.AddField("d", info);
        jdataDict.AddField("c", "mpgame");
        jdataDict.AddField("a", "fetchGame");

        Connection conn = Connection.Conn;
        conn.SendRequest("https://server.example:13010/rest", jdataDict);
    }

    /// <summary>
    /// Sends this game to the server. The action is start when gameId is empty, completeGame when
    /// the game is over, and updateGame otherwise. The rack and bag are refreshed from the UI
    /// first, except when noUpdate is set, the game is over, or the start screen was declined.
    /// resign adds a resign flag to the data.
    /// </summary>
    public void SyncCurrentGame(bool noUpdate = false,bool resign = false) {
        // Re-encodes first so the sent grid string matches gridMatrix.
        EncodeGrid();
        
        //Letters should be updated only after inital frames
        if (!GameStartScreen.declinePressed && (!gameOver) && !noUpdate) {
            UpdateRackAndLetterBag();
        }
        JSONObject gameData = GetMultiplayerGameObject();

        if (gameData == null)
            gameData = new JSONObject();

        // The user's identity fields are merged into the game object before it is wrapped with the
        // command and action keys.
        gameData = User.GetUserInfo(gameData);
        if (resign) {
            gameData.AddField("resign", true);
        }

        JSONObject jdataDict = new JSONObject();
        jdataDict.AddField("d", gameData);
        jdataDict.AddField("c", "mpgame");
        if(gameId == String.Empty) {
            jdataDict.AddField("a", "start");
            // Records the opponent of a game being started, before the server has assigned it an
            // id.
            UIController.instance.openGameRidMap.Add(this.GetOpponentRefId());
        } else {
            if (gameOver)
                jdataDict.AddField("a", "completeGame");
            else
                jdataDict.AddField("a", "updateGame");
        }    

        Connection conn = Connection.Conn;
        conn.SendRequest("https://server.example:13010/rest", jdataDict);
    }

    public void registerOpenGames() {
    }

    /// <summary>
    /// Recieves response for multiplayer game action like create and update
    /// </summary>
    /// <param name="data">Raw string data recieved.</param>
    public void MultiPlayerGameResponseHandler(string data) {
        // Dispatches on the action field a. For start, updategame, completeGame and fetchGame the
        // game arrives as a string under d.mpGame; every backslash is removed before reparsing it,
        // and LoadGameObjServer fills a fresh game. completedGames and openGames rebuild the UI
        // lists and, for a logged-in user, count one finished sync. Any other action is ignored.
        JSONObject jobj = new JSONObject(data);
        string act = jobj.GetField("a").str;
        if(act == "start") {
            Debug.Log("game start response received");
            JSONObject jd = jobj.GetField("d");
            jobj = jd.GetField("mpGame");
            string unescapedOpenJson = jobj.str.Replace(@"\", string.Empty);
            jd = new JSONObject(unescapedOpenJson);
            MultiPlayerGame mpGameObj = new MultiPlayerGame();
            mpGameObj.LoadGameObjServer(jd);
            
            UIController.instance.UpdateMpGameList(mpGameObj, false);
            //if start request from open game response is coming
            if(UIController.instance.ReturningPanelGameIds.Count > 0 && UIController.instance.ReturningPanelGameIds.Contains(mpGameObj.Player2RefId)) {
                UIController.instance.ReturningPanelGameIds.Remove(mpGameObj.Player2RefId);
            } else if (Util.curScreen == Util.SCREEN_BOARD
                && GameController.currentGame.GameId == string.Empty
                && GameController.currentGame.Player2RefId == mpGameObj.Player2RefId) {
                //update the current game with the game id whenever we start a new game
                GameController.currentGame.GameId = mpGameObj.GameId;
                GameController.currentGame.GameStatus = mpGameObj.GameStatus;
                GameController.currentGame.LastPlayed = mpGameObj.LastPlayed;
            } else {
                Debug.Log("game started by bot synced");
            }
            // When FTUE.FtueStarted is set and ftueRandomClicked is not, the new id is stored as
            // FTUE.instance.FtueGameId.
            if(FTUE.FtueStarted && !MpGameList.instance.ftueRandomClicked) {
                FTUE.instance.FtueGameId = mpGameObj.GameId;
                Debug.Log("FTUE game id is : "+FTUE.instance.FtueGameId);
            }

            Fabric.Answers.Answers.LogLevelStart("start", null);

        } else if(act == "updategame") {/// when not open game request
            // s is the success flag; on failure only a log line is written.
            if(jobj.GetField("s").b) {
                JSONObject jd = jobj.GetField("d");
                jobj = jd.GetField("mpGame");
                string unescapedOpenJson = jobj.str.Replace(@"\", string.Empty);
                jd = new JSONObject(unescapedOpenJson);
                MultiPlayerGame mpGameObj = new MultiPlayerGame();
                mpGameObj.LoadGameObjServer(jd);
                OpenGames firebaseOpenGames = OpenGames.getOpenGames(false);
                firebaseOpenGames.UpdateOpponentData(mpGameObj);

                // Games whose opponent id is %BOT% stop here, after the opponent data update.
                if (mpGameObj.GetOpponentRefId() == "%BOT%") {
                    // If game is against bot return
                    return;
                }

                bool notifFlag = false;
                // A different turn count on the game held by GameController means a new move
                // arrived. Away from the board and possible-words screens, the held game is
                // dropped. On those screens the board is redrawn when rj is true, and the held
                // game is replaced by a copy. A move by the other side shows an in-play
                // notification whose button continues this game.
                if(GameController.currentGame!=null && mpGameObj.GameId == GameController.currentGame.GameId && (GameController.currentGame.TurnCount != mpGameObj.TurnCount)) {
                    if(Util.curScreen != Util.SCREEN_BOARD && Util.curScreen!=Util.POSSIBLEWORDS) {
                        GameController.currentGame = null;
                    } else {
                        if (jd.GetField("rj").b) {
                            GameController.data.UpdateGameBoard(mpGameObj);
                           
                        }
                        GameController.currentGame = mpGameObj.Clone();
                    }
                    if(mpGameObj.LastPlayedBy!=User.RefId) {
                
                        Debug.Log("showing in game notif");
                        UIController.instance.ShowInPlayNotif(mpGameObj.GetOpponentRefId(),"moveNotif");
                        UIController.instance.notifCanvas.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
                            UIController.instance.ContinueGame(mpGameObj);
                        });
                    }
                } else {
                    // Same game and same turn but a changed status: only the list entry is flagged
                    // for notification.
                    if(GameController.currentGame!=null && mpGameObj.GameId == GameController.currentGame.GameId && mpGameObj.GameStatus != GameController.currentGame.GameStatus) {
                        notifFlag = true;
                    }
                }
                //game completed
                if(jd.GetField("go").b) {
                    UIController.instance.UpdateGameAsCompleted(mpGameObj.Clone(), false);
                } else {
                    UIController.instance.UpdateMpGameList(mpGameObj.Clone(),notifFlag);
                }
                // Check if bot has to play its move
                if (mpGameObj.Bot && mpGameObj.GetOpponentRefId() != "%BOT%") {
                    if (GameController.data != null && GameController.data.CheckForGameOver(mpGameObj)) {
                        GameController.data.GameOver(mpGameObj);
                    } else if (mpGameObj.LastPlayedBy == User.RefId && !LocalNotifHandler.instance.CheckIfGameScheduled(mpGameObj.GameId)) {
                        Debug.Log("Playing mutliplayer bot move");
                        UIController.instance.TriggerBotMove(mpGameObj);
                    }
                }

            } else {
                Debug.Log("Failure in game sync");
            }
        } else if(act == "completedGames") {/// populate completed games
            
            // PopulateCompletedGames fills grList and cmpList. The loops walk copies, so
            // UpdateGameAsCompleted can change the source lists without breaking the enumeration.
            // grList entries are passed false, cmpList entries true.
            UIController.instance.PopulateCompletedGames(data);
            if(UIController.grList.Count>0) {
                List<MultiPlayerGame> copyList = new List<MultiPlayerGame>();
                foreach(MultiPlayerGame gameObj in UIController.grList) {
                    copyList.Add(gameObj);
                }
                foreach(MultiPlayerGame gameObj in copyList) {
                    UIController.instance.UpdateGameAsCompleted(gameObj,false);
                }
            }
            if(UIController.cmpList.Count>0) {
                List<MultiPlayerGame> copyList = new List<MultiPlayerGame>();
                foreach(MultiPlayerGame gameObj in UIController.cmpList) {
                    copyList.Add(gameObj);
                }
                foreach(MultiPlayerGame gameObj in copyList) {
                    UIController.instance.UpdateGameAsCompleted(gameObj,true);
                }
            }
            if(Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                MpGameList.instance.RepopulateMainList();
            }
            if(Util.IsFbLoggedIn()) {
                User.syncsDone++;
            }
            User.CheckAndShowMultipleGameScreen();
            
        } else if(act == "openGames") {// populate open games screen
            Debug.Log("Populating Multiple Game Data List");
            JSONObject fullJobj = new JSONObject(data);
            JSONObject jd = fullJobj.GetField("d");
            string unEscapedOpenJson = jd.GetField("mpGames").str.Replace(@"\", string.Empty);
            
            JSONObject jsonObj = new JSONObject(unEscapedOpenJson);
            List<MultiPlayerGame> multiPlayerDataList = new List<MultiPlayerGame>();
            OpenGames firebaseOpenGames = OpenGames.getOpenGames(false);
            // A null mpGames value prints as "null". Then no game is loaded, and the open list is
            // populated empty.
            if(jsonObj.Print() != "null") {
                foreach(JSONObject game in jsonObj.list) {
                    MultiPlayerGame mpGameObj = new MultiPlayerGame();
                    mpGameObj.LoadGameObjServer(game);
                    multiPlayerDataList.Add(mpGameObj);
                    firebaseOpenGames.UpdateLastPLayedForGame(mpGameObj);
                }
            } else {
                Debug.Log("No open Games Found as Data is null");
            }
            UIController.instance.PopulateMultiplayerGameList(multiPlayerDataList);
            // When experiment ym_order chooses variant 1 and FTUE.Ftue is off, ymList is shown
            // newest first; otherwise it is oldest first. tmList is always newest first. Both go
            // through copies for the same enumeration reason as above.
            int tg_variant = 0;
            Experiment tg_order = ExperimentWrapper.GetExperiment("ym_order");
            if (tg_order != null)
            {
                tg_variant = tg_order.getChosenVariant();
            }
            if (UIController.ymList.Count > 0)
            {
                List<MultiPlayerGame> copyList = new List<MultiPlayerGame>();
                foreach (MultiPlayerGame gameObj in UIController.ymList)
                {
                    copyList.Add(gameObj);
                }
                if (tg_variant == 1 && !FTUE.Ftue)
                {
                    copyList.Sort(CompareToDecreasing);
                }
                else
                {
                    copyList.Sort(CompareToIncreasing);
                }
                foreach (MultiPlayerGame gameObj in copyList)
                {
                    UIController.instance.UpdateMpGameList(gameObj, true);
                }
            }
            if (UIController.tmList.Count > 0)
            {
                List<MultiPlayerGame> copyList = new List<MultiPlayerGame>();
                foreach (MultiPlayerGame gameObj in UIController.tmList)
                {
                    copyList.Add(gameObj);
                }
                copyList.Sort(CompareToDecreasing);
                foreach (MultiPlayerGame gameObj in copyList)
                {
                    UIController.instance.UpdateMpGameList(gameObj, true);
                }
            }

            if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                MpGameList.instance.RepopulateMainList();
            }

            firebaseOpenGames.setState(1);

            if (Util.IsFbLoggedIn()) {
                User.syncsDone++;
            }
            User.CheckAndShowMultipleGameScreen();

        } else if(act == "completeGame") {
            // Update the completed game data
            Debug.Log("Response was completeGame");
            
            // On success the finished game is moved to the completed list in the UI and removed
            // from the open games store.
            if(jobj.GetField("s").b) {
                JSONObject jd = jobj.GetField("d");
                jobj = jd.GetField("mpGame");
                string unescapedOpenJson = jobj.str.Replace(@"\", string.Empty);
                jd = new JSONObject(unescapedOpenJson);
                MultiPlayerGame mpGameObj = new MultiPlayerGame();
                mpGameObj.LoadGameObjServer(jd);
                OpenGames firebaseOpenGames = OpenGames.getOpenGames(false);
                firebaseOpenGames.UpdateOpponentData(mpGameObj);
                UIController.instance.UpdateGameAsCompleted(mpGameObj, false);
                firebaseOpenGames.RemoveCompletedGame(mpGameObj);
            }
        } else if(act == "fetchGame") {
            // A fetched game updates its last-played time in the open games store. It then goes to
            // the completed list if go is true, and otherwise to the open list.
            if(jobj.GetField("s").b) {
                JSONObject jd = jobj.GetField("d");
                jobj = jd.GetField("mpGame");
                string unescapedOpenJson = jobj.str.Replace(@"\", string.Empty);
                jd = new JSONObject(unescapedOpenJson);
                MultiPlayerGame mpGameObj = new MultiPlayerGame();
                mpGameObj.LoadGameObjServer(jd);

                OpenGames.getOpenGames(false).UpdateLastPLayedForGame(mpGameObj);

                if(jd.GetField("go").b) {
                    UIController.instance.UpdateGameAsCompleted(mpGameObj, false);
                    OpenGames.getOpenGames(false).RemoveCompletedGame(mpGameObj);
                }
                else {
                    UIController.instance.UpdateMpGameList(mpGameObj,false);
                }
            }
        }
    }

    /// <summary>
    /// This methods encodes the grid into a string to be send to the server
    // Algorithm : every row ends with $,
    //            runs of empty tiles before a letter are replaced by their count,
    //            the letters in the grid are directly copied and jokers are prefixed with *
    /// </summary>
    public void EncodeGrid() {
        // Example: a row with H at column 7 and a joker E at column 8 gives 7H*E$. Seven empties
        // come first, and the six after E are dropped because only runs that come before a letter
        // are written. An empty row is just $.
        string g = string.Empty;
        int emptyCount;
        for (int i = 0; i < 15; i++) {
            emptyCount = 0;
            for (int j = 0; j < 15; j++) {
                if (gridMatrix[i, j] == '?') {
                    emptyCount++;
                } else {
                    if (emptyCount > 0) {
                        // A count can reach 14, so it may take two digits; DecodeGrid reads up to
                        // two digits as one number.
                        g += emptyCount + string.Empty;
                        emptyCount = 0;
                    }
                    if (isJoker[i, j]) {
                        g += '*';
                    }
                    g += gridMatrix[i, j];
                }
            }
            g += '$';
        }
        grid = g;
        
    }

    /// <summary>
    /// This methods decodes the grid string received from the server into the grid matrix
    // Algorithm : $ moves to the next row,
    //            numbers skip that many empty tiles,
    //            the letters are directly copied and * marks the following letter as a joker
    /// </summary>
    public void DecodeGrid() {
        // Starts from an all-'?' matrix and walks the string. '$' moves to column 0 of the next
        // row, one or two digits advance the column, '*' marks the next character as a joker, and
        // any other character is written at the current cell. Writes beyond row or column 14 are
        // dropped, and a trailing '*' ends the walk. Decoding 7H*E$ puts H at [0,7] and E at
        // [0,8], with isJoker[0,8] set.
        char[,] t1Grid = new char[15, 15];
        int i, j;
        for (i = 0; i < 15; i++) {
            for (j = 0; j < 15; j++) {
                t1Grid[i, j] = '?';
            }
        }

        int currentRow = 0;
        int currentCol = 0;

        int l = grid.Length;
        for (int x = 0; x < l; x++) {
            if (grid[x] == '$') {
                currentRow++;
                currentCol = 0;
            } else if (Char.IsDigit(grid[x])) {
                string digits = Convert.ToString(grid[x]);
                if (x + 1 < l && Char.IsDigit(grid[x + 1])) {
                    digits += Convert.ToString(grid[x + 1]);
                    x++;
                }
                int n = Convert.ToInt32(digits);
                currentCol += n;
            } else {
                bool joker = false;
                if (grid[x] == '*') {
                    if (x + 1 >= l) {
                        break;
                    }
                    joker = true;
                    x++;
                }
                if (currentRow < 15 && currentCol < 15) {
                    if (joker) {
                        isJoker[currentRow, currentCol] = true;
                    }
                    t1Grid[currentRow, currentCol] = grid[x];
                }
                currentCol++;
            }
        }

        gridMatrix = t1Grid;
        // gridClone restarts from the decoded board, so later UpdateGrid placements build on it.
        gridClone = Util.CloneMatrix(gridMatrix);
    }

    /// <summary>
    /// GameOver is set before syncing, so SyncCurrentGame sends completeGame with the resign flag
    /// and skips the rack refresh. The game is then removed from the open games store.
    /// </summary>
    public void resignGame() {
        GameOver = true;
        SyncCurrentGame(false, true);
        OpenGames firebaseOpenGames = OpenGames.getOpenGames(false);
        firebaseOpenGames.removeGame(this);
    }

    /// <summary>
    /// Rebuilds rack from the letter text of each tile in GameController.data.UITiles, in their
    /// order. Then it rebuilds the 27-slot bag by counting the first character of every string in
    /// Alphabet.data.LettersFeed, and hands those counts back to Alphabet.
    /// </summary>
    public void UpdateRackAndLetterBag() {
        int i = 0;
        // Update the rack letters
        rack = string.Empty;
        foreach (GameObject tile in GameController.data.UITiles) {
            string currentTile = tile.GetComponent<UITile>().letterString.text;
            rack += currentTile;
            i++;
        }

        // Update the letterBag
        letterBag = new int[27];
        foreach (string tile in Alphabet.data.LettersFeed) {
            int index = Util.GetLetterBagIndexForCharacter(tile[0]);
            letterBag[index]++;
        }
        Alphabet.data.UpdateLettersList(letterBag);
    }

    /// <summary>
    /// Fills this game from a server object, unless the object's lp is older than the stored
    /// lastPlayed; then nothing changes and it returns false. A new game holds 0, so it always
    /// loads. Unlike DecodeMultiplayerJsonObject, numbers and booleans are read as native JSON
    /// values. rack and results come from whichever player entry matches the current user, and in
    /// bot games botRack comes from player 2's entry.
    /// </summary>
    public bool LoadGameObjServer(JSONObject jObj) {

        if (lastPlayed > jObj.GetField("lp").i) {
            return false;
        }

        gameId = jObj.GetField("id").str;
        bot = jObj.GetField("b").b;
        
        gameOver = jObj.GetField("go").b;

        lastPlayed = jObj.GetField("lp").i;
        turnCount = (int)jObj.GetField("tc").i;
        lastPlayedBy = jObj.GetField("lpb").str;

        player1RefId = jObj.GetField("pid").str;
        player2RefId = jObj.GetField("oid").str;

        grid = jObj.GetField("gr").str;
        // gs is read as a float and truncated to int.
        gameStatus = (int)jObj.GetField("gs").f;

        // An empty ni leaves the previous newLetterIds in place.
        if (jObj.GetField("ni").str != string.Empty) {
            newLetterIds = Util.StringToIntArray(jObj.GetField("ni").str);
        }

        letterBag = Util.StringToIntArray(jObj.GetField("lb").str);

        JSONObject room;
        JSONObject player1Data = jObj.GetField("pm");
        room = new JSONObject(player1Data.Print());
        Dictionary<string, string> dict = new Dictionary<string, string>();

        dict.Add("nm", room.GetField("nm").str);
        dict.Add("fid", room.GetField("fid").str);
        // sc arrives as a number and is stored as text, like the other info values.
        dict.Add("sc", Convert.ToString(room.GetField("sc").i));
        dict.Add("wl", room.GetField("wl").str);
        dict.Add("sl", room.GetField("sl").str);
        player1Info = dict;
        if (User.RefId == player1RefId) {
            rack = room.GetField("rc").str;
            results = room.GetField("rs").b;
        }

        JSONObject player2Data = jObj.GetField("opm");
        room = new JSONObject(player2Data.Print());
        dict = new Dictionary<string, string>();

        dict.Add("nm", room.GetField("nm").str);
        dict.Add("fid", room.GetField("fid").str);
        dict.Add("sc", Convert.ToString(room.GetField("sc").i));
        dict.Add("wl", room.GetField("wl").str);
        dict.Add("sl", room.GetField("sl").str);
        player2Info = dict;
        if (bot) {
            botRack = room.GetField("rc").str;        
        }
        if (User.RefId == player2RefId) {
            rack = room.GetField("rc").str;
            results = room.GetField("rs").b;
            
        }
        DecodeGrid();
        return true;
    }

    /// <summary>
    /// Writes straight into the live joker map, which the next EncodeGrid reads.
    /// </summary>
    public void UpdateJokerStatus(int x, int y, bool status) {
        isJoker[x, y] = status;
    }

    /// <summary>
    /// Places a letter only in gridClone. It reaches gridMatrix and the grid string when PlayTurn
    /// copies the clone back and re-encodes.
    /// </summary>
    public void UpdateGrid(int x, int y, char l) {
        gridClone[x, y] = l;
    }
    
    /// <summary>
    /// Commits the pending move and passes the turn. For moveType 0, a word play, the ids of the
    /// new words are appended to the mover's wl. Any other value, such as Util.PASS_MOVE_CODE or
    /// Util.SWAP_MOVE_CODE, is appended as the entry itself. A game against %BOT% then runs the bot
    /// or ends locally, and any other game is synced with the server.
    /// </summary>
    public void PlayTurn(int moveType) {
        int tempgame_number = 0;
        // A counter kept in PlayerPrefs counts moves on this device: the first call fires the
        // first_move events, and later calls add one. Turn events turn1 to turn14 are sent while
        // the counter is below 15 and the user is the one moving.
        if (!PlayerPrefs.HasKey("g6x39y")) {
            Util.fireAdjustEvent("g6x39y", "first_move");
            tempgame_number = 1;
            PlayerPrefs.SetInt("g6x39y", tempgame_number);
            FirebaseEvents.FireFirebaseEvent("first_move");
            PlayerPrefs.Save();
        } else {
            tempgame_number = PlayerPrefs.GetInt("g6x39y") + 1;
            PlayerPrefs.SetInt("g6x39y", tempgame_number);
            PlayerPrefs.Save();
        }

        if (PlayerPrefs.HasKey("first_random_move_id") && GameId == PlayerPrefs.GetString("first_random_move_id")
                                                       && !PlayerPrefs.HasKey("first_random_move")) {
            FirebaseEvents.FireFirebaseEvent("first_random_move");
            PlayerPrefs.SetInt("first_random_move",1);
            PlayerPrefs.Save();
        }

        if (PlayerPrefs.HasKey("first_initiate_id") && !PlayerPrefs.HasKey("first_initiate")) {
            FirebaseEvents.FireFirebaseEvent("first_initiate_move");
            PlayerPrefs.SetInt("first_initiate", 1);
            PlayerPrefs.Save();
        }

        if (lastPlayedBy != User.RefId && tempgame_number < 15) {
            FirebaseEvents.FireFirebaseEvent("turn" + tempgame_number);
        }


        int MVIEW = PlayerPrefs.GetInt("VIEW");

        incrementTurnCount();

        // get the grid definition
        string gridDef = dl + " " + tl + " " + dw + " " + tw;

        // Saved before the rack refresh, so the move tracking records the rack the move was played
        // from.
        string myPrevRack = rack;

        // lastPlayedBy has not been flipped yet. In a bot game, if the user played last, this call
        // is the bot's move, so the bot rack is refilled. Otherwise the user's rack and the bag
        // are rebuilt from the UI.
        if (bot && lastPlayedBy == User.RefId) {
            RepopulateBotRack();
        } else {
            UpdateRackAndLetterBag();
        }    

        // update the player array information
        if (lastPlayedBy == player1RefId)
            lastPlayedBy = player2RefId;
        else
            lastPlayedBy = player1RefId;

        // After the flip above, lastPlayedBy is the mover. In a bot game the mover's entry is
        // chosen: the user's own entry when the user moved, the other seat otherwise. In any other
        // game it is the user's entry.
        Dictionary<string, string> playerInfo = null;

        if (bot) {
            if (lastPlayedBy == User.RefId) {
                if (User.RefId == Player1RefId)
                    playerInfo = Player1Info;
                else
                    playerInfo = Player2Info;
            } else {
                if(User.RefId == Player1RefId)
                    playerInfo = Player2Info;
                else
                    playerInfo = Player1Info;
            }
        } else {
            if (User.RefId == Player1RefId) {
                playerInfo = Player1Info;
            } else if (User.RefId == Player2RefId) {
                playerInfo = Player2Info;
            }
        }

        if (playerInfo != null) {
            // update score and move history
            if(bot && lastPlayedBy != User.RefId) {
                playerInfo["sc"] = GameController.data.opponentScore.text;
            } else {
                playerInfo["sc"] = GameController.data.currentPlayerScore.text;
            }
            
        }

        // update move id
        if (playerInfo["wl"] != string.Empty) {
            // A comma separates this move from earlier ones in both lists, so wl and sl stay
            // aligned entry by entry.
            playerInfo["wl"] += ",";
            playerInfo["sl"] += ",";
        }

        string wordCampaign = string.Empty;
        // For a word play, each new word's id is followed by ':' and the final ':' is trimmed; two
        // words with ids 12 and 40 append "12:40". wordCampaign collects the words themselves,
        // each ending in a comma, for tracking.
        if (moveType == 0) {
            foreach (string word in GameController.data.NewWords) {
                wordCampaign += word + ",";
                int wordId = GameController.GetWordId(word);
                playerInfo["wl"] += wordId.ToString() + ":";
            }
            playerInfo["wl"] = playerInfo["wl"].Remove(playerInfo["wl"].Length - 1);

            Fabric.Answers.Answers.LogCustom("turnPlay", null);
        } else {
            playerInfo["wl"] += moveType.ToString();
        }
        playerInfo["sl"] += GameController.data.CurrentScore.ToString();

        // The working board becomes the committed board and is re-encoded before any sync reads
        // grid.
        gridMatrix = Util.CloneMatrix(gridClone);
        EncodeGrid();

        // Counted after this move's entry was appended, so it equals the total number of moves so
        // far.
        int moveId = ComputeMoveId();
        string moveIdString = Convert.ToString(moveId);

        Track.TrackCounter("game", gameId, "play", moveIdString, wordCampaign, GameController.data.CurrentScore.ToString(), GetOpponentRefId(), "", "");
        Track.TrackCounter("move", gameId, moveIdString, myPrevRack, lettersUsed, gridDef, GetOpponentRefId(), "", "");
        Track.TrackCounter("score", gameId, moveIdString, GameController.data.CurrentScore.ToString(), playerInfo["sc"], GameController.data.NewWords.Count.ToString(), GetOpponentRefId(), "", "");

        
        if (GameController.data != null) {
            if (moveType == Util.PASS_MOVE_CODE) {
                GameController.data.LastWordPlayed.text = "You Passed your turn";
            } else if (moveType == Util.SWAP_MOVE_CODE) {
                GameController.data.LastWordPlayed.text = "You used Swap";
            } else {
                // GetLastWordScrore fills UIController.instance.LetterText and LetterScore from
                // the updated lists; they are read for the message here and again for the
                // best-word check below.
                UIController.instance.GetLastWordScrore(playerInfo["wl"], playerInfo["sl"], GameController.currentGame);
                GameController.data.LastWordPlayed.text =
                    "You played " + UIController.instance.LetterText + " for " + UIController.instance.LetterScore + " points";
            }
        }

        // Only after the user's own move are the best word record and the ad check run.
        if(lastPlayedBy == User.RefId) {

        	Debug.Log("CheckForBestWordMethodCalled");
        	int temp_score = GameController.data.CurrentScore;
        	Debug.Log("temp score is: "+temp_score);
        	int temp_word_id = GameController.GetWordId(UIController.instance.LetterText);
        	CheckForBestWordAndScore(temp_score, temp_word_id);
            if(!FTUE.Ftue) {
                Debug.Log("Showing ad when last played by user and ftue is finished");
                AdNetwork.instance.CheckForAd();
            }
        } else {
            Debug.Log("Bot played the last turn");
        }

        // If the game is against bot update the internal game handling for bot response
        if (bot && GetOpponentRefId() == "%BOT%") {
            LastPlayed = Util.GetCurrentTimestamp();
            if(GameController.data.CheckForGameOver(this)) {
                GameController.data.GameOver(this);
            } else {
                // we have to sync with server with updating the score
                if (lastPlayedBy == User.RefId) {

                    Debug.Log("Playing bot move");

                    // Outside the FTUE flow the bot moves at once. In the FTUE branches the bot
                    // animation or tutorial screens are shown; in variant 2 the bot is triggered
                    // only from screen 5 on.
                    if (!FTUE.FtueStarted) {
                        GameController.data.BotMoveInProgress = true;
                        GameController.data.ShowBotAnim();
                        UIController.instance.TriggerBotMove(this);
                    } else if(FTUE.GameIndex == 1 && FTUE.MoveIndex == 1) {
                        GameController.data.ShowBotAnim();
                        FTUE.instance.ftuePart1Bg.SetActive(false);
                        FTUE.instance.ftueLetterTile.SetActive(false);
                    } else if(FTUE.FtueVariant == 2) {
                        GameController.data.BotMoveInProgress = true;
                        if(FTUE.ScreenIndex < 5) {
                            FTUE.instance.ShowNextFtueScreen();
                        } else {
                            UIController.instance.TriggerBotMove(this);
                        }
                        GameController.data.ShowBotAnim();
                    }else {
                        FTUE.instance.ShowNextFtueScreen();
                    }

                } else {
                    SyncCurrentGame(false,false);
                    // In FTUE variant 2, game 1, screen 6, the popup shows once half the turn
                    // count reaches Runtime.FtueMaxMoves; for example 10 turns against a limit of
                    // 5.
                    if(FTUE.Ftue && FTUE.FtueVariant == 2 && FTUE.GameIndex == 1 && FTUE.ScreenIndex == 6
                        && ((turnCount/2) >= Runtime.FtueMaxMoves)) {
                        FTUE.instance.ShowPopupForFtueVariant2();
                    }
                }
                UIController.instance.UpdateMpGameList(Clone(), false);

            }

            
        } else {
            // Every other game syncs at once and tracks a turn push. In FTUE game 2 the screen
            // index advances, up to 8.
            SyncCurrentGame(false, false);
            Track.TrackCounter("push", "sent", "your_turn", "", "", "text", "", "", "");
            if (FTUE.Ftue && FTUE.GameIndex == 2)
            {         
                Track.TrackCounter("ftue", "ftue_9",wordCampaign, "", "", "", "", "", "");
                if (FTUE.ScreenIndex < 8)
                {
                    FTUE.ScreenIndex += 1;
                }
                FTUE.instance.ShowNextFtueScreen();
            }
            
        }
        // Runs on every path, including the bot branches, so the play and shuffle controls match
        // the new turn owner.
        GameController.data.TogglePlayButton();
        GameController.data.ToggleShuffleVisibility();
    }

    private void CheckForBestWordAndScore(int score, int wordId)
    {

        // Ties count, so a later word with an equal score replaces the stored best word.
        if(score >= Game.BestWordScore)
        {
            Game.BestWordId = wordId;
            Game.BestWordScore = score;
        }
    }

    /// <summary>
    /// Counts comma-separated entries in both wl lists; with 3 and 2 entries the id is 5. Empty
    /// lists are skipped because splitting an empty string still yields one element.
    /// </summary>
    public int ComputeMoveId() {
        int moveId = 0;
        if (Player1Info["wl"] != string.Empty) {
            moveId += Player1Info["wl"].Split(new char[] { ',' }).Length;
        }
        if (Player2Info["wl"] != string.Empty) {
            moveId += Player2Info["wl"].Split(new char[] { ',' }).Length;
        }
        return moveId;
    }

    public bool CheckIfSelfTurn()
    {

        // Same test as isMyMove.
        if (User.RefId == lastPlayedBy)
            return false;
        else
            return true;

    }

    /// <summary>
    /// Tops the bot rack up to seven letters with random draws from Alphabet, stopping early if the
    /// letter feed runs out. Does nothing in a non-bot game or when the rack is full. In FTUE game
    /// 1, move 1, U, C and K are added and consumed first.
    /// </summary>
    public void RepopulateBotRack() {

        // See if players rack is full, if so return
        if (!bot || botRack.Length == 7)
            return;

        if (FTUE.FtueStarted && FTUE.GameIndex == 1 && FTUE.MoveIndex == 1) {
            botRack += "UCK";
            Alphabet.data.ConsumeLetter("U");
            Alphabet.data.ConsumeLetter("C");
            Alphabet.data.ConsumeLetter("K");
        }

        while (botRack.Length < 7 && Alphabet.data.LettersFeed.Count > 0) {
            botRack += Alphabet.data.GetRandomLetter();
        }
    }

    /// <summary>
    /// Fits a DoWork handler of a System.ComponentModel background worker: it searches with botRack
    /// and returns this game as the result, so possibleMoves is filled when the work completes.
    /// </summary>
    public void GenerateBotMoves(object sender, System.ComponentModel.DoWorkEventArgs e) {
        GeneratePossibleMoves(botRack);
        e.Result = this;
    }

    public void GeneratePossibleMoves(string rack) {

        // The full rack is kept in the field so the recursion can require that at least one tile
        // was placed, meaning its rack has become shorter.
        tempRack = rack;
        possibleMoves = new List<Move>();

        /*** CHECK FOR BOT MOVES ***/
        if (gridMatrix[7, 7] == '?') {
            Debug.Log("first move for bot");
            // The recursion writes rack letters into the grid it is given, so the search gets its
            // own copy of gridMatrix.
            char[,] clonedMatrix = Util.CloneMatrix(gridMatrix);
            // Lowercased to match the words the recursion builds, where board letters are
            // lowercased too.
            HorRecurse(clonedMatrix, rack.ToLower(), 7, 7, string.Empty, 0, 1);
        }

        else {
            // Otherwise every placed tile that starts a run becomes an anchor. Searches start on
            // the tile and on up to seven cells before it, stopping at the board edge or where the
            // cell before the start is occupied. The same is done downwards.
            Debug.Log("grid " + grid);
            // Check all across
            for (int i = 0; i < 15; i++) {
                for (int j = 0; j < 15; j++) {
                    if (gridMatrix[i, j] == '?')
                        continue;
                    // We have found a letter in the grid, check backwards in current row
                    /**** LEFT RIGHT SCAN ****/
                    min = j;
                    // Only a tile with nothing to its left starts a scan across, so each run is
                    // anchored once, from its first tile.
                    if (j <= 0 || gridMatrix[i, j - 1] == '?') {
                        for (int ch = 0; ch < 8; ch++) {
                            char[,] tempGrid = Util.CloneMatrix(gridMatrix);
                            // Check if the chars cross the margin of the grid then return
                            if (j - ch < 0) {
                                break;
                            }
                            if(j-ch>0 && gridMatrix[i, j - ch - 1] != '?') {
                                break;
                            }
                            HorRecurse(tempGrid, rack.ToLower(), i, j - ch, string.Empty, 0, 1);
                        }
                    }
                    /**** TOP-BOTTOM SCAN ****/
                    min = i;
                    // Same rule downwards: only a tile with nothing above it starts a vertical
                    // scan.
                    if (i <= 0 || gridMatrix[i - 1, j] == '?') {
                        for (int ch = 0; ch < 8; ch++) {
                            char[,] tempGrid = Util.CloneMatrix(gridMatrix);

                            // Check if the chars cross the margin of the grid then return
                            if (i - ch < 0) {
                                break;
                            }
                            if(i-ch>0 && gridMatrix[i - ch - 1, j] != '?') {
                                break;
                            }
                            VerRecurse(tempGrid, rack.ToLower(), i - ch, j, string.Empty, 0, 1);
                        }
                    }
                }
            }
        }

    }

    /* Across is Horizontal and down is vertical, x is parallel axies (and not the Col not the x-coordinate) */
    private void HorRecurse(char[,] grid, string rack, int x, int yStart, string word, int score, int wordFactor) {
        // Extends word along row x from column yStart. A run of placed tiles is read whole and
        // appended; an empty cell is tried with every rack letter, and a '*' with each letter a to
        // z, pruned when word is not a trie prefix. score sums letter values times letter factors,
        // and wordFactor multiplies the word factors of covered cells. A move scores wordFactor
        // times score plus the cross-word score from CheckOtherFormedWords.
        string tempRack = (string)rack.Clone();

        // An empty rack ends the branch, so a word that uses the last rack tile is recorded at
        // that tile's placement step.
        if (tempRack.Length == 0) {
            return;
        }

        // Past the right edge, the word is recorded only if a tile was placed (this local tempRack
        // shadows the full-rack field) and the word is in the dictionary. Its last column is 14.
        if (yStart >= 15) {
            int tileScore = 0;
            if (tempRack.Length < this.tempRack.Length 
                && GameController.DictionaryTrie.ContainsKey(word) 
                && CheckOtherFormedWords(grid, x, yStart - 1, true, out tileScore)) {
                AddToPossibleMove(word, x, yStart - 1, true, (wordFactor * score) + tileScore);
            }

            return;
        }

        // Tiles already on the board count their plain value, without letter or word factors.
        // yStart is moved back to the run's last cell, so the recursive call resumes just after
        // it.
        if (grid[x, yStart] != '?') {
            int tileScore = 0;
            string tmpWord = string.Empty;
            while (yStart < 15 && grid[x, yStart] != '?') {
                tileScore += GetTileScoreForGridPosition(x, yStart);
                tmpWord += Convert.ToString(grid[x, yStart]).ToLower();
                yStart++;
            }
            yStart--;
            word += tmpWord;

            if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                int tileScoreOtherStrings = 0;
                if (tempRack.Length < this.tempRack.Length 
                    && GameController.DictionaryTrie.ContainsKey(word) 
                    && CheckOtherFormedWords(grid, x, yStart, true, out tileScoreOtherStrings)) {
                    AddToPossibleMove(word, x, yStart, true, (wordFactor * (score + tileScore)) + tileScoreOtherStrings);
                }
                HorRecurse(grid, tempRack, x, yStart + 1, word, score + tileScore, wordFactor);

            }

            word = word.Remove(word.Length - tmpWord.Length, tmpWord.Length);
        } else {

            for (int i = 0; i < tempRack.Length; i++) {

                // Find the word factor and tile score
                int wordFactorTemp = Constants.WORD_FACTORS[x, yStart];
                int tileScore = GetLetterScore(Convert.ToString(tempRack[i]).ToUpper()) * Constants.LETTER_FACTORS[x, yStart];

                if (tempRack[i] == '*') {

                    for (char c = 'a'; c <= 'z'; c++) {
                        word += c;

                        if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                            int tileScoreOtherStrings = 0;
                            // The cell holds the rack character '*', while the chosen letter is
                            // carried only in word.
                            grid[x, yStart] = tempRack[i];
                            /// check if this is the last letter just for current recursion
                            // if so then add to possible moves
                            if ((yStart + 1) >= 15 || grid[x, yStart + 1] == '?') {
                                if (yStart >= min && GameController.DictionaryTrie.ContainsKey(word) && CheckOtherFormedWords(grid, x, yStart, true, out tileScoreOtherStrings)) {
                                    AddToPossibleMove(word, x, yStart, true, wordFactor * wordFactorTemp * (score + tileScore) + tileScoreOtherStrings);
                                }
                            }
                            // Proceed to next iteration without current tile


                            HorRecurse(grid, tempRack.Remove(i, 1), x, yStart + 1, word, score + tileScore,
                                wordFactor * wordFactorTemp);

                            // Clears the cell after the deeper search, so the next candidate
                            // starts from the same board.
                            grid[x, yStart] = '?';

                        }
                        word = word.Remove(word.Length - 1, 1);

                    }

                } else {
                    word += tempRack[i];

                    if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                        int tileScoreOtherStrings = 0;
                        grid[x, yStart] = tempRack[i];
                        /// check if this is the last letter just for current recursion
                        // if so then add to possible moves
                        if ((yStart + 1) >= 15 || grid[x, yStart + 1] == '?') {
                            if (yStart >= min && GameController.DictionaryTrie.ContainsKey(word) && CheckOtherFormedWords(grid, x, yStart, true, out tileScoreOtherStrings)) {
                                AddToPossibleMove(word, x, yStart, true, wordFactor * wordFactorTemp * (score + tileScore) + tileScoreOtherStrings);
                            }
                        }
                        // Proceed to next iteration without current tile


                        HorRecurse(grid, tempRack.Remove(i, 1), x, yStart + 1, word, score + tileScore,
                            wordFactor * wordFactorTemp);

                        grid[x, yStart] = '?';

                    }
                    word = word.Remove(word.Length - 1, 1);
                }
            }
        }
    }

    private void VerRecurse(char[,] grid, string rack, int xStart, int y, string word, int score, int wordFactor) {
        // Mirrors HorRecurse down column y: rows take the place of columns, and moves are recorded
        // with isAcross false.
        string tempRack = (string)rack.Clone();

        if (tempRack.Length == 0) {
            return;
        }

        // Past the bottom edge, the same checks apply as at the right edge in HorRecurse; the
        // word's last row is 14.
        if (xStart >= 15) {
            int tileScore = 0;

            if (tempRack.Length < this.tempRack.Length 
                && GameController.DictionaryTrie.ContainsKey(word) 
                && CheckOtherFormedWords(grid, xStart - 1, y, false, out tileScore)) {
                AddToPossibleMove(word, xStart - 1, y, false, wordFactor * score + tileScore);
            }

            return;
        }

        // A run of tiles already on the board is read whole, with plain values, and xStart is
        // moved back to its last row before the recursion continues below it.
        if (grid[xStart, y] != '?') {
            int tileScore = 0;
            string tmpWord = string.Empty;

            while (xStart < 15 && grid[xStart, y] != '?') {
                tileScore += GetTileScoreForGridPosition(xStart, y);
                tmpWord += Convert.ToString(grid[xStart, y]).ToLower();
                xStart++;
            }

            word += tmpWord;
            xStart--;

            if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                int tileScoreOtherStrings = 0;
                if (tempRack.Length < this.tempRack.Length 
                    && GameController.DictionaryTrie.ContainsKey(word) 
                    && CheckOtherFormedWords(grid, xStart, y, false, out tileScoreOtherStrings)) {
                    AddToPossibleMove(word, xStart, y, false, (score + tileScore) * wordFactor + tileScoreOtherStrings);
                }
                VerRecurse(grid, tempRack, xStart + 1, y, word, score + tileScore, wordFactor);

            }
            word = word.Remove(word.Length - tmpWord.Length, tmpWord.Length);

        } else {

            // Each rack character is tried on the empty cell; '*' expands to a through z, and
            // branches are pruned when word is not a trie prefix.
            for (int i = 0; i < tempRack.Length; i++) {

                /// find the current word factor, tile factor and tile score
                int wordFactorTemp = Constants.WORD_FACTORS[xStart, y];
                int tileScore = GetLetterScore(Convert.ToString(tempRack[i]).ToUpper()) * Constants.LETTER_FACTORS[xStart, y];

                if (tempRack[i] == '*') {

                    for (char c = 'a'; c <= 'z'; c++) {
                        word += c;

                        if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                            int tileScoreOtherStrings = 0;
                            grid[xStart, y] = tempRack[i];

                            /// check for whether the current letter is the last one played
                            if ((xStart + 1) >= 15 || grid[xStart + 1, y] == '?') {
                                if (xStart >= min && GameController.DictionaryTrie.ContainsKey(word) && CheckOtherFormedWords(grid, xStart, y, false, out tileScoreOtherStrings)) {
                                    AddToPossibleMove(word, xStart, y, false, wordFactor * wordFactorTemp * (score + tileScore) + tileScoreOtherStrings);
                                }
                            }

                            VerRecurse(grid, tempRack.Remove(i, 1), xStart + 1, y, word, score + tileScore,
                                wordFactor * wordFactorTemp);

                            // Restores the empty cell, so the next candidate starts from the same
                            // board.
                            grid[xStart, y] = '?';
                        }
                        word = word.Remove(word.Length - 1, 1);
                    }

                } else {
                    word += tempRack[i];

                    if (GameController.DictionaryTrie.ContainsKeyAsPrefix(word)) {
                        int tileScoreOtherStrings = 0;
                        grid[xStart, y] = tempRack[i];

                        /// check for whether the current letter is the last one played
                        if ((xStart + 1) >= 15 || grid[xStart + 1, y] == '?') {
                            if (xStart >= min && GameController.DictionaryTrie.ContainsKey(word) && CheckOtherFormedWords(grid, xStart, y, false, out tileScoreOtherStrings)) {
                                AddToPossibleMove(word, xStart, y, false, wordFactor * wordFactorTemp * (score + tileScore) + tileScoreOtherStrings);
                            }
                        }

                        VerRecurse(grid, tempRack.Remove(i, 1), xStart + 1, y, word, score + tileScore,
                            wordFactor * wordFactorTemp);

                        grid[xStart, y] = '?';
                    }
                    word = word.Remove(word.Length - 1, 1);
                }
            }
        }
    }

    // Check othe words formed as a result of placement
    private bool CheckOtherFormedWords(char[,] grid, int x, int y, bool isAcross, out int score) {
        // Validates and scores the cross words of a move that ends at (x, y). It walks back along
        // the move from its end to the first empty cell. Cells already filled in gridMatrix are
        // skipped; for each new cell, the perpendicular run through it is read. A one-letter run
        // forms no word and is skipped. Any run not in the trie fails the whole move with score 0.
        // Each valid run adds its tile values times the new cell's word factor.
        string openCurEntry = string.Empty;
        string tempRack = this.tempRack.ToLower();

        score = 0;
        if (isAcross) {
            // go up and check for word
            for (int i = y; i >= 0; i--) {
                if (grid[x, i] == '?') {
                    break;
                }
                string tmp = string.Empty + grid[x, i];

                int tempScore = 0, tempWordFactor = 1;

                // Check grid to see if it is a played letter or not
                if (gridMatrix[x, i] == '?') {
                    // A letter found in the full rack is scored as that letter with the cell's
                    // letter factor; any other letter is taken to be a blank.
                    if (tempRack.Contains(tmp)) {
                        tempScore = GetLetterScore(tmp.ToUpper()) * Constants.LETTER_FACTORS[x, i];
                    } else {
                        /// account for the blank tile when performing the check
                        tempScore = Constants.LETTER_SCORE[26] * Constants.LETTER_FACTORS[x, i];
                    }
                } else {
                    continue;
                }
                tempWordFactor = Constants.WORD_FACTORS[x, i];

                //Check the remaining letters left and right of the letter
                for (int j = x - 1; j >= 0; j--) {
                    if (grid[j, i] == '?') {
                        break;
                    }
                    tmp = Convert.ToString(grid[j, i]) + tmp;
                    // Neighbouring tiles are already on the board, so they add their plain value
                    // from gridMatrix.
                    tempScore += GetTileScoreForGridPosition(j, i);
                }
                for (int j = x + 1; j < 15; j++) {
                    if (grid[j, i] == '?') {
                        break;
                    }
                    tmp += Convert.ToString(grid[j, i]);
                    tempScore += GetTileScoreForGridPosition(j, i);
                }
                tmp = tmp.ToLower();
                // A new tile with no perpendicular neighbours forms no cross word.
                if (tmp.Length < 2) {
                    continue;
                }
                openCurEntry += tmp + " ";
                if (!GameController.DictionaryTrie.ContainsKey(tmp)) {
                    score = 0;
                    return false;
                }
                score += tempScore * tempWordFactor;
            }
        } else {
            // go left and check for word
            for (int i = x; i >= 0; i--) {
                // Down moves walk up the column from the end; each new cell's cross word runs
                // along its row.
                if (grid[i, y] == '?') {
                    break;
                }
                string tmp = string.Empty + grid[i, y];

                int tempScore = 0, tempWordFactor = 1;

                // Check grid to see if it is a played letter or not
                if (gridMatrix[i, y] == '?') {
                    if (tempRack.Contains(tmp)) {
                        tempScore = GetLetterScore(tmp.ToUpper()) * Constants.LETTER_FACTORS[i, y];
                    } else {
                        /// account for the blank tile when performing the check
                        tempScore = Constants.LETTER_SCORE[26] * Constants.LETTER_FACTORS[i, y];
                    }
                } else {
                    continue;
                }
                tempWordFactor = Constants.WORD_FACTORS[i, y];

                //Check the remaining letters left and right of the letter
                for (int j = y - 1; j >= 0; j--) {
                    if (grid[i, j] == '?') {
                        break;
                    }
                    tmp = Convert.ToString(grid[i, j]) + tmp;
                    tempScore += GetTileScoreForGridPosition(i, j);
                }
                for (int j = y + 1; j < 15; j++) {
                    if (grid[i, j] == '?') {
                        break;
                    }
                    tmp += Convert.ToString(grid[i, j]);
                    tempScore += GetTileScoreForGridPosition(i, j);
                }
                tmp = tmp.ToLower();
                if (tmp.Length < 2) {
                    continue;
                }
                openCurEntry += tmp + " ";
                if (!GameController.DictionaryTrie.ContainsKey(tmp)) {
                    score = 0;
                    return false;
                }
                score += tempScore * tempWordFactor;
            }
        }
        return true;
    }

    // works for moves across and down
    private void AddToPossibleMove(string word, int x, int y, bool isAcross, int score) {
        // Example: an across word of length 4 ending at (7, 10) is stored starting at (7, 7).
        Move move = new Move();
        move.Word = word;
        int len = word.Length;
        // if the word is across the move is placed at y - 1
        // because it was already incremented during the recursion
        // on last symbol (i.e symbol at x , y causes y to increment)
        // and the expression x,y is the final position where the last char in the word is placed(or not placed)
        if (isAcross) {
            y -= (len - 1);
        } else {
            x -= (len - 1);
        }
        move.X = x;
        move.Y = y;
        move.IsAcross = isAcross;
        move.Score = score;
        possibleMoves.Add(move);
    }

    private int GetTileScoreForGridPosition(int x, int y) {
        // Reads the committed board. Jokers score LETTER_SCORE[26]; any other cell is indexed by
        // its letter minus 'A', so the cell must hold an uppercase letter.
        if (isJoker[x, y])
            return Constants.LETTER_SCORE[26];
        int idx = gridMatrix[x, y] - 65;
        return Constants.LETTER_SCORE[idx];
    }

    private int GetLetterScore(string c) {
        // Uppercases, then maps A to 0 through Z to 25; anything else, such as '*', gets slot 26.
        // For example, "c" gives LETTER_SCORE[2].
        c = c.ToUpper();
        int idx = c[0] - 65;
        if (idx >= 0 && idx < 26)
            return Constants.LETTER_SCORE[idx];
        return Constants.LETTER_SCORE[26];        // indicates its a joker
    }

    /// <summary>
    /// Sends signal to server to get the completed games data
    /// </summary>
    public static void GetCompletedGamesData() {
        
        // Asks for completed games with gc set to 10, on top of the list data and the user info.
        // The completedGames branch of the response handler consumes the reply.
        JSONObject jdataDict = new JSONObject();
        
        JSONObject info = Util.GetListData();
        info = User.GetUserInfo(info);

        info.AddField("gc", "10");
        jdataDict.AddField("c", "mpgame");
        jdataDict.AddField("a", "completedGames");
        jdataDict.AddField("d", info);

        Connection.Conn.SendRequest("https://server.example:13010/rest", jdataDict);
        Debug.Log("Getting Completed Games List");
    }

    /// <summary>
    /// Get the multiplayer games which are currently active
    /// </summary>
    public static void GetOpenMultiPlayerGamesData() {

        Debug.Log("Inside GetMultiPlayerData Method");
        // Asks for the user's open games. The openGames branch of the response handler rebuilds
        // the lists from the reply.
        JSONObject jdataDict = new JSONObject();

        JSONObject info = Util.GetListData();
        info = User.GetUserInfo(info);

        jdataDict.AddField("c", "mpgame");
        jdataDict.AddField("a", "openGames");
        jdataDict.AddField("d", info);

        Connection.Conn.SendRequest("https://server.example:13010/rest", jdataDict);
        Debug.Log("Getting MultiPlayer Games List");
    }

    public void ResetTileColor() {
        // Turns the tiles at the newLetterIds board slots back to the blue tile with white text on
        // both text children, then hides the old score block.
        if (newLetterIds != null) {
            foreach (int idx in newLetterIds) {
                BoardTile tile = GameController.data.BoardSlots[idx].GetComponentInChildren<BoardTile>();
                tile.GetComponent<SpriteRenderer>().color = Constants.COLOR_BUTTON_BLUE;
                tile.transform.GetChild(0).GetComponent<TextMesh>().color = Constants.COLOR_TEXT_WHITE;
                tile.transform.GetChild(1).GetComponent<TextMesh>().color = Constants.COLOR_TEXT_WHITE;
            }
        }
        GameController.data.oldScoreBlock.SetActive(false);
    }
}
