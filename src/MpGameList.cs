/*
 * Drives the home screen's game list: it builds one panel per multiplayer game from UIController's
 * result, your-move, their-move and completed lists, plus a row of best-match player panels drawn
 * from server JSON, friends and built-in bots. Panels are instantiated once and kept in
 * per-section lists and in a map keyed by game id; after that they are only reparented, attached
 * under panelContainer in a fixed section order by PopulateMainList and detached to the scene root
 * by UnpopulateMainList. Show activates the screen, and PostShow then rebuilds the list, refreshes
 * elapsed-time labels and runs the first-time-user, returning-player and rate flows. Button
 * handlers hide the screen before handing control to UIController.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Text.RegularExpressions;
using Library;

/// <summary>
/// Component on the home screen object; Awake stores it in the static instance, so the most
/// recently awakened copy is the one other code reaches.
/// </summary>
public class MpGameList : MonoBehaviour
{
	/// <summary>
	/// Null until Awake runs; read through MpGameList.instance by code outside this class.
	/// </summary>
	public static MpGameList instance = null;

	/// <summary>
	/// Cached in Awake as this component's own GameObject; Show and Hide toggle it and
	/// SetScreenOffSet resizes its RectTransform.
	/// </summary>
	GameObject screen;
	public GameObject bestMatchContainer;
	public GameObject bestMatchCanvas;
	public GameObject bestMatchListContainer;
	public GameObject bestMatchListPrefab;
	public GameObject bestMatchType;
	public GameObject buttonPanel;
	public GameObject completedGameType;
	public GameObject fbButton;
	public GameObject floatingButton;
	public GameObject floatingScreen;
	public GameObject ftueScreen;
	public GameObject ftueBeforeRandom;
	public GameObject ftueAfterRandom;
	/// <summary>
	/// Set in RandomOpponentClick while FTUE is running; in this class it is read only by a log
	/// line in PopulateYourMovePanel.
	/// </summary>
	public bool ftueRandomClicked = false;
	public GameObject gameResultContainer;
	public GameObject gameResultType;
	public GameObject panelContainer;
	public GameObject lastPanel;
	public GameObject playerListPrefab;
	public GameObject rateUsPopup;
	public GameObject returningPlayerPopup;
	public ScrollRect scrollView;
	public GameObject tileImage;
	public GameObject theirMoveType;
	public GameObject yourMoveType;

	/// <summary>
	/// Open state of the floating create menu; FloatingButtonClicked flips it after acting, while
	/// Show and HideFloatingScreen force it back to false.
	/// </summary>
	bool floatingScreenActive = false;
	/// <summary>
	/// Maps a game id to the panel most recently instantiated for that game; a later panel for the
	/// same id overwrites the entry, but the older panel stays in its section list.
	/// UpdateTimeForPanels walks this map.
	/// </summary>
	Dictionary<string, GameObject> homePanelMap;

	public Dictionary<string, GameObject> HomePanelMap {
		get { return homePanelMap; }
		set { homePanelMap = value; }
	}

	/// <summary>
	/// These lists own the panel instances. Populate and Unpopulate only move them between parents,
	/// so a panel persists across Show and Hide until something else destroys it.
	/// </summary>
	public List<GameObject> bestMatchPanels;
	public List<GameObject> completedGamesPanels;
	public List<GameObject> gameResultPanels;
	public List<GameObject> theirMovePanels;
	public List<GameObject> yourMovePanels;

	public bool FloatingScreenActive {
		get{ return floatingScreenActive; }
		set{ floatingScreenActive = value; }
	}

	/// <summary>
	/// Creates every collection before any other method runs, since the panel methods assume the
	/// lists and map are non-null.
	/// </summary>
	void Awake(){
		instance = this;
		screen = gameObject;

		homePanelMap = new Dictionary<string, GameObject> ();
		bestMatchPanels = new List<GameObject> ();
		completedGamesPanels = new List<GameObject> ();
		gameResultPanels=new List<GameObject>();
		theirMovePanels = new List<GameObject> ();
		yourMovePanels = new List<GameObject> ();

		// Setting last game launch time
		if (!PlayerPrefs.HasKey ("LAST_LAUNCH_TIME")) {
			// Logs the stored value before it is replaced on this first recorded launch.
			Debug.Log ("LastLaunchTime is: " + Game.LastLaunchTime);
			Game.LastLaunchTime = Util.GetCurrentTimestamp ();

			// The LAST_LAUNCH_TIME pref is only a flag with value 1 marking that a launch time has
			// been recorded; the timestamp itself is kept through Game.LastLaunchTime.
			PlayerPrefs.SetInt ("LAST_LAUNCH_TIME", 1);
			PlayerPrefs.Save ();
		} else {
			// 259200 seconds is three days (3 × 86400). A launch within three days of the stored
			// time refreshes it; an older one keeps the stale value, and PostShow later stamps it
			// through ReturningPlayer.SetLastLaunchTime after showing the returning-player popup.
			if (Util.GetCurrentTimestamp () - Game.LastLaunchTime < 259200) {
				Debug.Log ("$$$$Setting last game launch time");
				Game.LastLaunchTime = Util.GetCurrentTimestamp ();
			} else {
				Debug.Log ("Time should be set, once the popup has been shown");
			}
		}

		// Setting the 1st launch time
		if (!PlayerPrefs.HasKey ("RATE_TIME")) {
			// Runs once per install because the RATE_TIME flag persists: it stamps the start of
			// the rate-prompt timer and remembers the build version seen at first launch.
			Game.RateTimer = Util.GetCurrentTimestamp();
			Game.OldbuildVersion = Util.GetVersionCode();
			PlayerPrefs.SetInt ("RATE_TIME", 1);
			PlayerPrefs.Save ();
			Debug.Log ("Saved players first launch Time");
		}
	}

	/// <summary>
	/// Only activates the screen and requests a banner; the list itself is rebuilt in PostShow.
	/// </summary>
	public void Show(){
		screen.SetActive (true);
		floatingScreenActive = false;
		AdNetwork.instance.RequestBanner ();
	}

	/// <summary>
	/// Closes the floating menu, detaches every panel and then deactivates the screen. The panels
	/// survive in their lists, so a later PopulateMainList can attach them again.
	/// </summary>
	public void Hide(){
		HideFloatingScreen ();
		UnpopulateMainList();
		screen.SetActive (false);
	}

	/// <summary>
	/// Runs after Show. The list is rebuilt before the time labels are refreshed so the refreshed
	/// panels are the ones attached, and the Facebook button is rebound on each call because login
	/// state may have changed.
	/// </summary>
	public void PostShow(){
		RepopulateMainList ();
		UpdateTimeForPanels ();
		ToggleFbButton ();
		// FTUE that is on and started: variant 1 advances to its next screen, and variant 2 jumps
		// the screen index to 10 and shows its home overlay.
		if (FTUE.Ftue && FTUE.FtueStarted) {
			if (FTUE.FtueVariant == 1) {
				FTUE.instance.ShowNextFtueScreen ();
			} else if (FTUE.FtueVariant == 2) {
				FTUE.ScreenIndex = 10;
				FTUE.instance.ShowHomeFtueForVariant2 ();
			}
			Debug.Log ("checking for remaining ftue");
		} else if (!FTUE.Ftue) {
			// A saved mid-FTUE marker resumes the tutorial: variant 1 restarts at screen index 5
			// and deletes the marker, while variant 2 turns FTUE back on and flags it as resumed,
			// leaving the marker in place. Either way execution carries on into the normal home
			// setup below.
			if (PlayerPrefs.HasKey ("FTUE_MID_RESUME") && !FTUE.Ftue) {
				if (FTUE.FtueVariant == 1) {
					FTUE.instance.ResumeFTUE ();
					FTUE.ScreenIndex = 5;
					FTUE.instance.ShowNextFtueScreen ();
					PlayerPrefs.DeleteKey ("FTUE_MID_RESUME");
					PlayerPrefs.Save ();
				} else if (FTUE.FtueVariant == 2) {
					FTUE.Ftue = true;
					FTUE.FtueResumed = true;
					FTUE.instance.ShowHomeFtueForVariant2 ();
				}
			}

			// Normal home setup: scrolling is enabled, the banner shown, notifications
			// initialised, the screen offset applied and the VIEW counter bumped.
			scrollView.vertical = true;
			AdNetwork.instance.ShowBannerAd ();
			Util.InitializeNotification ();
			Util.SetScreenOffSet (screen);
			CheckForSessionCount ();
			// CheckForReturningPlayer is evaluated first on every call. If it returns false and
			// the popup is closed, the rate popup check runs; if the popup is already open, the
			// method returns; otherwise the popup is shown after loading local random players when
			// ReturningPlayer.TempList is null, and the launch time is stamped.
			if (!ReturningPlayer.CheckForReturningPlayer () && !returningPlayerPopup.activeSelf) {
				RatePopup.CheckForRatePopUp ();
			} else {
				if (returningPlayerPopup.activeSelf) {
					return;
				}
				if (ReturningPlayer.TempList == null) {
					Game.LoadRandomPlayersFromLocal ();
				}

				Track.TrackDialog ("return_player", "view", "", "", "", "");
				returningPlayerPopup.SetActive(true);
				ReturningPlayer.SetLastLaunchTime();
			}
		}
	}

	/// <summary>
	/// Ads variant 0 fills the parent; any other variant moves the top edge down by 150 units,
	/// since offsetMax is the upper-right corner offset and a negative y lowers it. PostShow
	/// applies the offset through Util.SetScreenOffSet instead of this method.
	/// </summary>
	public void SetScreenOffSet(){
		if (AdNetwork.instance.adsVariant == 0) {
			screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0, 0);
			screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0, 0);
		} else {
			screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0, 0);
			screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0, -150f);
		}
	}

	/// <summary>
	/// Unpopulating first hides all headers and deactivates the best-match panels, so
	/// PopulateMainList starts from a known state and reapplies section order from scratch.
	/// </summary>
	public void RepopulateMainList(){
		UnpopulateMainList ();
		PopulateMainList ();
	}

	/// <summary>
	/// Builds the list top to bottom: results, your move, best-match header and row, button panel,
	/// their move, completed games, last panel. SetParent puts each panel at the end of the
	/// container, and every header except the results header is moved to the end before its panels,
	/// so the sections stack in that order.
	/// </summary>
	public void PopulateMainList(){
		// populate game results list
		if (gameResultPanels.Count > 0) {
			gameResultType.SetActive (true);
			foreach (GameObject obj in gameResultPanels) {
				obj.transform.SetParent (panelContainer.transform, false);
			}
		}
		//populate yours list
		if (yourMovePanels.Count > 0) {
			yourMoveType.SetActive (true);
			yourMoveType.transform.SetAsLastSibling ();
			foreach (GameObject obj in yourMovePanels) {
				obj.transform.SetParent (panelContainer.transform, false);
			}
		}
		// populate best match list
		bestMatchType.SetActive (true);
		bestMatchType.transform.SetAsLastSibling ();
		bestMatchContainer.SetActive (true);
		// The canvas is moved last and the container right after it, so the container sits below
		// the canvas.
		bestMatchCanvas.transform.SetAsLastSibling ();
		bestMatchContainer.transform.SetAsLastSibling ();
		// The order is shuffled on every repopulate; the Index values set further down follow the
		// new order.
		Util.Shuffle(bestMatchPanels);
		// Resets the anchored position of the container's first grandchild to the origin, so each
		// visit starts the row from its origin.
		bestMatchContainer.transform.GetChild (0).GetChild (0).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);

		// Panels are all inactive here because UnpopulateMainList deactivated them. A player who
		// already has an open game, or the user, keeps the panel inactive, and
		// FillMissingBestMatchList replaces inactive panels only, so activating the rest first is
		// what marks which panels need replacing.
		bool foundAny = false;
		foreach (GameObject obj in bestMatchPanels) {
			BestMatchPanel bObj = obj.GetComponent<BestMatchPanel>();
			if (UIController.instance.openGameRidMap.Contains (bObj.Info.refId)) {
				foundAny = true;
				continue;
			}

			if (bObj.Info.refId == User.RefId) {
				foundAny = true;
				continue;
			}

			obj.SetActive (true);
		}

		if (foundAny) {
			// Uses the random players most recently received from the server as the replacement
			// pool.
			FillMissingBestMatchList (UIController.instance.randomPlayersFromServer);
		}

		int j = 0;
		// Attaches and activates every best-match panel, including any for which
		// FillMissingBestMatchList found no replacement, and renumbers Index to the shuffled
		// position.
		foreach (GameObject obj in bestMatchPanels) {
			BestMatchPanel bObj = obj.GetComponent<BestMatchPanel>();
			obj.transform.SetParent (bestMatchListContainer.transform, false);
			obj.SetActive (true);
			if (bObj != null) {
				bObj.Index = j;
			}
			j++;
		}
		buttonPanel.SetActive (true);
		buttonPanel.transform.SetAsLastSibling ();

		if (theirMovePanels.Count > 0) {
			theirMoveType.SetActive(true);
			theirMoveType.transform.SetAsLastSibling ();
			foreach (GameObject obj in theirMovePanels) {
				obj.transform.SetParent (panelContainer.transform, false);
			}
		}
		// populate completed games
		if (completedGamesPanels.Count > 0) {
			completedGameType.SetActive (true);
			completedGameType.transform.SetAsLastSibling ();
			foreach (GameObject obj in completedGamesPanels) {
				obj.transform.SetParent (panelContainer.transform, false);
			}
		}
		// populate last banner room
		lastPanel.SetActive (true);
		lastPanel.transform.SetAsLastSibling ();
	}

	/// <summary>
	/// Detaches and deactivates any panel showing the user, then refills it. The refilled panel
	/// stays inactive and detached until the next PopulateMainList attaches it.
	/// </summary>
	public void CheckForSelfBestPanelAndFillNew(){
		foreach(GameObject panel in bestMatchPanels){
			BestMatchPanel bObj = panel.GetComponent<BestMatchPanel> ();
			if (bObj.Info.refId == User.RefId) {
				panel.transform.SetParent (null, false);
				panel.SetActive (false);
				FillMissingBestMatchList(UIController.instance.randomPlayersFromServer);
			}
		}
	}

	/// <summary>
	/// Headers are hidden and panels detached to the scene root with SetParent(null). Best-match
	/// panels are also deactivated, which PopulateMainList and FillMissingBestMatchList depend on.
	/// </summary>
	public void UnpopulateMainList(){
		gameResultType.SetActive (false);
		if (gameResultPanels.Count > 0) {
			foreach (GameObject obj in gameResultPanels) {
				obj.transform.SetParent (null, false);
			}
		}
		yourMoveType.SetActive (false);
		if (yourMovePanels.Count > 0) {
			foreach (GameObject obj in yourMovePanels) {
				obj.transform.SetParent (null, false);
			}
		}
		bestMatchType.SetActive (false);
		bestMatchContainer.SetActive (false);
		buttonPanel.SetActive (false);

		foreach (GameObject obj in bestMatchPanels) {
			obj.transform.SetParent (null, false);
			obj.SetActive (false);
		}
		theirMoveType.SetActive (false);
		if (theirMovePanels.Count > 0) {
			foreach (GameObject obj in theirMovePanels) {
				obj.transform.SetParent (null, false);
			}
		}
		completedGameType.SetActive (false);
		if (completedGamesPanels.Count > 0) {
			foreach (GameObject obj in completedGamesPanels) {
				obj.transform.SetParent (null, false);
			}
		}
		lastPanel.SetActive (false);
	}

	/// <summary>
	/// Reattaches the best-match panels and resets their scale to 1 without changing their active
	/// state.
	/// </summary>
	public void PopulateBestMatchPanels() {
		Debug.Log ("$$$populating best match panels");
		foreach (GameObject obj in bestMatchPanels) {
			obj.transform.SetParent (bestMatchListContainer.transform,false);
			obj.transform.localScale = new Vector3 (1, 1, 1);
		}
	}

	#region FloatingScreen
	/// <summary>
	/// Opening rotates the plus button to −45° and closing rotates it back to 0°, each over 0.1 s
	/// with DOTween; the flag is flipped only after the branch so the branch reads the state before
	/// the click.
	/// </summary>
	public void FloatingButtonClicked(){
		if (!floatingScreenActive) {
			floatingScreen.SetActive (true);
			floatingButton.transform.DOLocalRotate (new Vector3 (0f, 0f, -45), 0.1f);
			Track.TrackCounter ("main", "start", "create_plus", "click", "", "", "", "", "");
		} else {
			floatingScreen.SetActive (false);
			floatingButton.transform.DOLocalRotate (new Vector3 (0f, 0f, 0f), 0.1f);
			Track.TrackCounter ("main", "start", "create_plus", "none", "", "", "", "", "");
		}
		floatingScreenActive = !floatingScreenActive;
	}

	/// <summary>
	/// Unconditional close, used by Hide whether or not the menu was open.
	/// </summary>
	public void HideFloatingScreen(){
		floatingScreen.SetActive (false);
		floatingButton.transform.DOLocalRotate (new Vector3 (0f, 0f, 0f), 0.1f);
		floatingScreenActive = false;
	}
	#endregion

	#region buttonAction
	/// <summary>
	/// Listeners are cleared before adding so repeated PostShow calls never stack handlers.
	/// Logged-out users get a connect action and logged-in users get the friend list.
	/// </summary>
	void ToggleFbButton(){
		if (!Util.IsFbLoggedIn ()) {
			fbButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
			fbButton.GetComponent<Button> ().onClick.AddListener (FbConnectButtonClicked);
			fbButton.GetComponent<Button> ().GetComponentInChildren<Text> ().text = "Connect Facebook";
		} else {
			fbButton.GetComponent<Button> ().onClick.RemoveAllListeners ();
			fbButton.GetComponent<Button> ().onClick.AddListener (ShowFriendListScreenFromMain);
			fbButton.GetComponent<Button> ().GetComponentInChildren<Text> ().text = "Play With Friends";
		}
	}

	/// <summary>
	/// Login is attempted only with a connection; otherwise an in-play notice is shown.
	/// </summary>
	public void FbConnectButtonClicked(){
		if (!UIController.instance.CheckForInternet ()) {
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			return;
		}
		FaceBookInitializer.Instance.Login ();
	}

	/// <summary>
	/// Without a connection the notice is shown and nothing is tracked.
	/// </summary>
	public void ShowFriendListScreenFromMain(){
		if (!UIController.instance.CheckForInternet ()) {
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			return;
		}
		Track.TrackCounter ("main", "footer", "game", "friends", "", "", "", "", "");
		Track.TrackCounter ("main", "start", "best_match", "friend", "", "", "", "", "");
		ShowFriendListScreen ();
	}

	public void ShowFriendListScreenFromFloating(){
		Track.TrackCounter ("main", "start", "create_plus", "friend", "", "", "", "", "");
		ShowFriendListScreen (true);
	}

	/// <summary>
	/// A non-empty PermissionList triggers another login instead, and the screen stays visible.
	/// Otherwise the home screen is hidden before the friends list opens, with fromFloating passed
	/// through.
	/// </summary>
	public void ShowFriendListScreen(bool fromFloating = false){
		if (FaceBookInitializer.PermissionList.Count > 0) {
			FaceBookInitializer.instance.Login();
			return;
		}
		Hide ();
		UIController.instance.ShowFacebookFriendsList (false,fromFloating);
	}

	/// <summary>
	/// The fromFtue flag fires the first-random analytics events. While FTUE runs, the resume
	/// marker is cleared, the prompt hidden and, unless FTUE was resumed, the scripted bot move at
	/// MoveIndex − 1 is played on the current game, so MoveIndex must be at least 1 there.
	/// </summary>
	public void RandomOpponentClick(bool fromFtue = false){
		if (!UIController.instance.CheckForInternet ()) {
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			return;
		}
		
		Hide ();
		Track.TrackCounter ("main", "footer", "game", "random_opponent", "", "", "", "", "");
		if (fromFtue) {
			Util.fireAdjustEvent("fh95ef", "first_random");
			FirebaseEvents.FireFirebaseEvent("first_random");
		}
		if (FTUE.Ftue) {
			PlayerPrefs.DeleteKey ("FTUE_MID_RESUME");
			PlayerPrefs.Save ();
			ftueRandomClicked = true;
			Track.TrackCounter("ftue","ftue_7","random_opponent", "", "", "", "", "", "");
			FTUE.instance.ftueBeforeRandom.SetActive (false);
			if (!FTUE.FtueResumed) {
				UIController.instance.PerformBotMove (GameController.currentGame.GameId, FTUE.instance.BotMoves [FTUE.MoveIndex - 1]);
			}
			PlayerPrefs.Save ();
		}
		UIController.instance.StartRandomGame ("best_match","main",false,fromFtue);
	}

	/// <summary>
	/// Same connectivity check and hide as RandomOpponentClick, but with no tracking or FTUE steps,
	/// and true passed as StartRandomGame's third argument.
	/// </summary>
	public void SmartMatchClick(){
		if (!UIController.instance.CheckForInternet ()) {
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			return;
		}
		
		Hide ();
		UIController.instance.StartRandomGame ("create_plus",string.Empty,true);
	}

	/// <summary>
	/// No connectivity check, unlike the other game starters.
	/// </summary>
	public void SoloPlayClick(){
		Hide ();
		UIController.instance.CreateNewBotGame ("create_plus", string.Empty, false, true);
	}

	/// <summary>
	/// Offline, the notice is shown, and the game continues only when it is a bot game whose
	/// opponent ref id is "%BOT%"; any other game returns here.
	/// </summary>
	public void ContinueGame(MultiPlayerGame mObj){
		if (!UIController.instance.CheckForInternet ()) {
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			if (!mObj.Bot || mObj.GetOpponentRefId () != "%BOT%") {
				return;
			}
		}
		Hide ();
		UIController.instance.ContinueGame (mObj);

		// Continuing a game while FTUE is on ends the tutorial, and the FTUE pref set to 1 records
		// that it is done.
		if (FTUE.Ftue) {
			Track.TrackCounter("ftue","ftue_11","play", "", "", "", "", "", "");
			FTUE.instance.ftueAfterRandom.SetActive (false);
			FTUE.Ftue = false;
			FTUE.FtueStarted = false;
			Debug.Log ("Stop the ftue now");
			PlayerPrefs.SetInt ("FTUE", 1);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// The tracked opponent is whichever player is not the user, along with that player's friend
	/// type.
	/// </summary>
	public void Rematch(MultiPlayerGame mObj){
		if(!UIController.instance.CheckForInternet ()){
			UIController.instance.ShowInPlayNotif (String.Empty, "noInternet");
			return;
		}
		Hide ();
		if (User.RefId == mObj.Player1RefId) {
			Track.TrackCounter ("main", "play", "completed", "rematch", "", Friends.typeOfFriend (mObj.Player2RefId), mObj.Player2RefId, "", "");
		} else {
			Track.TrackCounter ("main", "play", "completed", "rematch", "", Friends.typeOfFriend (mObj.Player1RefId), mObj.Player1RefId, "", "");
		}

		UIController.instance.RematchButtonClicked (mObj);
	}
	#endregion

	#region TimeUpdate
	/// <summary>
	/// Elapsed time is in seconds here. For each mapped panel the matching game is found by a
	/// linear scan of mlGameList, and child 5 gets "s" under 60, "m" under 3600, "h" under
	/// Util.ONE_DAY, otherwise "d". For example 4000 seconds becomes 4000/3600 = "1h". A difference
	/// of zero or less, or a game id missing from mlGameList, leaves the label as it was.
	/// </summary>
	public void UpdateTimeForPanels(){

		foreach (KeyValuePair<string, GameObject> entry in homePanelMap) {
			string gId = entry.Key;
			GameObject obj = entry.Value;
			MultiPlayerGame mObj = null;
			foreach (MultiPlayerGame mp in UIController.instance.mlGameList) {
				if (mp.GameId == gId) {
					mObj = mp;
					break;
				}
			}
			if (mObj != null) {
				long diffTime = Util.GetCurrentTimestamp() - mObj.LastPlayed;
				if (diffTime > 0 && diffTime < 60) {
					obj.transform.GetChild(5).GetComponent<Text> ().text = "" + diffTime + "s";	
				} else if (diffTime >= 60 && diffTime < 3600) {
					diffTime = diffTime / 60;
					obj.transform.GetChild(5).GetComponent<Text> ().text = "" + diffTime + "m";			
				} else if (diffTime >= 3600 && diffTime < Util.ONE_DAY) {
					diffTime = diffTime / 3600;
					obj.transform.GetChild(5).GetComponent<Text> ().text = "" + diffTime + "h";			
				} else if (diffTime >= Util.ONE_DAY) {
					diffTime = diffTime / Util.ONE_DAY;
					obj.transform.GetChild(5).GetComponent<Text> ().text = "" + diffTime + "d";			
				} 
			}
		}
	}
	#endregion

	#region PanelMaker
	/// <summary>
	/// Creates panels for each non-empty source list, appending to the section lists without
	/// clearing earlier panels. The best-match header and container are switched on here as well.
	/// </summary>
	public void PanelMaker(){
		if (UIController.grList.Count > 0) {
			MakeGameResultsPanel ();
		}
		if (UIController.ymList.Count > 0) {
			MakeYourMovePanels ();
		}

		bestMatchType.SetActive (true);
		bestMatchContainer.SetActive (true);

		if (UIController.tmList.Count > 0) {
			Debug.Log("Making thier Move Panels");
			MakeTheirMovePanels ();
		}
		if (UIController.cmpList.Count > 0) {
			Debug.Log("Making cmp Move Panels");
			MakeCompletedGamesPanel ();
		}
	}

	#region my_moves
	/// <summary>
	/// All sections share playerListPrefab, so each populate method sets every child's visibility
	/// and position itself. In this layout child 3 holds the opponent's last word and child 4 is
	/// hidden. Any click continues the game.
	/// </summary>
	public void PopulateYourMovePanel(GameObject panel, MultiPlayerGame mObj){
		panel.transform.localScale = new Vector3 (1, 1, 1);
		panel.GetComponent<Button> ().onClick.RemoveAllListeners();
		panel.GetComponent<Button> ().onClick.AddListener(()=>{ContinueGame(mObj);});

		panel.transform.GetChild (0).gameObject.SetActive (true);
		panel.transform.GetChild (1).gameObject.SetActive (true);
		panel.transform.GetChild (2).gameObject.SetActive (true);
		panel.transform.GetChild (3).gameObject.SetActive (true);
		panel.transform.GetChild (4).gameObject.SetActive (false);
		panel.transform.GetChild (3).GetChild (0).GetComponent<Text>().text = "";
		panel.transform.GetChild (5).gameObject.SetActive (true);
		panel.transform.GetChild (6).gameObject.SetActive (false);
		panel.transform.GetChild (7).gameObject.SetActive (false);
		panel.transform.GetChild (8).gameObject.SetActive (true);

		panel.transform.GetChild (1).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (604, -70);
		panel.transform.GetChild (3).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (475, -138);
		panel.transform.GetChild (5).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-84f, -138);
		panel.transform.GetChild (2).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (604, -207);
		panel.transform.GetChild (2).GetComponent<RectTransform> ().sizeDelta = new Vector2 (580, 78);

		// The user as player 1 sees player 2's details and their own score first; the else branch
		// mirrors this for the user as player 2.
		if (User.RefId == mObj.Player1RefId){
			// An empty "wl" means no word info, so the word row's second child is hidden instead
			// of being built.
			if (mObj.Player2Info ["wl"] != "") {
				PopulateWordInfo (mObj.Player2Info ["wl"], panel, mObj.Player2Info ["sl"], mObj);
			} else {
				panel.transform.GetChild (3).GetChild (1).gameObject.SetActive (false);
			}

			// Human opponents show only the first space-separated part of "nm", so "Ann Lee" shows
			// "Ann"; bot names are shown whole.
			if (mObj.GetOpponentRefId () != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player2Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player2Info ["nm"];
			}
			panel.transform.GetChild (2).GetComponent<Text> ().text = mObj.Player1Info ["sc"] + " vs " + mObj.Player2Info ["sc"];

			// Elapsed time is in minutes here: 0 shows "0s", 1–59 "m", 60–1439 "h" (150 → "2h"),
			// and 1440 or more "d". A negative result falls through to "m". PostShow later
			// overwrites this label through UpdateTimeForPanels, which works in seconds.
			int res = (int)(Util.GetCurrentTimestamp () - mObj.LastPlayed) / 60;
			if (res == 0) {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "s";
			} else if (res >= 60 && res < 1440) {
				res = res / 60;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "h";	
			} else if (res >= 1440) {
				res = res / 1440;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "d";	
			} else {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "m";	
			}

			// The opponent's picture goes into the avatar's nested image, using "fid" and "nm".
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject, mObj.Player2Info ["fid"], mObj.Player2Info ["nm"]);
		} else {
			if (mObj.Player1Info ["wl"] != "") {
				PopulateWordInfo (mObj.Player1Info ["wl"], panel, mObj.Player1Info ["sl"], mObj);
			} else {
				panel.transform.GetChild (3).GetChild (1).gameObject.SetActive (false);
			}

			if (mObj.GetOpponentRefId () != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player1Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player1Info ["nm"];
			}
			panel.transform.GetChild (2).GetComponent<Text> ().text = mObj.Player2Info ["sc"] + " vs " + mObj.Player1Info ["sc"];

			int res = (int)(Util.GetCurrentTimestamp () - mObj.LastPlayed) / 60;
			if (res == 0) {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "s";
			} else if (res >= 60 && res < 1440) {
				res = res / 60;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "h";	
			} else if (res >= 1440) {
				res = res / 1440;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "d";	
			} else {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "m";	
			}
				
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject, mObj.Player1Info ["fid"], mObj.Player1Info ["nm"]);
		}
		if (FTUE.Ftue && ftueRandomClicked && mObj.GetOpponentRefId () == "%BOT%") {
			Debug.Log ("child is: " + FTUE.instance.ftueAfterRandom.transform.GetChild (2).GetChild (1).name);
		}
	}

	public void MakeYourMovePanels(){
		foreach (MultiPlayerGame item in UIController.ymList) {
			// Each call makes a fresh instance, which replaces any map entry already held for this
			// game id.
			GameObject panel = Instantiate (playerListPrefab);
			if (homePanelMap.ContainsKey (item.GameId)) {
				homePanelMap [item.GameId] = panel;
			} else {
				homePanelMap.Add (item.GameId, panel);
			}
			yourMovePanels.Add (panel);
			PopulateYourMovePanel (panel, item);
		}
	}
	#endregion

	#region their_move
	/// <summary>
	/// Their-move layout: child 3, the word row, is hidden and child 4 becomes a nudge button.
	/// Child 4's listeners are cleared up front because a nudge for the other player is added in
	/// each branch.
	/// </summary>
	public void PopulateTheirMovePanel(GameObject panel, MultiPlayerGame mObj){
		panel.transform.localScale = new Vector3 (1, 1, 1);
		panel.GetComponent<Button> ().onClick.RemoveAllListeners();
		panel.GetComponent<Button> ().onClick.AddListener(()=>{ContinueGame(mObj);});
		panel.transform.GetChild (4).GetComponent<Button> ().onClick.RemoveAllListeners();

		panel.transform.GetChild (0).gameObject.SetActive (true);
		panel.transform.GetChild (1).gameObject.SetActive (true);
		panel.transform.GetChild (2).gameObject.SetActive (true);
		panel.transform.GetChild (4).gameObject.SetActive (true);
		panel.transform.GetChild (5).gameObject.SetActive (true);
		// Bots cannot be nudged, so the nudge button is hidden for them even though it was enabled
		// just above.
		if (mObj.GetOpponentRefId() != "%BOT%") {
			panel.transform.GetChild (4).gameObject.SetActive (true);
		} else {
			panel.transform.GetChild (4).gameObject.SetActive (false);
		}
		panel.transform.GetChild (6).gameObject.SetActive (false);
		panel.transform.GetChild (7).gameObject.SetActive (false);
		panel.transform.GetChild (3).gameObject.SetActive (false);
		panel.transform.GetChild (8).gameObject.SetActive (true);

		panel.transform.GetChild (1).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (601, -113.5f);
		panel.transform.GetChild (4).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-81f, -119f);
		panel.transform.GetChild (5).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-81f, -202.5f);
		panel.transform.GetChild (2).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (601, -182.5f);
		panel.transform.GetChild (2).GetComponent<RectTransform> ().sizeDelta = new Vector2 (580, 53);

		if (User.RefId == mObj.Player1RefId){
			if (mObj.GetOpponentRefId () != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player2Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player2Info ["nm"];	
			}
			panel.transform.GetChild (2).GetComponent<Text> ().text = mObj.Player1Info ["sc"] + " vs " + mObj.Player2Info ["sc"];
			// The nudge closure captures mObj, so it nudges player 2 in this game when clicked.
			panel.transform.GetChild (4).GetComponent<Button> ().onClick.AddListener (()=>{Game.Nudge(mObj.Player2RefId,mObj.GameId);});
			// Same minute-based formatting as the your-move panel: 0 → "0s", under 60 → "m", under
			// 1440 → "h", otherwise "d".
			int res = (int)(Util.GetCurrentTimestamp()-mObj.LastPlayed)/60;
			if(res == 0){
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "s";
			} else if (res >= 60 && res < 1440) {
				res = res / 60;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "h";	
			} else if (res >= 1440) {
				res = res / 1440;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "d";	
			} else {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "m";	
			}

			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player2Info["fid"],mObj.Player2Info["nm"]);
		}else{
			if (mObj.GetOpponentRefId () != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player1Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player1Info ["nm"];	
			}
			panel.transform.GetChild (2).GetComponent<Text> ().text = mObj.Player2Info ["sc"] + " vs " + mObj.Player1Info ["sc"];
			panel.transform.GetChild (4).GetComponent<Button> ().onClick.AddListener (()=>{Game.Nudge(mObj.Player1RefId,mObj.GameId);});
			int res = (int)(Util.GetCurrentTimestamp()-mObj.LastPlayed)/60;
			if(res == 0){
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "s";
			} else if (res >= 60 && res < 1440) {
				res = res / 60;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "h";	
			} else if (res >= 1440) {
				res = res / 1440;
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "d";	
			} else {
				panel.transform.GetChild (5).GetComponent<Text> ().text = "" + res + "m";	
			}

			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player1Info["fid"],mObj.Player1Info["nm"]);
		}
	}

	public void MakeTheirMovePanels(){
		foreach (MultiPlayerGame item in UIController.tmList) {
			GameObject panel = Instantiate (playerListPrefab);
			if (homePanelMap.ContainsKey (item.GameId)) {
				homePanelMap [item.GameId] = panel;
			} else {
				homePanelMap.Add (item.GameId, panel);
			}
			theirMovePanels.Add (panel);
			PopulateTheirMovePanel (panel, item);
		}
	}
	#endregion

	#region Game_results
	/// <summary>
	/// Result panels hide the score, word row, nudge and time, and show child 6 as a rematch button
	/// with child 7 as the status text. Clicking the panel still continues the game.
	/// </summary>
	public void PopulateGameResultsPanel(GameObject panel, MultiPlayerGame mObj){
		panel.transform.localScale = new Vector3 (1, 1, 1);
		panel.GetComponent<Button> ().onClick.RemoveAllListeners();
		panel.GetComponent<Button> ().onClick.AddListener(()=>{ContinueGame(mObj);});

		panel.transform.GetChild (0).gameObject.SetActive (true);
		panel.transform.GetChild (1).gameObject.SetActive (true);
		panel.transform.GetChild (2).gameObject.SetActive (false);
		panel.transform.GetChild (3).gameObject.SetActive (false);
		panel.transform.GetChild (4).gameObject.SetActive (false);
		panel.transform.GetChild (5).gameObject.SetActive (false);
		panel.transform.GetChild (6).gameObject.SetActive (true);
		panel.transform.GetChild (7).gameObject.SetActive (true);
		panel.transform.GetChild (6).GetComponent<Button> ().onClick.AddListener (()=>{Rematch(mObj);});
		panel.transform.GetChild (8).gameObject.SetActive (true);

		panel.transform.GetChild (1).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (597, (-113.5f));
		panel.transform.GetChild (7).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (600, (-182.5f));
		panel.transform.GetChild (7).GetComponent<RectTransform> ().sizeDelta = new Vector2 (580, 53);
		panel.transform.GetChild (6).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-81f, (-133.5f));

		int res;
		if (User.RefId == mObj.Player1RefId) {
			if (mObj.GetOpponentRefId() != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player2Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player2Info ["nm"];
			}
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player2Info["fid"],mObj.Player2Info["nm"]);

			// The _1 and _2 states name player 1 and player 2, so the same status reads "YOU" or
			// "THEY" depending on which side the user is. A decline hides the rematch button, win
			// and loss both read "SEE WHO WON" so the result is not revealed, and any other status
			// leaves the text unchanged.
			res=mObj.GameStatus;
			if(res==Util.NOT_INITIALIZED_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.NOT_INITIALIZED_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.WIN_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="SEE WHO WON";
			}else if(res==Util.LOSS_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="SEE WHO WON";
			}else if(res==Util.RESIGN_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU RESIGNED";
			}else if(res==Util.RESIGN_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY RESIGNED";
			}else if(res==Util.DRAW_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="GAME DRAWN";
			}
		} else { 
			if (mObj.GetOpponentRefId() != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player1Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player1Info ["nm"];
			}
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player1Info["fid"],mObj.Player1Info["nm"]);

			// Mirror of the player-1 branch: the _1 states now describe the opponent and the _2
			// states describe the user.
			res=mObj.GameStatus;
			if(res==Util.NOT_INITIALIZED_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.NOT_INITIALIZED_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.WIN_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="SEE WHO WON";
			}else if(res==Util.LOSS_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="SEE WHO WON";
			}else if(res==Util.RESIGN_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY RESIGNED";
			}else if(res==Util.RESIGN_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU RESIGNED";
			}else if(res==Util.DRAW_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="GAME DRAWN";
			}
		}
	}

	public void MakeGameResultsPanel(){
		foreach (MultiPlayerGame item in UIController.grList) {
			GameObject panel = Instantiate (playerListPrefab);
			if (homePanelMap.ContainsKey (item.GameId)) {
				homePanelMap [item.GameId] = panel;
			} else {
				homePanelMap.Add (item.GameId, panel);
			}
			gameResultPanels.Add (panel);
			PopulateGameResultsPanel (panel, item);
		}
	}
	#endregion

	#region Completed_Games
	/// <summary>
	/// Same layout as the result panels, but the outcome is spelled out, and forfeit states are
	/// handled as well.
	/// </summary>
	public void PopulateCompletedGamesPanel(GameObject panel, MultiPlayerGame mObj){
		panel.transform.localScale = new Vector3 (1, 1, 1);
		panel.GetComponent<Button> ().onClick.RemoveAllListeners();
		panel.GetComponent<Button> ().onClick.AddListener(()=>{ContinueGame(mObj);});

		panel.transform.GetChild (0).gameObject.SetActive (true);
		panel.transform.GetChild (1).gameObject.SetActive (true);
		panel.transform.GetChild (2).gameObject.SetActive (false);
		panel.transform.GetChild (3).gameObject.SetActive (false);
		panel.transform.GetChild (4).gameObject.SetActive (false);
		panel.transform.GetChild (5).gameObject.SetActive (false);
		panel.transform.GetChild (6).gameObject.SetActive (true);
		panel.transform.GetChild (7).gameObject.SetActive (true);
		panel.transform.GetChild (6).GetComponent<Button> ().onClick.AddListener (()=>{Rematch(mObj);});
		panel.transform.GetChild (8).gameObject.SetActive (true);

		panel.transform.GetChild (1).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (597, (-113.5f));
		panel.transform.GetChild (7).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (600, (-182.5f));
		panel.transform.GetChild (7).GetComponent<RectTransform> ().sizeDelta = new Vector2 (580, 53);
		panel.transform.GetChild (6).GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-81f, (-133.5f));

		int res;
		if (User.RefId == mObj.Player1RefId) {
			if (mObj.GetOpponentRefId() != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player2Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player2Info ["nm"];
			}
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player2Info["fid"],mObj.Player2Info["nm"]);

			// WIN_STATE and LOSS_STATE are from player 1's side: as player 1 a WIN_STATE reads
			// "YOU WON", while in the else branch the same value reads "YOU LOST". The forfeit
			// states flip the same way.
			res=mObj.GameStatus;
			if(res==Util.NOT_INITIALIZED_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.NOT_INITIALIZED_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.WIN_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU WON";
			}else if(res==Util.LOSS_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU LOST";
			}else if(res==Util.RESIGN_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU RESIGNED";
			}else if(res==Util.RESIGN_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY RESIGNED";
			}else if(res==Util.DRAW_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="GAME DRAWN";
			}else if(res==Util.LOSS_FORFEIT){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU TIMED OUT";
			}else if(res==Util.WIN_FORFEIT){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY TIMED OUT";
			}
		} else { 
			if (mObj.GetOpponentRefId() != "%BOT%") {
				panel.transform.GetChild (1).GetComponent<Text> ().text = Regex.Split (mObj.Player1Info ["nm"], " ") [0];
			} else {
				panel.transform.GetChild (1).GetComponent<Text> ().text = mObj.Player1Info ["nm"];
			}
			UIController.instance.LoadImageToObject (panel.transform.GetChild (0).GetChild (0).GetChild (0).gameObject,mObj.Player1Info["fid"],mObj.Player1Info["nm"]);

			res=mObj.GameStatus;
			if(res==Util.NOT_INITIALIZED_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.NOT_INITIALIZED_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU DECLINED";
				panel.transform.GetChild (6).gameObject.SetActive (false);
			}else if(res==Util.WIN_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU LOST";
			}else if(res==Util.LOSS_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU WON";
			}else if(res==Util.RESIGN_STATE_1){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY RESIGNED";
			}else if(res==Util.RESIGN_STATE_2){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU RESIGNED";
			}else if(res==Util.DRAW_STATE){
				panel.transform.GetChild (7).GetComponent<Text> ().text="GAME DRAWN";
			}else if(res==Util.LOSS_FORFEIT){
				panel.transform.GetChild (7).GetComponent<Text> ().text="THEY TIMED OUT";
			}else if(res==Util.WIN_FORFEIT){
				panel.transform.GetChild (7).GetComponent<Text> ().text="YOU TIMED OUT";
			}
		}
	}

	public void MakeCompletedGamesPanel(){
		foreach (MultiPlayerGame item in UIController.cmpList) {
			GameObject panel = Instantiate (playerListPrefab);
			if (homePanelMap.ContainsKey (item.GameId)) {
				homePanelMap [item.GameId] = panel;
			} else {
				homePanelMap.Add (item.GameId, panel);
			}
			completedGamesPanels.Add (panel);
			PopulateCompletedGamesPanel (panel, item);
		}
	}
	#endregion

	/// <summary>
	/// wordsFormed holds one entry per move separated by commas, and each entry lists word indices
	/// separated by colons; only the last move is used. For example "12:7,30:31" yields ints
	/// ["30","31"]. A final value of "-1" means a pass and "-2" a swap; otherwise one word is drawn
	/// as tiles followed by its score badge.
	/// </summary>
	private void PopulateWordInfo(string wordsFormed, GameObject obj,string score, MultiPlayerGame mObj){
		float x_pos = 22f;
		string[] arr = wordsFormed.Split (',');
		string str = arr [arr.Length - 1];
		string[] ints = str.Split (':');
		GameObject container = obj.transform.GetChild (3).gameObject;
		Transform scoreImageObj = container.transform.Find("ScoreImage");

		// clear the previous children
		for (int i = 0; i < container.transform.childCount; i++) {
			GameObject child = container.transform.GetChild (i).gameObject;
			if (child.name != "PassSwapText" && child.name != "ScoreImage") {
				Destroy (child);
			}
		}

		if (ints [ints.Length - 1] == "-1") {
			container.transform.GetChild (0).GetComponent<Text> ().text = "THEY PASSED";
			scoreImageObj.gameObject.SetActive (false);
		} else if (ints [ints.Length - 1] == "-2") {
			container.transform.GetChild (0).GetComponent<Text> ().text = "THEY USED SWAP";
			scoreImageObj.gameObject.SetActive (false);
		} else {
			scoreImageObj.gameObject.SetActive (true);
			container.transform.GetChild (0).GetComponent<Text> ().text = "";
			string[] words = new string[ints.Length];

			int j;
			for (j = 0;j < words.Length; j++) {
				// Each index is turned into a word through GameController.GetWordForIndex, so
				// every entry must parse as an int.
				words [j] = GameController.GetWordForIndex (Convert.ToInt32 (ints [j]));
			}

			string targetWord = "";
			// All NewLetterIds but the last are cell ids on a 15-wide grid: row = id / 15 and
			// column = id − row × 15, so id 47 maps to row 3, column 2, and the letter is read
			// from GridMatrix.
			string[] newLetterArr = new string[mObj.NewLetterIds.Length - 1];
			for (j = 0; j < mObj.NewLetterIds.Length - 1; j++) {
				int idx = mObj.NewLetterIds [j] / 15;
				int jdx = mObj.NewLetterIds [j] - (idx * 15);
				newLetterArr [j] = mObj.GridMatrix [idx, jdx].ToString();
				Debug.Log ("New Letter id is: " + newLetterArr [j]);
			}

			List<int> countArr = new List<int> ();

			// Counts how many of the new letters occur in each word, after lowercasing each
			// letter, so the words from GetWordForIndex are matched in lowercase.
			foreach (string wd in words) {
				Debug.Log ("wd is: " + wd);
				int count = 0;
				for (int i = 0; i < newLetterArr.Length; i++) {
					if (wd.Contains (newLetterArr [i].ToLower ())) {
						count++;
					}
				}
				countArr.Add (count);
			}

			// chosenOne ends at the last index whose count is greater than the one before it, or 0
			// if there is none. Counts [1,3,2] give 1: index 0 is below index 1, and index 1 is
			// not below index 2.
			int chosenOne = 0;
			for (int i = 0; i < countArr.Count; i++) {
				if (i != countArr.Count - 1 && countArr [i] < countArr [i + 1]) {
					chosenOne = i + 1;
				}
			}
			targetWord = words [chosenOne].ToUpper ();

			{
				// The last comma-separated entry of the score string is the score shown on the
				// badge.
				string[] score_arr = score.Split (',');
				string ln = score_arr [score_arr.Length - 1];
				targetWord = targetWord.ToUpper ();
				for (int i = 0; i < container.transform.childCount; i++) {
					GameObject child = container.transform.GetChild (i).gameObject;
					if (child.name != "PassSwapText" && child.name != "ScoreImage") {
						Destroy (child);
					}
				}

				foreach (char letter in targetWord) {
					// Tiles are instantiated with no parent, so the given position becomes their
					// local position when SetParent keeps local values; x starts at 22 and grows
					// by 60, so "CAT" puts tiles at 22, 82 and 142.
					GameObject tileObj = Instantiate (tileImage,new Vector3(x_pos,-27.5f,0f),Quaternion.identity);
					tileObj.transform.GetChild (0).GetComponent<Text> ().text = letter.ToString ().ToUpper ();
					x_pos += 60;
					tileObj.transform.SetParent (container.transform, false);

					tileObj.transform.SetAsLastSibling ();
				}
				scoreImageObj.GetChild (0).GetComponent<Text> ().text = ln;
				// The last child is the last tile placed, since each tile was moved last, so the
				// badge sits at that tile plus (41, 23) and is then itself moved last.
				scoreImageObj.localPosition = container.transform.GetChild (container.transform.childCount - 1).localPosition + new Vector3 (41, 23, 0);
				scoreImageObj.SetAsLastSibling ();
			}
		}
	}
	#endregion    

	/************* Best Match Panel Things *************/
	public void FillMissingBestMatchList(JSONObject inputList){
		// Opponents of every game in mlGameList are excluded from replacements so no one is
		// offered twice.
		HashSet<string> existingSet = new HashSet<string> ();
		for (int i = 0; i < UIController.instance.mlGameList.Count; i++) {
			existingSet.Add (UIController.instance.mlGameList [i].GetOpponentRefId ());
		}
		// Nothing happens before any best-match panel exists. currentListSet starts with every
		// panel's current ref id, including the panels being replaced, so a replaced player is
		// never picked straight back.
		if (bestMatchPanels.Count != 0) {
			string curRefId = string.Empty;
			int j;
			HashSet<string> currentListSet = new HashSet<string> ();
			for (int i = 0; i < bestMatchPanels.Count; i++) {
				currentListSet.Add (bestMatchPanels [i].GetComponent<BestMatchPanel> ().Info.refId);
			}
			for (int i = 0; i < bestMatchPanels.Count; i++) {
				GameObject obj = bestMatchPanels [i];
				// Only inactive panels are replaced. If a panel has no BestMatchPanel, curRefId
				// keeps the value from the previous replaced panel.
				if (!obj.activeSelf) {
					BestMatchPanel bObj = obj.GetComponent<BestMatchPanel> ();
					if (bObj != null) {
						curRefId = bObj.Info.refId;
					}
					string currType = Friends.typeOfFriend (curRefId); 
					Debug.Log ("type == "+currType);
					JSONObject currPlayerInfo = new JSONObject ();

					// The replacement keeps the kind of player it replaces: a bot is swapped for
					// the first bot neither shown nor in a game, and a friend for the first such
					// playing friend.
					if (currType == "multi_bot") { // it was a multi bot
						Debug.Log ("BESTMATCH Adding multiBot");
						j=0;
						for (; j < Constants.TOTAL_MP_BOTS; j++) {
							Dictionary<string, string> botDict = Constants.GET_BOT_INFO (j);
							string botRefId = botDict ["refid"];
							if (currentListSet.Contains (botRefId) || existingSet.Contains(botRefId)) {
								continue;
							}
							currPlayerInfo.AddField ("n", botDict ["name"]);
							currPlayerInfo.AddField ("fb", botDict ["pic"]);
							currPlayerInfo.AddField ("r", botDict ["refid"]);
							break;
						}
					} else if (currType == "friend") { // it was a friend
						Debug.Log ("BESTMATCH Adding Friend");
						j=0;
						for (; j < Friends.playingFriends.Count; j++) {						
							string frRefId = Friends.playingFriends [j].RefId; 
							if (currentListSet.Contains (frRefId) || existingSet.Contains(frRefId)) {
								continue;
							}
							currPlayerInfo.AddField ("n", Friends.playingFriends [j].Name);
							currPlayerInfo.AddField ("fb", Friends.playingFriends [j].FbId);
							currPlayerInfo.AddField ("r", Friends.playingFriends [j].RefId);
							break;
						}
					}

					// A random opponent, or a bot or friend with no free candidate, takes the
					// first entry of inputList that is neither shown nor in a game.
					if (currType == "random_opponent" || !currPlayerInfo.HasField ("n")) { // if friend was not found or it was random_opponent
						Debug.Log ("BESTMATCH Adding Random opponent");
						j = 0;
						for (; j < inputList.list.Count; j++) {
							string randRefId = inputList.list [j].GetField ("r").str;
							if (currentListSet.Contains (randRefId) || existingSet.Contains(randRefId)) {
								continue;
							}
							currPlayerInfo = inputList.list [j];
							break;
						}
					} 

					// Last resort: the first bot not already shown. Unlike the first bot search,
					// this one ignores existing games.
					if (!currPlayerInfo.HasField ("n")) { // if still not found
						Debug.Log("UNable to find a new player showing mp bots");
						j = 0;
						for (; j < Constants.TOTAL_MP_BOTS; j++) {
							Dictionary<string, string> botDict = Constants.GET_BOT_INFO (j);
							string botRefId = botDict ["refid"];
							if (currentListSet.Contains (botRefId)) {
								continue;
							}
							currPlayerInfo.AddField ("n", botDict ["name"]);
							currPlayerInfo.AddField ("fb", botDict ["pic"]);
							currPlayerInfo.AddField ("r", botDict ["refid"]);
							break;
						}
						if (currPlayerInfo.HasField ("n")) {
							Debug.Log ("Found mp bots");
						} else {
							Debug.Log ("still unable to find a bot");	
						}	
					}

					// With a candidate, the name, info and play listener are rebuilt. The
					// placeholder sprite is set before the picture loads so the previous player's
					// face is not left showing. Without a candidate the panel keeps its old data.
					if (currPlayerInfo.HasField ("n")) {
						obj.transform.GetChild (0).GetComponent<Text> ().text = currPlayerInfo.GetField ("n").str;
						Library.FriendListInfo pInfo = new Library.FriendListInfo (currPlayerInfo.GetField ("n").str, currPlayerInfo.GetField ("fb").str, currPlayerInfo.GetField ("r").str);
						obj.transform.GetChild (2).GetComponent<Button> ().onClick.RemoveAllListeners ();
						if (bObj != null) {
							bObj.Info = pInfo;
						}
						obj.transform.GetChild (2).GetComponent<Button> ().onClick.AddListener (() => {
							UIController.instance.PlayWithBestMatch (bObj);
						});

						obj.transform.GetChild (1).GetChild (0).GetChild (0).GetComponent<Image>().sprite = UIController.instance.notifProfileImage;
						UIController.instance.LoadImageToObject (obj.transform.GetChild (1).GetChild (0).GetChild (0).gameObject, currPlayerInfo.GetField ("fb").str, currPlayerInfo.GetField ("n").str);
						// Adding the new ref id stops a later panel in this same pass from
						// choosing the same player.
						currentListSet.Add (currPlayerInfo.GetField("r").str);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the best-match row from inputList, friends and bots. Candidates go into one list in
	/// order: bots, up to two recent friends, server players, playing friends, server content.
	/// Panels are then assigned by walking that list up to BEST_MATCH_PANEL_COUNT, so entries late
	/// in the list are dropped first.
	/// </summary>
	public void MakeBestMatchList(JSONObject inputList){
		Debug.Log ("**** reloading best match panel");
		Dictionary<string,int> refIdIndexMap = new Dictionary<string,int> ();
		List<JSONObject> list = new List<JSONObject> ();
		HashSet<string> refIdSet = new HashSet<string> ();
		List<JSONObject> recentlyPlayedFriends = new List<JSONObject> ();
		List<JSONObject> newRecentlyPlayedFriends = new List<JSONObject> ();

		// 604800 seconds is seven days. A recent friend is one played within that window who has
		// no open game.
		long weekAgo = Util.GetCurrentTimestamp () - 604800;
		foreach (Friend2 item in Friends.psFriends) {
			if (!UIController.instance.openGameRidMap.Contains (item.RefId) && item.lastPlayed > weekAgo) {
				JSONObject obj = new JSONObject ();
				obj.AddField ("n", item.Name);
				obj.AddField ("fb", item.FbId);
				obj.AddField ("r", item.RefId);
				newRecentlyPlayedFriends.Add (obj);
			}
		}

		// With two or fewer recent friends all of them are taken, so shuffling only matters above
		// two. Two are then taken at most.
		if (newRecentlyPlayedFriends.Count > 2) {
			Util.Shuffle (newRecentlyPlayedFriends);
		}

		int cnt = 2;
		int i = 0;
		for (;cnt > 0 && i < newRecentlyPlayedFriends.Count; cnt--, i++) {
			recentlyPlayedFriends.Add (newRecentlyPlayedFriends [i]);
		}

		List<JSONObject> playingFriendsList = new List<JSONObject> ();
		List<JSONObject> responseList = new List<JSONObject> ();	
		int list_ids = 0;
		// Playing friends are added only when the server sent nothing, starting at a random offset
		// and wrapping around. Friends with open games or already added are skipped, up to
		// BEST_MATCH_MAX_FRIEND_COUNT.
		if (inputList.list.Count == 0) {
			// adding playing friends list
			if (Friends.playingFriends.Count > 0) {
				int bound = 0;
				int startPoint = Util.getRandomIntInRange (0, Friends.playingFriends.Count);
				while (bound < Friends.playingFriends.Count && list_ids < Constants.BEST_MATCH_MAX_FRIEND_COUNT) {
					if (!UIController.instance.openGameRidMap.Contains (Friends.playingFriends [startPoint].RefId) && !refIdSet.Contains (Friends.playingFriends [startPoint].RefId)) {
						JSONObject newObj = new JSONObject ();
						newObj.AddField ("n", Friends.playingFriends [startPoint].Name);
						newObj.AddField ("fb", Friends.playingFriends [startPoint].FbId);
						newObj.AddField ("r", Friends.playingFriends [startPoint].RefId);
						playingFriendsList.Add (newObj);
						list_ids++;
						refIdSet.Add (Friends.playingFriends [startPoint].RefId);
					} 
					bound++;
					startPoint++;
					// startPoint can only reach Count here, so the modulo wraps it to 0.
					if (startPoint >= Friends.playingFriends.Count) {
						startPoint %= Friends.playingFriends.Count;
					}
				}
			} else {
				Debug.Log ("**No playing friends present");
			}

			// adding server content
			i = 0;
			int index = Util.getRandomIntInRange (0, inputList.list.Count);
			for (; i < inputList.list.Count; i++) {
				string tmp_refId = inputList.list [index].GetField ("r").str;
				if (!UIController.instance.openGameRidMap.Contains (tmp_refId) && !refIdSet.Contains(tmp_refId) && !inputList.list [index].GetField ("fb").str.Equals(string.Empty)) {
					responseList.Add (inputList.list [index]);
					refIdSet.Add (tmp_refId);
				}
				index++;
				if (index >= inputList.list.Count) {
					index = 0;
				}
			}
		}

		// Empty slots are filled with bots, but at least 2 are always added. A shortfall of 1 or
		// less, or even a negative one, still becomes 2.
		int extraPanels = Constants.BEST_MATCH_PANEL_COUNT - (responseList.Count + playingFriendsList.Count + inputList.list.Count);
		if (extraPanels <= 2) {
			extraPanels = 2;
		}
		if (extraPanels > 0) {
			// Bots are taken consecutively from a random seed, wrapping at TOTAL_MP_BOTS. The
			// index is stepped over WORDEN_INDEX only when an increment lands on it.
			int botSeed = Util.getRandomIntInRange (0, Constants.TOTAL_MP_BOTS);
			Debug.Log ("********adding mp bots");
			int qdx = 0;
			for (; qdx < extraPanels; qdx++) {
				Dictionary<string, string> dictionary = Constants.GET_BOT_INFO (botSeed);
				JSONObject pInfo = new JSONObject ();
				pInfo.AddField ("n", dictionary ["name"]);
				pInfo.AddField ("fb", dictionary ["pic"]);
				pInfo.AddField ("r", dictionary ["refid"]);
				list.Add (pInfo);
				botSeed++;
				if (botSeed == Constants.WORDEN_INDEX) {
					botSeed++;
				}
				if (botSeed >= Constants.TOTAL_MP_BOTS) {
					botSeed = 0;
				}
			}
		}

		for (int m = 0; m < recentlyPlayedFriends.Count; m++) {
			Debug.Log ("$$$$recently played friends = " + recentlyPlayedFriends [m].GetField ("n"));
			list.Add (recentlyPlayedFriends [m]);
		}

		Util.Shuffle (inputList.list);

		// If the shuffled server players fit in the remaining slots, all of them are added.
		if (inputList.list.Count <= Constants.BEST_MATCH_PANEL_COUNT - list.Count) {
			for (int j = 0; j < inputList.list.Count; j++) {
				list.Add (inputList.list [j]);
			}
			Debug.Log ("**random list smaller than needed");
		} else {
			// Otherwise the remaining slots are split about 70/30 between players with a "fb"
			// value and guests. Convert.ToInt32 rounds halves to even, so 5 slots give fbCount 4
			// (3.5 → 4) and 1 guest. If one group is short, its deficit moves to the other: 5
			// slots with 2 fb players give 2 fb and 3 guests.
			List<JSONObject> fbPlayerArr =  new List<JSONObject>();
			List<JSONObject> guestPlayerArr = new List<JSONObject>();
			int kdx;
			for (kdx = 0; kdx < inputList.list.Count; kdx++) {
				if (inputList.list [kdx].GetField ("fb").str == string.Empty) {
					guestPlayerArr.Add (inputList.list [kdx]);
				} else {
					fbPlayerArr.Add (inputList.list [kdx]);
				}
			}
			int panelCount = Constants.BEST_MATCH_PANEL_COUNT - list.Count;
			int fbCount = Convert.ToInt32 (panelCount * 0.7);
			int guestCount = panelCount - fbCount;
			if (fbPlayerArr.Count < fbCount) {
				guestCount += fbCount - fbPlayerArr.Count;
				fbCount = fbPlayerArr.Count;
			} else if (guestPlayerArr.Count < guestCount) {
				fbCount += guestCount - guestPlayerArr.Count;
				guestCount = guestPlayerArr.Count;
			} 
			Debug.Log ("**guest count = " + guestCount);
			Debug.Log ("**fbCount = " + fbCount);
			for (int jdx = 0; jdx < fbPlayerArr.Count && jdx < fbCount; jdx++) {
				list.Add (fbPlayerArr [jdx]);
			}

			for (int jdx = 0; jdx < guestPlayerArr.Count && jdx < guestCount; jdx++) {
				list.Add (guestPlayerArr [jdx]);
			}
		}

		// Playing friends and server content come last, so they are the first entries cut by the
		// panel cap.
		for (int j = 0; j < playingFriendsList.Count; j++) {
			list.Add (playingFriendsList [j]);
		}

		for (int j = 0; j < responseList.Count; j++) {
			list.Add (responseList [j]);
		}
		Debug.Log ("*******creating panels for random players");
		// i1 indexes list, not the panel count. Skipped entries still advance it, so Index follows
		// the position in list, while the panel reused or created follows the count of players
		// placed. The cap applies to the players placed in this call.
		for (int i1 = 0; i1 < list.Count && refIdIndexMap.Count < Constants.BEST_MATCH_PANEL_COUNT; i1++) {
			// refIdIndexMap doubles as the seen-set, so a repeated ref id is skipped as well as
			// the user.
			if (list [i1].GetField ("r").str == User.RefId || refIdIndexMap.ContainsKey (list [i1].GetField ("r").str)) {
				Debug.Log ("ignoring = " + list [i1].GetField ("r").str); // don't add yourself to random best match list
				continue;
			}

			Debug.Log ("$$$ name = " + list [i1].GetField ("n").str);
			GameObject panel = null;
			bool createPanel = false;
			// The existing panel at the position of the players placed so far is reused, and a new
			// one is instantiated only past the end of the list. Existing panels beyond the number
			// placed keep their previous data.
			if (bestMatchPanels.Count > refIdIndexMap.Count) {
				panel = bestMatchPanels [refIdIndexMap.Count];
			} else {
				panel = Instantiate (bestMatchListPrefab);
				createPanel = true;
			}
			panel.transform.SetParent (bestMatchListContainer.transform, false);
			panel.transform.GetChild (0).GetComponent<Text> ().text = list [i1].GetField ("n").str;
			Library.FriendListInfo pInfo = new Library.FriendListInfo (list [i1].GetField ("n").str,list[i1].GetField("fb").str,list[i1].GetField("r").str);
			panel.transform.GetChild (2).GetComponent<Button> ().onClick.RemoveAllListeners();

			BestMatchPanel bObj = panel.GetComponent<BestMatchPanel> ();
			if (bObj != null) {
				bObj.Info = pInfo;
				bObj.Index = i1;
			}

			// The closure captures this iteration's bObj, so each button plays against its own
			// panel's player.
			panel.transform.GetChild (2).GetComponent<Button> ().onClick.AddListener(() => {UIController.instance.PlayWithBestMatch(bObj);});

			UIController.instance.LoadImageToObject(panel.transform.GetChild(1).GetChild(0).GetChild(0).gameObject,list[i1].GetField("fb").str,list[i1].GetField("n").str);
			if (createPanel) {
				bestMatchPanels.Add (panel);
			}
			refIdIndexMap.Add (pInfo.refId, i1);
		}
		// Invoke calls TriggerSaveFbImages by name after 0.35 s, so renaming that method breaks
		// the call without a compile error.
		Invoke ("TriggerSaveFbImages", 0.35f);
	}

	public void TriggerSaveFbImages(){
		UIController.instance.SaveFbImages ();
	}
	/***************************************************/

	#region utils
	private void CheckForSessionCount(){
		// Counts home views in the VIEW pref, starting at 1 on the first call. It is reached only
		// from PostShow's non-FTUE path.
		Game.CheckForSession ();
		if (PlayerPrefs.HasKey ("VIEW")) {
			PlayerPrefs.SetInt ("VIEW", PlayerPrefs.GetInt ("VIEW") + 1);
			PlayerPrefs.Save ();
		} else {
			PlayerPrefs.SetInt ("VIEW", 1);
			PlayerPrefs.Save ();
		}
	}
	#endregion
}
