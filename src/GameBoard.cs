/*
 * Unity component that only logs when onPointerUp is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameBoard : MonoBehaviour {

    public void onPointerUp()
    {
        Debug.Log("on Pointer up");
    }
}
