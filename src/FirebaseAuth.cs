/*
 * Sets a display name for a player and completes the local login; no Firebase sign-in call is
 * made, and the auth instance is only fetched at Start. AuthenticateAnonymous rejects a name that
 * matches a listed word and shows a warning. Otherwise it saves the name, records the first launch
 * and login, then either triggers the next sync or shows a loading animation.
 */
using System;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;


public class FirebaseAuth : MonoBehaviour
{
    Firebase.Auth.FirebaseAuth auth;
    Firebase.Auth.FirebaseUser user;
    UserProfile profile;

    // Start is called before the first frame update
    void Start()
    {
        InitializeFirebase();
    }

    public void AuthenticateWithGoogle()
    {
    }

    public bool AuthenticateAnonymous(string name)
    {
        // The whole name is compared without regard to case, so "Abc" matches a listed "abc" but a
        // longer name containing it does not.
        for (int i = 0; i < Constants.SWEAR_WORDS.Length; ++i)
        {
            if (name.ToLower() == Constants.SWEAR_WORDS[i].ToLower())
            {
                AnonymousLogin.instance.warningText.SetActive(true);
                AnonymousLogin.instance.warningText.GetComponent<Text>().text = "Invalid Word";
                Debug.Log("Invalid Word is formed");
                return false;
            }
        }


        profile = new UserProfile();
        profile.DisplayName = name;
        Game.Name = profile.DisplayName;
        Game.SaveGameData();
        // This key is what lets notifications be initialised on later starts.
        PlayerPrefs.SetInt("FIRST_LAUNCH", 1);
        PlayerPrefs.Save();
        FbLogin.loginDone = true;

        // The next sync is triggered once User.syncsDone reaches 2; below that, only the loading
        // animation is shown.
        if (User.syncsDone >= 2)
        {
            User.TriggerNextSync();
        }
        else
        {
            UIController.instance.ShowLoadingAnimation();
        }
        return true;
    }

    private void InitializeFirebase()
    {
        auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
    }
}
