using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class RatePopup : MonoBehaviour {

	GameObject screen;
  public static RatePopup instance = null;

	// Use this for initialization
	void Awake () {
    instance = this;
    screen = this.gameObject;
	}

	public void OpenRateStore()
  { 
    //check for internet flow
    if(!UIController.instance.CheckForInternet())
    {
       UIController.instance.ShowInPlayNotif(string.Empty,"noInternet");
       return;
    }

    
    Track.TrackDialog("rate_us", "rate", string.Empty, string.Empty, string.Empty, string.Empty);
    Game.Rated=true;
    Game.RateCoolDownTime = Util.GetCurrentTimestamp();
    // Marks the game as rated and starts the cooldown before opening the store page.
    Application.OpenURL("market://details?id=com.eldavex.wordpal");
    Hide();
  }

  public void LaterButtonPressed()
  {

    //put the rate popup on cool down
    Track.TrackDialog("rate_us", "later", string.Empty, string.Empty, string.Empty, string.Empty);
    // Later starts a cooldown of 259200 seconds, or 3 days, before the popup can come back.
    Game.RateCoolDown = true;
    Game.Rated = false;
    Game.RateCoolDownTime = Util.GetCurrentTimestamp();

    Hide();
    
  }

  /// <summary>
  /// A rated player is asked again only after a version update and 3 days from the last choice; an
  /// unrated player is asked on even session and view counts.
  /// </summary>
  public static void CheckForRatePopUp()
  {
    Debug.Log("CHecking for rate popup");
    //check if the user has rated our app
    long curtime = Util.GetCurrentTimestamp();
    if (Game.Rated)
    {
      Debug.Log("Game is rated");
      //donot show rate us popup if the client has already rated us
      //check if the game version is updated
      //if it is updated show them the option of rating or not on loading of menu screen
      if (Game.OldbuildVersion < Util.GetVersionCode() && curtime - Game.RateCoolDownTime > 259200)
      {
        Game.Rated = false;
        ShowRateUs();
        Debug.Log("Rate us popup will be shown : For New Version");
        // Records the build shown, so a new rating holds until the next version update.
        Game.OldbuildVersion = Util.GetVersionCode();
      }
    }
    else
    {
      Debug.Log("Game has not been rated");

      int viewcount = PlayerPrefs.GetInt("VIEW");
      // Here the cooldown is only cleared; the popup can then show on a later check through the
      // session count branch.
      if (Game.RateCoolDown)
      {
        Debug.Log("Rate Cool down in active");
        if (Game.OldbuildVersion < Util.GetVersionCode() && curtime - Game.RateCoolDownTime > 259200)
        {
          //if a client selects the latter button, cool down must be set to true
          //if a new version of the app pushed to the store, the user must have the option to choose whether he ll rate is again again
          //we hav to revert back the rate cooldown the next version ,if that version is not rated then show the client
          //the rate popup window
          Game.RateCoolDown = false;
          Debug.Log("Rate us popup will be shown : For cool down for laterNow pressed and updated version");

        }
        else if (curtime - Game.RateCoolDownTime > 259200)
        {
          Game.RateCoolDown = false;
          Debug.Log("Rate us popup will be shown:" );
        }
      }
      else
      {
        Debug.Log("Session Count: " + Game.SessionCount + ",,, View Count : " + viewcount);
        if (Game.SessionCount % 2 == 0 && viewcount % 2 == 0)
        {
          Debug.Log("Show Rate Over PopUp");
          ShowRateUs();
          Debug.Log("Rate us popup will be shown: From session activity");
          // Records the build shown so that a later version update can re ask.
          Game.OldbuildVersion = Util.GetVersionCode();
          Debug.Log("Saving the latest build version code");
        }
      }
    }
  }

  public static void ShowRateUs()
  {
    Track.TrackDialog("rate_us", "view", string.Empty, string.Empty, string.Empty, string.Empty);
    MpGameList.instance.rateUsPopup.SetActive(true);
  }

  public void Hide()
  {
    screen.SetActive (false);
  }
}
