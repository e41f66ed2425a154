/*
 * Fills a profile screen's win, draw, loss, score and best-word displays from the static Game
 * values. PostShow drives it after Show. It recomputes the average from UIController's game list,
 * fills the text labels and loads the profile image. It then rebuilds the best word as tiles and
 * applies the screen offset through Util. Both profile modes read the same Game fields and differ
 * only in which fill method is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileScreen : MonoBehaviour {

	public Text avgWordScore;

	public Text drawValue;

	public Text drawPercentage;

	public Text highestScore;

	/// <summary>
	/// Set in Awake so other scripts reach the screen through ProfileScreen.instance; the last
	/// instance to wake wins.
	/// </summary>
	public static ProfileScreen instance;

	public Text lossValue;

	public Text lossPercentage;

	/// <summary>
	/// Cached in Awake; Show, Hide and the offset methods use it, so they must not run before
	/// Awake.
	/// </summary>
	private GameObject screen;

	public GameObject profileImage;

	public Text playerName;
	public GameObject scoreLabel;
	public GameObject tileImage;
	public GameObject wordContainer;
	public Text winPercentage;
	public Text winValue;

	public void Awake() {
		instance = this;
		screen = gameObject;
	}

	public void Show() {
		screen.SetActive(true);
	}

	public void Hide() {
		screen.SetActive(false);
	}

	public void PostShow(bool oppProfile = false, object oppData = null) {
		CalculateAverageWordScore();
		CheckForProfile(oppProfile, oppData);
		Util.SetScreenOffSet(screen);
	}

	void CheckForProfile(bool oppProfile, object oppData) {
		if(oppProfile) {
			FillOpponentProfileData();
			LoadUserImage();
			MakeBestWord();
		} else {
			FillUserProfileData();
			LoadUserImage();
			MakeBestWord();
		}
	}

	/// <summary>
	/// With adsVariant 0 the rect fills its parent; any other value lowers the top edge by 150
	/// units.
	/// </summary>
	public void SetScreenOffSet() {

		if(AdNetwork.instance.adsVariant == 0) {
			screen.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
			screen.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
		} else {
			screen.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
			screen.GetComponent<RectTransform>().offsetMax = new Vector2(0, -150);
		}
	}

	public void ShareScoreButtonClicked() {
		Track.TrackCounter("profile", "share", "click");

		// The placeholders in percent signs are filled below before the link is passed to
		// FaceBookInitializer.
		string fbFeedDialogLink = "https://share.example/misc_web_server/og_alle?gid=10&ns=psg_wordwar&appId=YOUR_FACEBOOK_APP_ID&desc=%FB_SHARE_DESC%&title=%FB_SHARE_TITLE%&image=%FB_BANNER_URL%";
		fbFeedDialogLink = fbFeedDialogLink.Replace("%FB_SHARE_DESC%", "Join me in WordWars, the best multiplayer word game");
		fbFeedDialogLink = fbFeedDialogLink.Replace("%FB_SHARE_TITLE%", "Let's Play");
		fbFeedDialogLink = fbFeedDialogLink.Replace("%FB_BANNER_URL%", "https://share.example/misc_web_server/wordwars/fb_banner.png");
		FaceBookInitializer.instance.FbShareClicked(fbFeedDialogLink);
	}

	void LoadUserImage() {
		UIController.instance.LoadImageToObject(profileImage, User.FbId, Game.Name);
	}

	void FillOpponentProfileData() {
		playerName.text = Game.Name;
		winValue.text = Game.WinValue + "";
		// Rounded to an int and followed by a smaller rich-text percent sign, so 66.7 shows as
		// 67%.
		winPercentage.text = Mathf.RoundToInt(Game.WinPercentage) + "<size=60>%</size>";
		drawValue.text = Game.DrawValue + "";
		drawPercentage.text = Mathf.RoundToInt(Game.DrawPercentage) + "<size=60>%</size>";
		lossValue.text = Game.LossValue + "";
		lossPercentage.text = Mathf.RoundToInt(Game.LossPercentage) + "<size=60>%</size>";
		highestScore.text = Game.HighestScore + "";
		avgWordScore.text = Mathf.RoundToInt(Game.AvgWordScore) + "";
	}

	void FillUserProfileData() {
		playerName.text = Game.Name;
		winValue.text = Game.WinValue + "";
		winPercentage.text = Mathf.RoundToInt(Game.WinPercentage) + "<size=60>%</size>";
		drawValue.text = Game.DrawValue + "";
		drawPercentage.text = Mathf.RoundToInt(Game.DrawPercentage) + "<size=60>%</size>";
		lossValue.text = Game.LossValue + "";
		lossPercentage.text = Mathf.RoundToInt(Game.LossPercentage) + "<size=60>%</size>";
		highestScore.text = Game.HighestScore + "";
		avgWordScore.text = Mathf.RoundToInt(Game.AvgWordScore) + "";
	}

	void MakeBestWord() {
		float posX = 0;

		// A negative id means there is no best word, so the score label is hidden and any older
		// tiles stay in place.
		if(Game.BestWordId < 0) {
			scoreLabel.SetActive(false);
			return;
		}
		string word = GameController.GetWordForIndex(Game.BestWordId);

		Debug.Log("Best Word is: " + word);
		scoreLabel.SetActive(true);

		// Indexing by child stays valid because Destroy takes effect at frame end, so childCount
		// does not shrink during the loop; the child named ScoreImage is kept.
		for(int i = 0; i < wordContainer.transform.childCount; i++) {
			GameObject go = wordContainer.transform.GetChild(i).gameObject;
			if(go.name != "ScoreImage") { Destroy(go); }
		}

		// Tiles are spaced 60 units apart from x 0 at y -65. Passing false to SetParent keeps
		// these as local values, so CAT puts tiles at x 0, 60 and 120.
		foreach(char c in word) {
			//generate word tiles at runtime
			GameObject tempLetterTile = Instantiate(tileImage, new Vector3(posX, -65, 0), Quaternion.identity);
			tempLetterTile.transform.GetChild(0).GetComponent<Text>().text = c.ToString().ToUpper();
			posX += 60;

			tempLetterTile.transform.SetParent(wordContainer.transform, false);
			tempLetterTile.transform.SetAsLastSibling();
		}

		//display score for the word
		scoreLabel.transform.GetChild(0).GetComponent<Text>().text = Game.BestWordScore.ToString();
		// The last child is the final tile, so for CAT the label lands at (158, -35).
		scoreLabel.transform.localPosition = wordContainer.transform.GetChild(wordContainer.transform.childCount - 1).localPosition + new Vector3(38, 30, 0);
		scoreLabel.transform.SetAsLastSibling();
	}

	public void CalculateAverageWordScore() {
		// Zeroes Game.AvgGameScore before each listed game is fed back in.
		Game.AvgGameScore = 0;

		foreach(MultiPlayerGame mpg in UIController.instance.compGameList) {
			Game.UpdateAverageWordScore(mpg);
		}
	}

}
