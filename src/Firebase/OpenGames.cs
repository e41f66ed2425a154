namespace Firebase
{
	using System.Linq;
	using System.Collections.Generic;
	using Firebase.Database;
	
	/// <summary>
	/// Local mirror of this player's "mpgames_st/&lt;refId&gt;" node in the database: game id
	/// mapped to the last-played time of that game, persisted to a file so it survives restarts.
	/// </summary>
	public class OpenGames
	{
		private const string FILENAME = "nextmoves.dat";
		private static OpenGames openGames;


		// this is for a cheap syncronization to avoid race conditions. setState adds to the state
		// and once it reaches 2 it will start the listener for firebase changes. This is to avoid any writes from firebase
		// listener when we are editing our local list.
		private	int state = 0;

		// Dictionary to store list of open games (that is key:gameId, value: last played time) (Just like maintained at firebase)
		private Dictionary<string, object> openGamesDictionary = new Dictionary<string, object>();
		public string refId; 
		public OpenGames()
		{
		}

		public void setState(int count)
		{
			// The listener starts only when the running total is exactly 2; a third call or a
			// negative count that skips past 2 never subscribes.
			state += count;
			if (state == 2)
			{
				subscribeForNewData();
			}
		}

		/// <summary>
		/// Lazily created single instance. The register flag only matters on the first call; later
		/// calls return the cached instance and ignore it.
		/// </summary>
		public static OpenGames getOpenGames(bool register = false)
		{
			if (openGames != null)
			{
				return openGames;
			}
			openGames = new OpenGames();
			openGames.Load(register);
			return openGames;
		}

		public void Load(bool register)
		{
			UnityEngine.Debug.Log("loading open games");
			var obj = Util.LoadFromFile(FILENAME);
			if (obj != null)
			{
				// Replaces the in-memory dictionary wholesale, so values keep whatever numeric
				// type the file held. The (long) casts elsewhere expect long values.
				openGamesDictionary = (Dictionary<string, object>)obj;
			}
			if(register)
			{
				subscribeForNewData();
			}
		}

		public void UpdateLastPLayedForGame(MultiPlayerGame gameObj)
		{
			openGamesDictionary[gameObj.GameId] = gameObj.LastPlayed;
			Save();
		}

		public void UpdateOpponentData(MultiPlayerGame gameObj)
		{
			UnityEngine.Debug.Log("Update opponent data called - " + gameObj.GameId);
			// Skip when we made the last move and the local record is already at least this new.
			// The opponent has then already been told about this move.
			if (gameObj.LastPlayedBy == User.RefId && openGamesDictionary.ContainsKey(gameObj.GameId) && (long)openGamesDictionary[gameObj.GameId] >= gameObj.LastPlayed)
			{
				UnityEngine.Debug.Log("Not updating opponent game data for gameid = " + gameObj.GameId);
				return;
			}
			// update opponent
			
			var updateDict = new Dictionary<string, object>();
			updateDict.Add(gameObj.GameId, gameObj.LastPlayed);
			// Writes the new time under the opponent's node so their own ValueChanged listener
			// picks the move up.
			FirebaseDB.getDBRef().Child("mpgames_st").Child(gameObj.GetOpponentRefId()).UpdateChildrenAsync(updateDict);
			UpdateLastPLayedForGame(gameObj);
		}

		public void removeGame(MultiPlayerGame game)
		{
			FirebaseDB.getDBRef().Child("mpgames_st").Child(User.RefId).Child(game.GameId).RemoveValueAsync();
			// The opponent is updated before the local entry is removed, because
			// UpdateOpponentData reads this dictionary to decide whether to skip.
			UpdateOpponentData(game);
			// Removed only in memory, not saved. The file keeps the entry until the next Save.
			openGamesDictionary.Remove(game.GameId);
		}

		public void Save()
		{
			Util.WriteToFile(FILENAME, openGamesDictionary);
		}

		public void subscribeForNewData(string tmp_refid = null)
		{
			UnityEngine.Debug.Log("**Subscribe new data");
			if (tmp_refid == null)
				tmp_refid = User.RefId;
			if (refId != null)
				FirebaseDatabase.DefaultInstance.GetReference("mpgames_st/" + refId).ValueChanged -= HandleValueChanged;
			// The id argument is not used for the subscription; it always follows User.RefId. The
			// handler is removed from the old path first so repeated calls do not stack duplicate
			// handlers.
			refId = User.RefId;
			FirebaseDatabase.DefaultInstance.GetReference("mpgames_st/" + refId).ValueChanged += HandleValueChanged;
		}

		void HandleEventHandler(object sender, ValueChangedEventArgs e)
		{

		}

		public void writeDummyData()
		{
			var updateDict = new Dictionary<string,object>();
			updateDict.Add("gameid",87);
			FirebaseDB.getDBRef().Child("mpgames_st").Child(User.RefId).UpdateChildrenAsync(updateDict);
		}

		// Handler to handle all the game changes that are initiated by the opponent
		// This handler takes care of updating the internal data structures
		void HandleValueChanged(object sender, ValueChangedEventArgs args)
		{
			UnityEngine.Debug.Log("****value changed called");
			if (args.DatabaseError != null)
			{
				UnityEngine.Debug.LogError(args.DatabaseError.Message);
				return;
			}
			DataSnapshot snapshot = args.Snapshot;
			var dictionary = (Dictionary<string, object>)snapshot.Value;
			if (dictionary == null)
			{
				UnityEngine.Debug.Log("No data received, returning");
				return;
			}
			List<string> gamesDataToFetch = new List<string>();
			foreach (KeyValuePair<string, object> entry in dictionary)
			{
				bool needToSync = true;
				// Both sides are unboxed as long. A local entry whose time is at least the
				// server's is treated as up to date. Any key missing locally is always synced.
				if (openGamesDictionary.ContainsKey(entry.Key) && (long)openGamesDictionary[entry.Key] >= (long)dictionary[entry.Key])
				{
					needToSync = false;
				}
				if (needToSync)
				{
					gamesDataToFetch.Add(entry.Key);
					UnityEngine.Debug.Log("need to update gameid = " + entry.Key + "," + entry.Value + "," + openGamesDictionary.ContainsKey(entry.Key));
				}
			}
			if (gamesDataToFetch.Count > 0)
			{
				// Saved before the per-game work below, so entries added to the dictionary in that
				// loop are written only by a later save.
				Save();
				// This dictionary maps each gameId with the game object (for existing games only)
				Dictionary<string,MultiPlayerGame> gamesObjMap = new Dictionary<string, MultiPlayerGame>();
				foreach (MultiPlayerGame gameObj in UIController.instance.mlGameList)
				{
					// Add throws on a duplicate GameId, so mlGameList must hold each game at most
					// once.
					gamesObjMap.Add(gameObj.GameId, gameObj);
				}
				
				foreach (string gameId in gamesDataToFetch)
				{
					bool needToFetchData = false;
					if(gamesObjMap.ContainsKey(gameId))
					{
						if (openGamesDictionary.ContainsKey(gameId))
						{	
							// Option 1: game already present and we need to update it
							if(gamesObjMap[gameId].LastPlayed < (long) dictionary[gameId])
							{
								// ie current game state is older
								// sync the current game
								gamesObjMap[gameId].SyncCurrentGame(true, false);
							}
							else
							{
								UnityEngine.Debug.Log("current game data is already updated" + gameId + "," + gamesObjMap[gameId].LastPlayed);
							}
						}
						else
						{
							// Option 2: game is present, but key is not there in the local open games dictionary	
							if(gamesObjMap[gameId].LastPlayed >= (long) dictionary[gameId])
							{
								// ie current game state is same or newer
								// update the local open games dictionary
								openGamesDictionary[gameId] = gamesObjMap[gameId].LastPlayed;
							}
							else
							{
								needToFetchData = true;
							}
						}
					}
					else
					{
						// game does not exist - need to fetch the complete data
						needToFetchData = true;
					}
					if(needToFetchData)
					{
						UnityEngine.Debug.Log("Fetching gameid = " + gameId);
						MultiPlayerGame.FetchNewGame(gameId);
					}
				}
			}
		}

		public void RemoveCompletedGame(MultiPlayerGame game)
		{
			FirebaseDB.getDBRef().Child("mpgames_st").Child(User.RefId).Child(game.GameId).RemoveValueAsync();
			openGamesDictionary.Remove(game.GameId);
		}
	}
}
