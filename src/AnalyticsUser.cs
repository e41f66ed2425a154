using UnityEngine;

/// <summary>
/// Receives replies for the "analytics" controller. The client sends no analytics requests,
/// so a reply is only logged.
/// </summary>
public class AnalyticsUser {

    public static void ResponseHandler(string data) {
        Debug.Log("analytics response: " + data);
    }
}
