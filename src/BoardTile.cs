using UnityEngine;

/// <summary>
/// A tile placed on the board.
/// </summary>
public class BoardTile : MonoBehaviour {
    public string letter;
    public int score;
    public bool isJoker;
    public bool completed;
    // -1 until GameController.PlantTile gives the tile its placement id.
    public int gridPlacementId = -1;
    public BoardSlot currentslot;
}
