/*
 * Drives the create-game screen. PostShow shows the friend count, fills the best-match strip from
 * the shared MpGameList.instance.bestMatchPanels list, shows a banner ad and adjusts the screen
 * offset. Hide detaches those same panels again. The three click handlers hide this screen and
 * hand off to UIController for a friend, random or bot game, logging a Track counter for each. The
 * friend and random paths first stop with a no-internet notice when offline.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class CreateScreen : MonoBehaviour
{
    public static CreateScreen instance = null;
    GameObject screen = null;
    public GameObject bestMatchContainer;
    public Text friendCount;

    // Use this for initialization
    public void Awake ()
    {
        instance = this;
        screen = this.gameObject;
    }

    public void Show ()
    {
        screen.SetActive (true);       
    }

    public void Hide ()
    {
        screen.SetActive (false);

        // The best-match panels belong to MpGameList; unparenting and deactivating them here lets
        // PopulateBestMatchPanels re-parent them fresh on the next PostShow.
        foreach (GameObject panel in MpGameList.instance.bestMatchPanels) {
            panel.transform.SetParent (null, false);
            panel.SetActive (false);
        }
    }

    public void PostShow ()
    {
        friendCount.text = Friends.playingFriends.Count.ToString () + " friends playing";
        PopulateBestMatchPanels ();
        AdNetwork.instance.ShowBannerAd ();
        Util.SetScreenOffSet (screen);
    }

    public void SetScreenOffSet ()
    {
        // adsVariant 0 leaves the rect flush with its parent; any other variant sets offsetMax.y
        // to -150, pulling the top edge down 150 units.
        if (AdNetwork.instance.adsVariant == 0) {
            screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0f, 0f);
            screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0f, 0f);
        } else {
            screen.GetComponent<RectTransform> ().offsetMin = new Vector2 (0f, 0f);
            screen.GetComponent<RectTransform> ().offsetMax = new Vector2 (0f, -150f);
        }


    }

    public void PopulateBestMatchPanels ()
    {
        // Resetting anchoredPosition to zero returns the strip to its start before the panels are
        // re-added.
        bestMatchContainer.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0f, 0f);

        Util.Shuffle (MpGameList.instance.bestMatchPanels);
        bool needMoreData = false;
        foreach (GameObject g in MpGameList.instance.bestMatchPanels) {
            BestMatchPanel obj = g.GetComponent<BestMatchPanel> ();

            // A panel is skipped when its player already has an open game in openGameRidMap or is
            // the current user; either case sets needMoreData.
            if (UIController.instance.openGameRidMap.Contains (obj.Info.refId)) {
                needMoreData = true;
                continue;
            }

            if (obj.Info.refId == User.RefId) {
                needMoreData = true;
                continue;
            }

            g.SetActive (true);
        }

        if (needMoreData) {
            // FillMissingBestMatchList is called with randomPlayersFromServer only when at least
            // one panel was skipped above.
            MpGameList.instance.FillMissingBestMatchList (UIController.instance.randomPlayersFromServer);
        }
        // The second loop activates every panel in the list and numbers them in shuffled order,
        // e.g. the third panel gets Index 2.
        int j = 0;
        foreach (GameObject g in MpGameList.instance.bestMatchPanels) {
            BestMatchPanel obj = g.GetComponent<BestMatchPanel> ();
            g.SetActive (true);
            obj.Index = j;
            g.transform.SetParent (bestMatchContainer.transform, false);
            g.transform.localScale = new Vector3 (1f, 1f, 1f);
            j++;
        }
    }

    public void FriendsButtonClicked()
    {
        if (!UIController.instance.CheckForInternet ()) {
            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }
        if (Util.IsFbLoggedIn ()) {
            // A non-empty FaceBookInitializer.PermissionList starts Facebook Login and returns;
            // the friends list opens only when that list is empty.
            if (FaceBookInitializer.PermissionList.Count > 0) {
                FaceBookInitializer.instance.Login ();
                return;
            } else {
                Hide ();
                UIController.instance.ShowFacebookFriendsList (false, false);

                if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                    if (MpGameList.instance.floatingScreen.activeSelf) {
                        Track.TrackCounter ("friends", "view", "main", "fb_connected");
                    } else {
                        Track.TrackCounter ("friends", "view", "main", "fb_connected");
                    }
                }
                else if(Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
                {
                    Track.TrackCounter ("friends", "view", "main", "fb_connected");
                }
            }
        } else {
            Hide ();
            UIController.instance.ShowFacebookFriendsList (false, false);

            if (Util.curScreen == Util.SCREEN_MULTIPLAYER_HOME) {
                if (MpGameList.instance.floatingScreen.activeSelf) {
                    Track.TrackCounter ("friends", "view", "main", "not_connected");
                } else {
                    Track.TrackCounter ("friends", "view", "main", "not_connected");
                }
            }
            else if(Util.curScreen == Util.SCREEN_MULTIPLAYER_CREATE)
            {
                Track.TrackCounter ("friends", "view", "main", "not_connected");
            }
        }
        
        // Reached on both the logged-in and not-logged-in branches, but not when Login is started
        // for a non-empty permission list.
        Track.TrackCounter ("create", "start", "create_game", "friend");
    }

    public void RandomGameClicked()
    {
        if (!UIController.instance.CheckForInternet ()) {
            UIController.instance.ShowInPlayNotif (string.Empty, "noInternet");
            return;
        }
        Hide ();
        UIController.instance.StartRandomGame ("create_screen", "create");
        Track.TrackCounter ("create", "start", "create_game", "random");
    }

    public void SoloBotClicked ()
    {
        Hide ();
        UIController.instance.CreateNewBotGame ("create_screen", "create");

        Track.TrackCounter ("create", "start", "create_game", "solo");
    }    

}
