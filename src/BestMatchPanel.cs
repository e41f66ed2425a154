using UnityEngine;

/// <summary>
/// Sits on each suggested-opponent panel of the best-match row. Info is the player the panel
/// shows, Index its position in the row (tracked when Play is pressed).
/// </summary>
public class BestMatchPanel : MonoBehaviour {

    public int Index { get; set; }

    public Library.FriendListInfo Info { get; set; }
}
