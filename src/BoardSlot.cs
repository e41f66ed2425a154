using UnityEngine;

public class BoardSlot : MonoBehaviour {
    public bool free;//Check if there is a gem block here
    public bool completed;

    int x;
    int y;

    //Letter factor for the current slot - 3 for TL, 2 DL and 1 otherwise
    public float letterFactor = 1f;

    //Word factor for the current slot - 3 for TW, 2 for DW and 1 otherwise
    public float wordFactor = 1f;

    public int X {
        get { return x; }
        set { x = value; }
    }

    public int Y {
        get { return y; }
        set { y = value; }
    }

    /// <summary>
    /// Multipliers come from the child TextMesh label, e.g. "TW" sets wordFactor 3 and "DL" sets
    /// letterFactor 2. Any other label, or no TextMesh, leaves both at 1, and one slot never gets
    /// both.
    /// </summary>
    void Awake() {
        free = true;

        TextMesh textmesh = gameObject.GetComponentInChildren<TextMesh>();
        if (textmesh != null) {
            switch (textmesh.text) {
                case "TW":
                    wordFactor = 3f;
                    break;
                case "TL":
                    letterFactor = 3f;
                    break;
                case "DW":
                    wordFactor = 2f;
                    break;
                case "DL":
                    letterFactor = 2f;
                    break;
            }
        }
    }
}
