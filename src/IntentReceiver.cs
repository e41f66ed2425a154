using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the data of the notifications the user tapped to open the app (one JSON string each),
/// as handed over by the OS. FirebaseNotificationInitializer reads them at start and then resets.
/// </summary>
public class IntentReceiver : MonoBehaviour {

    public static IntentReceiver instance;

    public List<string> notifData = new List<string>();

    void Awake() {
        instance = this;
    }

    public void ResetData() {
        notifData.Clear();
    }
}
