/*
 * Fills the waiting screen with the opponent's name and profile image from a dictionary that must
 * hold both "nm" and "fid", or the indexer throws.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BotWaitAnim : MonoBehaviour {

    public static BotWaitAnim instance;

    public Text name;
    public GameObject profileImage;

    void Awake() {
        instance = this;
    }

    public void PostShow(Dictionary<string, string> oppInfo) {
        name.text = oppInfo["nm"];
        UIController.instance.LoadImageToObject(profileImage, oppInfo["fid"], oppInfo["nm"], "%BOT%");
    }
}
