using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tile on the player's rack. It sits on its UISlot's position; dragging it onto a free board
/// slot plants a board tile there.
/// </summary>
public class UITile : MonoBehaviour {

    public bool finished;       // no tile left to draw for this rack place
    public bool needSwap;       // picked in swap mode
    public Text letterString;
    public Text letterScore;
    public GameObject UISlot;
    public Vector2 lastPosition;

    GameObject boardTile;       // the tile this one planted, until the turn is played or cancelled
    bool dragging;

    /// <summary>
    /// A letter already drawn from the bag; "" means the bag was empty.
    /// </summary>
    public void AllocateNewLetter(string letter) {
        SetLetter(letter);
    }

    /// <summary>
    /// A letter of the saved rack (already out of the bag).
    /// </summary>
    public void LoadLetterFromRackInfo(string letter) {
        SetLetter(letter);
    }

    public void GetNewLetter() {
        SetLetter(Alphabet.data.LettersFeed.Count > 0 ? Alphabet.data.GetRandomLetter() : string.Empty);
    }

    /// <summary>
    /// After a played turn: the planted tile stays on the board, this one draws a new letter.
    /// </summary>
    public void ReCreateTile() {
        boardTile = null;
        GetNewLetter();
        if (!finished)
            GoToFreeSlot();
    }

    /// <summary>
    /// Takes back the tile this one planted and returns to the rack.
    /// </summary>
    public void CancelTile() {
        if (boardTile != null) {
            GameController.data.BoardTiles.Remove(boardTile);
            boardTile.transform.SetParent(null);
            Destroy(boardTile);
            boardTile = null;
        }
        GoToFreeSlot();
    }

    /// <summary>
    /// Back to its own slot if it still holds it, else to the first empty one.
    /// </summary>
    public void GoToFreeSlot() {
        GameObject slot = UISlot;
        if (slot == null || slot.GetComponent<UISlot>().UITile != gameObject)
            slot = GameController.data.GetFreeUISlot();
        if (slot != null)
            GoToSlot(slot);
    }

    public void GoToSlot(GameObject slot) {
        slot.GetComponent<UISlot>().UITile = gameObject;
        UISlot = slot;
        lastPosition = slot.GetComponent<RectTransform>().anchoredPosition;
        GetComponent<RectTransform>().anchoredPosition = lastPosition;
    }

    /// <summary>
    /// A tile picked for swapping stands raised above the rack.
    /// </summary>
    public void SetSwapState(bool state) {
        needSwap = state;
        GetComponent<RectTransform>().anchoredPosition = lastPosition;
        if (state)
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 40f, 0f);
    }

    void SetLetter(string letter) {
        finished = letter == string.Empty;
        letterString.text = letter;
        letterScore.text = finished ? string.Empty : Alphabet.data.GetLetterScore(letter).ToString();
        letterString.enabled = !finished;
        letterScore.enabled = !finished;
        if (finished)
            gameObject.SetActive(false);
    }

    // Pointer messages: Unity sends them to the tile's collider (disabled collider: no drag).

    public void OnMouseDown() {
        GameController gc = GameController.data;
        if (!GetComponent<BoxCollider2D>().enabled)
            return;
        if (gc.swapMode) {
            SetSwapState(!needSwap);
            return;
        }
        if (gc.paused || gc.CurrentGame.GameOver)
            return;
        dragging = true;
        gc.letterDragging = true;
        gc.canBePlant = false;
    }

    public void OnMouseDrag() {
        if (!dragging)
            return;
        Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        transform.position = new Vector3(p.x, p.y, 0f);
    }

    /// <summary>
    /// GameController.Update has been checking the slot under the pointer (canBePlant); dropped
    /// there, the tile becomes a board tile, else it goes back to its place on the rack.
    /// </summary>
    public void OnMouseUp() {
        if (!dragging)
            return;
        dragging = false;
        GameController.data.letterDragging = false;
        GetComponent<RectTransform>().anchoredPosition = lastPosition;
        if (GameController.data.canBePlant)
            PlantOnBoard();
    }

    void PlantOnBoard() {
        GameController gc = GameController.data;
        string letter = letterString.text;
        bool joker = letter == "*";
        int score = joker ? 0 : Alphabet.data.GetLetterScore(letter);

        // Made like GameController.CreateNewBoardTile.
        GameObject go = Instantiate(gc.boardTilePrefab, new Vector3(99f, 0f, 0f), Quaternion.identity);
        go.tag = "BoardTile";
        gc.BoardTiles.Add(go);
        BoardTile tile = go.GetComponent<BoardTile>();
        tile.letter = letter;
        tile.score = score;
        tile.isJoker = joker;
        TextMesh[] textMeshes = go.GetComponentsInChildren<TextMesh>();
        textMeshes[0].text = letter;
        textMeshes[1].text = score.ToString();
        boardTile = go;

        UISlot.GetComponent<UISlot>().UITile = null;
        gameObject.SetActive(false);
        if (joker) {
            // The picker plants it once a letter is chosen (GameController.ApplyJokerTile).
            go.SetActive(false);
            gc.OpenSelectJokerLetter(go);
            return;
        }
        go.SetActive(true);
        if (!gc.PlantTile(go)) {
            gameObject.SetActive(true);
            CancelTile();
            return;
        }
        gc.PreApply();
        gc.CheckTextInFtue();
    }
}
