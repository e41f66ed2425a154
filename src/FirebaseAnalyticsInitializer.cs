/*
 * Logs the Firebase Analytics login event once when this component starts.
 */
using UnityEngine;
using Firebase;
using Firebase.Unity.Editor;
using Firebase.Analytics;

public class FirebaseAnalyticsInitializer : MonoBehaviour {
    void Awake()
    {
    }

    private void Start()
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
    }

}
