/*
 * A Unity screen that lists invitable friends as rows with checkboxes and hands the ticked ones to
 * the invite sender. Awake must run first to create the collections. PostShow then builds the
 * list: each row starts ticked, and the list holds no more than MAX_COUNT rows. The screen shares
 * three pieces of state. count is the number of rows shown, shownFriendList holds every row that
 * exists, and checkedFriendList holds the ticked subset. The checkbox handlers, the select-all
 * handler and the send button all read or change these, and the send button enables itself only
 * while something is ticked. RefreshList destroys the ticked rows and rebuilds the list to fill
 * the freed slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MFS : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recent instance to wake is the one other code and
    /// SendButtonClicked reach.
    /// </summary>
    public static MFS instance;
    private GameObject screen;
    public GameObject content;
    public GameObject inviteFriendPrefab;
    public GameObject messageOption;
    public GameObject selectAllTick;
    public GameObject selectAllCheckBox;
    public Text sendButtonText;
    public const int MAX_COUNT = 50;
    /// <summary>
    /// Number of rows on screen. CheckBoxClicked compares the ticked count with it to decide the
    /// select-all state.
    /// </summary>
    int count = 0;
    /// <summary>
    /// Every row panel that exists, paired with its friend and kept in display order. Rows stay
    /// here across rebuilds until RefreshList removes them.
    /// </summary>
    List<KeyValuePair<Friend2, GameObject>> shownFriendList;
    /// <summary>
    /// The ticked subset of the shown rows, keyed by friend. Its keys become inviteList when Send
    /// is pressed.
    /// </summary>
    Dictionary<Friend2, GameObject> checkedFriendList;
    public List<Friend2> inviteList;

    void Awake()
    {
        instance = this;
        this.screen = this.gameObject;
        Friends.Save();
        shownFriendList = new List<KeyValuePair<Friend2, GameObject>>();
        checkedFriendList = new Dictionary<Friend2, GameObject>();
        inviteList = new List<Friend2>();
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
        Debug.Log("BAck button clicked from MFS");
        Track.TrackCounter("invite", "back", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        this.Hide();
        Util.curScreen = Util.SCREEN_MULTIPLAYER_FRIENDS3;
        FbFriendList.instance.Show();
    }

    public void PostShow()
    {
        Track.TrackCounter("invite", "view", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

        ShowInvitableFriendLists();
        Util.SetScreenOffSet(screen);

    }

    /// <summary>
    /// With adsVariant 0 the screen stretches to fill its parent. Any other value leaves the bottom
    /// in place and moves the top edge down by 150 units.
    /// </summary>
    public void SetScreenOffSet()
    {
        if (AdNetwork.instance.adsVariant == 0)
        {
            screen.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            screen.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        }
        else
        {
            screen.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            screen.GetComponent<RectTransform>().offsetMax = new Vector2(0, -150);
        }
    }

    /// <summary>
    /// Rebuilds which rows are shown and ticked. Rows that already exist are re-ticked and counted
    /// first, so they use up slots before any new friend is added. For example, with 45 existing
    /// rows, at most 5 new rows can be created.
    /// </summary>
    private void ShowInvitableFriendLists()
    {
        // Both count and checkedFriendList are rebuilt from scratch below, so every row that
        // remains ends up ticked again.
        count = 0;
        checkedFriendList.Clear();
        Debug.Log("invitable list count is: " + Friends.invitableFriends.Count);
        long curTimestamp = Util.GetCurrentTimestamp();

        // Sets the select-all box for an empty or non-empty source list. The block after the loops
        // sets it again from the final row count.
        if (Friends.invitableFriends.Count == 0)
        {
            selectAllTick.SetActive(false);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
            selectAllCheckBox.GetComponent<Button>().enabled = false;
        }

        else
        {
            selectAllTick.SetActive(true);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            selectAllCheckBox.GetComponent<Button>().enabled = true;
        }

        if (shownFriendList.Count > 0)
        {
            foreach (KeyValuePair<Friend2, GameObject> frnd in shownFriendList)
            {
                // Panel layout relied on throughout: child 0 is the checkbox button, its child 0
                // is the tick, child 1/0/0 receives the picture, and child 2 is the name text.
                GameObject tick = frnd.Value.transform.GetChild(0).GetChild(0).gameObject;
                GameObject checkbox = frnd.Value.transform.GetChild(0).gameObject;

                tick.SetActive(true);
                checkbox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;

                checkedFriendList.Add(frnd.Key, frnd.Value);
                count++;
            }
        }

        // Skipped when the existing rows already fill all MAX_COUNT slots.
        if (count < MAX_COUNT && Friends.invitableFriends.Count > 0)
        {
            foreach (Friend2 frnd in Friends.invitableFriends)
            {
                // At MAX_COUNT the loop ends; the final block still updates messageOption, the
                // send button and the select-all state.
                if (count == MAX_COUNT)
                {
                    break;
                }

                // invitableTsList finds a friend by Facebook id, also after a restart. Timestamps are
                // in seconds: 86400 is one day, so a friend stamped 3600 seconds ago is left out.
                long invitedAt = Convert.ToInt64(Friends.invitableTsList[frnd]);
                if ((curTimestamp - invitedAt) < Util.ONE_DAY)
                {
                    Debug.Log("Dont show this entry in the scroll view");
                    continue;
                }

                // Existing rows were added to checkedFriendList above, so this stops a friend from
                // getting a second row.
                if (checkedFriendList.ContainsKey(frnd))
                {
                    continue;
                }



                GameObject panel = Instantiate(inviteFriendPrefab, content.transform);
                panel.transform.GetChild(2).GetComponent<Text>().text = frnd.Name;
                // Every backslash is stripped from the URL, so an escaped form such as a\/b
                // becomes a/b.
                UIController.instance.LoadImageToObject(panel.transform.GetChild(1).GetChild(0).GetChild(0).gameObject, string.Empty, frnd.Name, frnd.Url.Replace("\\", string.Empty));
                // Clearing first leaves exactly one handler on the checkbox. The lambda captures
                // this friend and this panel, so each row toggles only itself.
                panel.transform.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
                panel.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => CheckBoxClicked(frnd, panel));
                panel.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
                panel.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                count++;
                if (!checkedFriendList.ContainsKey(frnd))
                {
                    checkedFriendList.Add(frnd, panel);
                }
                shownFriendList.Add(new KeyValuePair<Friend2, GameObject>(frnd, panel));
            }
        }

        // Here count counts the existing rows plus the new ones. When it is zero, the message is
        // shown and Send is disabled. Otherwise the select-all box is ticked, because every row
        // was just ticked.
        if (count > 0)
        {
            messageOption.SetActive(false);
            sendButtonText.GetComponentInParent<Button>().enabled = true;
            selectAllTick.SetActive(true);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;

        }
        else
        {
            messageOption.SetActive(true);
            sendButtonText.GetComponentInParent<Button>().enabled = false;
            selectAllTick.SetActive(false);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
        }
    }

    /// <summary>
    /// Toggles one row based on its tick's current visibility and keeps checkedFriendList in step.
    /// The checks around Add and Remove keep repeated calls from throwing.
    /// </summary>
    public void CheckBoxClicked(Friend2 friend, GameObject panel)
    {
        GameObject tick = panel.transform.GetChild(0).GetChild(0).gameObject;
        GameObject checkbox = panel.transform.GetChild(0).gameObject;
        if (!tick.activeSelf)
        {
            tick.SetActive(true);
            checkbox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            if (!checkedFriendList.ContainsKey(friend))
            {
                checkedFriendList.Add(friend, panel);
            }
        }
        else
        {
            tick.SetActive(false);
            checkbox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
            if (checkedFriendList.ContainsKey(friend))
            {
                checkedFriendList.Remove(friend);
            }
        }


        // Select-all is ticked only when every shown row is ticked. For example, with 10 rows and
        // 9 ticked, it is shown unticked.
        if (checkedFriendList.Keys.Count == count)
        {
            selectAllTick.SetActive(true);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
        }
        else
        {
            selectAllTick.SetActive(false);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
        }

        CheckSendButton();
    }

    /// <summary>
    /// Send is clickable only while at least one friend is ticked.
    /// </summary>
    private void CheckSendButton()
    {
        if (checkedFriendList.Count > 0)
        {
            sendButtonText.GetComponentInParent<Button>().enabled = true;
        }
        else
        {
            sendButtonText.GetComponentInParent<Button>().enabled = false;
        }
    }

    /// <summary>
    /// The select-all tick's visibility decides the direction. If it is ticked, every row is
    /// unticked and removed from checkedFriendList. Otherwise every row is ticked and added. Either
    /// way, every row ends up matching select-all.
    /// </summary>
    public void SelectAllCheckBoxClicked()
    {
        Debug.Log("tempfrinend list count is: " + shownFriendList.Count);
        if (selectAllTick.activeSelf)
        {
            selectAllTick.SetActive(false);
            int total_count = 0;
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
            foreach (KeyValuePair<Friend2, GameObject> frnd in shownFriendList)
            {
                GameObject tick = frnd.Value.transform.GetChild(0).GetChild(0).gameObject;
                GameObject checkbox = frnd.Value.transform.GetChild(0).gameObject;

                tick.SetActive(false);
                checkbox.GetComponent<Image>().color = Constants.COLOR_CHECKBOX_DISABLED;
                if (checkedFriendList.ContainsKey(frnd.Key))
                {
                    checkedFriendList.Remove(frnd.Key);
                }
                total_count++;
                Debug.Log("Value of count is:" + total_count);
            }
        }
        else
        {
            selectAllTick.SetActive(true);
            selectAllCheckBox.GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            foreach (KeyValuePair<Friend2, GameObject> frnd in shownFriendList)
            {
                if (!checkedFriendList.ContainsKey(frnd.Key))
                {
                    checkedFriendList.Add(frnd.Key, frnd.Value);
                }
                frnd.Value.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                frnd.Value.transform.GetChild(0).GetComponent<Image>().color = Constants.COLOR_BUTTON_BLUE;
            }
        }

        CheckSendButton();
    }

    public void SendButtonClicked()
    {
        // Copies the keys into a new list, so later ticks do not change what was sent.
        inviteList = checkedFriendList.Keys.ToList();
        Debug.Log("invite list count is: " + inviteList.Count);

        string curScreen = "send";

        // The button label picks the tracking tag, "send_more" for the "Send More" label and
        // "send" otherwise, and the number of invitees is passed along with it.
        if (instance.sendButtonText.text == "Send More")
        {
            curScreen = "send_more";
        }
        Track.TrackCounter("request", "non_app", string.Empty, curScreen, "click", inviteList.Count.ToString(), string.Empty, string.Empty, string.Empty);

        FaceBookInitializer.instance.SendCustomInvite(inviteList);
        
    }

    /// <summary>
    /// Each ticked row is dropped from shownFriendList and its panel destroyed.
    /// ShowInvitableFriendLists then resets count and checkedFriendList itself, and fills the freed
    /// slots with friends not yet shown.
    /// </summary>
    public void RefreshList()
    {
        foreach (KeyValuePair<Friend2, GameObject> item in checkedFriendList)
        {
            count--;
            shownFriendList.Remove(item);
            Destroy(item.Value);
        }

        ShowInvitableFriendLists();
    }
}
