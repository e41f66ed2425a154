/*
 * Drives a popup that, on each enable, builds up to three checked panels from players drawn at
 * random out of the static TempList, removing each one it shows. Clicking a panel toggles its tick
 * and keeps a count of checked panels that enables the start button. Starting opens a game with
 * the first checked player through UIController. It syncs games with the other checked players and
 * records their ids in ReturningPanelGameIds. CheckForReturningPlayer and SetLastLaunchTime
 * measure the gap since the stored last launch time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Library;

public class ReturningPlayer : MonoBehaviour
{   
    /// <summary>
    /// Set in Awake, so the most recently awakened popup is the one reached through this field.
    /// </summary>
    public static ReturningPlayer instance = null;

    /// <summary>
    /// Assigned in OnEnable, so Hide works only after the popup has been enabled once.
    /// </summary>
    GameObject screen;

    /// <summary>
    /// Pairs are kept in creation order, and each panel's click listener looks up its own entry by
    /// that position.
    /// </summary>
    List<KeyValuePair<FriendListInfo, GameObject>> selectedList;

    public GameObject returningPlayerContainer;
    public GameObject startGameButton;
    public GameObject returningPlayerPanel;
    
    /// <summary>
    /// Static and consumed: each fill removes the players it shows, so later opens draw from what
    /// remains.
    /// </summary>
    static JSONObject tempList = null;

    /// <summary>
    /// Array copy of selectedList in the same order, read only to log names when games start.
    /// </summary>
    KeyValuePair<FriendListInfo, GameObject>[] panelList;

    /// <summary>
    /// Number of panels whose tick is active, which decides whether the start button is enabled.
    /// </summary>
    int panelCount;

    public static JSONObject TempList
    {
      get { return tempList; }
      set { tempList = value; }
    }

    // Use this for initialization
    void Awake()
    {
      instance = this;

    }

    /// <summary>
    /// Every enable rebuilds the panels; Hide destroys the previous ones, so they do not pile up.
    /// </summary>
    void OnEnable()
    {
        screen = this.gameObject;
        FillReturningPopupList();
    }

    /// <summary>
    /// This method fills the Friends list by instantiating the Friend list Panels with friend list having 3 friends in a list
    /// Each panel has a checkbox (Selection feature)
    /// </summary>
    public void FillReturningPopupList()
    {
        selectedList = new List<KeyValuePair<FriendListInfo, GameObject>>();

        JSONObject[] jArr;
        // TempList must be set before the popup is enabled, since its list is read here.
        jArr = tempList.list.ToArray();

        int i = 0;
        int panelCreationCount = 0;
        int randomPlayer = 0;

        // Stops early when the list holds fewer than three players.
        while (i < 3 && tempList.list.Count > 0)
        {
          // The helper may remove the current user's entry from TempList, so jArr is rebuilt next
          // to match the list the index refers to.
          randomPlayer = GetRandomPlayerRange(jArr);
          Debug.Log("Range value is: " + randomPlayer);
          jArr = tempList.list.ToArray();
          Debug.Log("Name is:" + jArr[randomPlayer].GetField("n").str);

          // Fields "n", "fb" and "r" supply the name, the Facebook id and the refid.
          FriendListInfo fObj = new FriendListInfo(jArr[randomPlayer].GetField("n").str, jArr[randomPlayer].GetField("fb").str, jArr[randomPlayer].GetField("r").str);

          GameObject panel = Instantiate(returningPlayerPanel);
          // i is declared outside the loop, so each listener captures this per-pass copy instead
          // of the final value of i.
          int index = i;

          panel.GetComponent<Button>().onClick.AddListener(() => CheckBoxClicked(fObj, panel, index));
          Debug.Log("Index is: " + i);
          // Passing false keeps the prefab's local layout instead of its world position.
          panel.transform.SetParent(returningPlayerContainer.transform, false);
          panel.transform.GetChild(0).GetComponent<Text>().text = fObj.name;
          UIController.instance.LoadImageToObject(panel.transform.GetChild(1).GetChild(1).GetChild(0).gameObject, fObj.fbId, fObj.name, string.Empty);
          // Panels start checked, with a blue box and the tick showing, which is why panelCount
          // starts at the panel total.
          panel.transform.GetChild(2).GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
          panel.transform.GetChild(2).GetChild(0).gameObject.SetActive(true);

          selectedList.Add(new KeyValuePair<FriendListInfo, GameObject>(fObj, panel));
          panelCreationCount++;
          // Removing the pick prevents a repeat within this fill and drops the player from
          // TempList.
          tempList.list.RemoveRange(randomPlayer, 1);        
          jArr = tempList.list.ToArray();
          i++;
        }

        panelList = selectedList.ToArray();
        // Matches the panels, which all start checked; CheckBoxClicked counts down from it.
        panelCount = selectedList.Count;
        startGameButton.GetComponent<Button>().enabled = panelCount > 0;
    }


    /// <summary>
    /// Toggles between the states of the checkbox on a panel by click and validating 
    /// if there are any panels selected for enabling the GO button
    /// </summary>
    /// <param name="fObj"></param>
    /// <param name="panel1"></param>
    /// <param name="index"></param>
    public void CheckBoxClicked(FriendListInfo fObj , GameObject panel1, int index)
    {
      Debug.Log("Index is: " + index);
      // The entry is looked up by index, so the panel that is toggled comes from selectedList, not
      // from the arguments.
      KeyValuePair<FriendListInfo, GameObject> gameObj = selectedList[index];
      GameObject panel = gameObj.Value;

      Debug.Log("&&&& " + gameObj.Key.name + "is false");

      // The tick's active state is the checked flag, the same one StartGameButtonClicked reads.
      if (panel.transform.GetChild(2).GetChild(0).gameObject.activeSelf)
      {
        panel.transform.GetChild(2).GetChild(0).gameObject.SetActive(false);
        panel.transform.GetChild(2).GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;

        if (selectedList.Contains(gameObj))
        {
          panelCount --;
        }           
      }
      else
      {
        panel.transform.GetChild(2).GetChild(0).gameObject.SetActive(true);
        panel.transform.GetChild(2).GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;

        if (selectedList.Contains(gameObj))
        {
          panelCount++;
        }        
      }

      // Example: with three panels, unchecking two leaves a count of 1 and the button stays
      // enabled; unchecking the third gives 0 and disables it.
      if (panelCount == 0)
      {
        startGameButton.GetComponent<Button>().enabled = false;
      }

      else
      {
        startGameButton.GetComponent<Button>().enabled = true;
      }
    }
    /// <summary>
    /// Check for internet, and Creates the newGame
    /// Each panel having the checkbox
    /// </summary>
    public void StartGameButtonClicked()
    {
        // When offline, the popup stays open and only a notice is shown.
        if (!UIController.instance.CheckForInternet())
        {
          UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
          return;
        }

        Track.TrackDialog("return_player", "start", string.Empty, string.Empty, string.Empty, string.Empty);
        UIController.instance.ReturningPanelGameIds = new List<string>();
        MpGameList.instance.Hide();
        // Hide calls Destroy on the panels, but Unity destroys objects only at the end of the
        // frame, so the loop below can still read their ticks.
        Hide();
        int iCount = 0;

        Debug.Log("selected list count: " + selectedList.Count);

        for (int i = 0; i < selectedList.Count; i++)
        {
          KeyValuePair<FriendListInfo, GameObject> gameObj = selectedList[i];

          if (gameObj.Value.transform.GetChild(2).GetChild(0).gameObject.activeSelf)
          {
            Track.TrackCounter("game", string.Empty, "start", Friends.typeOfFriend(selectedList[i].Key.refId), "return_player", string.Empty, selectedList[i].Key.refId, string.Empty, string.Empty);

            MultiPlayerGame m = new MultiPlayerGame();
            m.CreateNewGame(selectedList[i].Key.refId, selectedList[i].Key.fbId, selectedList[i].Key.name);

            // iCount marks whether a game has been opened yet: the first checked player's game
            // goes to UIController and later ones take the other branch.
            if (iCount == 0)
            {
              UIController.instance.CreateNewGameFromReturningPopup(m);
              iCount++;
              Debug.Log("New Game created with..  " + panelList[i].Key.name);
            }

            else
            {
              m.CreateNewGame(selectedList[i].Key.refId, selectedList[i].Key.fbId, selectedList[i].Key.name);
              // Later games are synced instead of opened, and their Player2RefId is added to
              // ReturningPanelGameIds.
              m.SyncCurrentGame(true, false);
              UIController.instance.ReturningPanelGameIds.Add(m.Player2RefId);

              Debug.Log("New Game created with..  " + selectedList[i].Key.name);
            }
          }
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the maximum. Example: length 5 gives index 2 or 3;
    /// length 2 gives Range(1,1), which returns 1.
    /// </summary>
    private int GetRandomPlayerRange(JSONObject[] jObj)
    {
        if (jObj.Length > 1)
        {
            int random = UnityEngine.Random.Range(jObj.Length / 2, jObj.Length - 1);

            // When the draw hits the current user, that entry is removed and one fresh index is
            // drawn without checking it again.
            if (jObj[random].GetField("r").str == User.RefId)
            {
                tempList.list.RemoveRange(random, 1);
                jObj = tempList.list.ToArray();
                random = UnityEngine.Random.Range(jObj.Length / 2, jObj.Length - 1);
                return random;
            }

            return random;      
        }

        else
        {
            // Only a single entry, or none, reaches this branch, so index 0 is returned.
            Debug.Log("JSON Object length is not greater than 1");
            return 0;
        }
    }

    /// <summary>
    /// Tracks the dismissal and hides this popup
    /// </summary>
    public void CloseReturningPlayerPopup()
    {
        Track.TrackDialog("return_player", "not_now", string.Empty, string.Empty, string.Empty, string.Empty);
        Hide();
    }

    /// <summary>
    /// Hides the Returning Player Popup, called from GO button and the cross button
    /// </summary>
    public void Hide()
    {
        screen.SetActive(false);

        // Clears every panel so the next OnEnable starts from an empty container.
        for (int i = 0; i < returningPlayerContainer.transform.childCount; i++)
        {
           GameObject g = returningPlayerContainer.transform.GetChild(i).gameObject;
           Destroy(g);
        }
    }

    /// <summary>
    /// Example: with a last launch time of 1000, a current time of 260201 gives 259201, which
    /// returns true, while 260200 returns false.
    /// </summary>
    public static bool CheckForReturningPlayer()
    {
      long curTimeStamp = Util.GetCurrentTimestamp();

      if (curTimeStamp - Game.LastLaunchTime > 259200)
      {
        return true;
      }

      return false;      
    }

    /// <summary>
    /// Read CheckForReturningPlayer before calling this, since it resets the gap that the check
    /// measures to zero.
    /// </summary>
    public static void SetLastLaunchTime()
    {
      Game.LastLaunchTime = Util.GetCurrentTimestamp();
    }
}
