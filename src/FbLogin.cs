/*
 * Runs the login choice screen with a Facebook button and a guest button. Each click disables both
 * buttons, fires Util.fireAdjustEvent and a Firebase event, and sets the static loginButtonClick
 * to 1; Show re-enables the buttons. Awake fires the view event only while the
 * ADJUST_LOGIN_VIEW_TOKEN key is missing from PlayerPrefs, then stores it.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class FbLogin : MonoBehaviour
{
    public static FbLogin instance = null;
    public static bool loginDone = false;

    public UnityEngine.UI.Button fbLoginButton;
    public UnityEngine.UI.Button guestLoginButton;
    GameObject screen = null;
    public static int loginButtonClick = 0;

    // Use this for initialization
    public void Awake ()
    {
        instance = this;
        // loginDone is static, so it survives while the app runs; each Awake of this screen resets
        // it to false.
        loginDone = false;
        screen = this.gameObject;
        if(!(PlayerPrefs.HasKey("ADJUST_LOGIN_VIEW_TOKEN")))
        {
            Util.fireAdjustEvent("ADJUST_LOGIN_VIEW_TOKEN", "login_screen_view");
            Library.FirebaseEvents.FireFirebaseEvent("login_screen_view");
            PlayerPrefs.SetInt("ADJUST_LOGIN_VIEW_TOKEN",1);
        }
    }

    public void Show ()
    {
        screen.SetActive (true); 
        ToggleLoginButtonStates(true);
    }

    public void Hide ()
    {
        screen.SetActive (false);
    }

    public void FbConnect()
    {
        if (!UIController.instance.CheckForInternet ()) {
            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }
        Track.TrackCounter ("home", "fb_login_play");
        FaceBookInitializer.instance.Login ();
        // Both buttons stay disabled until Show runs again; FbConnect returns before this when
        // offline, so the buttons stay enabled in that case.
        ToggleLoginButtonStates (false);

        Util.fireAdjustEvent("ADJUST_LOGIN_TOKEN", "fb_login");
        Library.FirebaseEvents.FireFirebaseEvent("fb_login");
        loginButtonClick = 1;
    }

    public void GuestLogin()
    {
        Hide ();
        Track.TrackCounter ("home", "play_guest");
        UIController.instance.ShowAnonymousLoginScreen ();
        ToggleLoginButtonStates (false);

        Util.fireAdjustEvent("ADJUST_LOGIN_TOKEN", "guest");
        Library.FirebaseEvents.FireFirebaseEvent("guest");
        loginButtonClick = 1;
    }

    public void ToggleLoginButtonStates(bool value)
    {
        fbLoginButton.enabled = value;
        guestLoginButton.enabled = value;
    }



}
