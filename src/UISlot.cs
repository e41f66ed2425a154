/*
 * Registers this slot's GameObject with its UITile component on Awake.
 */
using UnityEngine;

public class UISlot : MonoBehaviour {

    public GameObject UITile;

    void Awake() {
        UITile.GetComponent<UITile>().UISlot = gameObject;
    }
}
