/*
 * Runs the guest-login screen. On Awake it fills the name field with Game.AnonymousUserId, and
 * Start greys out the submit button when that field is empty. SetProfile re-checks the field as it
 * changes, and Login sends the field text to firebaseAuth.AuthenticateAnonymous and hides the
 * screen on success. Back returns to the Facebook login screen through UIController.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.iOS;
using DG.Tweening;

public class AnonymousLogin : MonoBehaviour
{
    public static AnonymousLogin instance = null;

    GameObject screen = null;

    public FirebaseAuth firebaseAuth;

    public InputField inputfield;
    public Button submitButton;
    public GameObject warningText;
    public EventSystem eventSystem;

    string username = string.Empty;

    public void OnEnable()
    {
    }
    public void Awake()
    {
        // Show, Hide and isActive all read screen, so Awake must run before any of them is called.
        instance = this;
        screen = this.gameObject;
        updateUserId(Game.AnonymousUserId);

        Debug.Log("anonymous id = "+ Game.AnonymousUserId);
    }

    public void updateUserId(string userId)
    {
        inputfield.text = userId;
    }

    public bool isActive()
    {
        return screen.activeSelf;
    }

    public void Start()
    {
        // Start runs after Awake, so this check sees the prefilled id; an empty id leaves submit
        // disabled until SetProfile finds text in the field.
        if (inputfield.text == string.Empty)
        {
            submitButton.enabled = false;
            submitButton.GetComponent<Image>().color = Color.grey;
        }
    }

    public void Show()
    {
        screen.SetActive(true);
    }

    public void Hide()
    {
        screen.SetActive(false);
    }

    public void Back()
    {
        Hide();
        UIController.instance.ShowFbLoginScreen();
    }

    public void SetProfile()
    {
        if (inputfield.text == string.Empty)
        {
            submitButton.enabled = false;
            submitButton.GetComponent<Image>().color = Color.grey;
            warningText.SetActive(true);
            warningText.GetComponent<Text>().text = "Name cannot be left empty";
        }
        else
        {
            submitButton.enabled = true;
            submitButton.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            warningText.SetActive(false);
        }
    }

    public void Login()
    {
        if (!UIController.instance.CheckForInternet())
        {

            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }
        bool success = firebaseAuth.AuthenticateAnonymous (inputfield.text);
        if (success) {
            Hide ();
            // User.SyncUserData runs only when the INITIAL_DATA key is missing from PlayerPrefs,
            // so a device that already has that key skips the sync after login.
            if (!PlayerPrefs.HasKey ("INITIAL_DATA")) {

                User.SyncUserData ();
            }
        }

    }
}
