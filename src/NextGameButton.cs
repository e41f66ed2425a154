/*
 * Deactivates this object's first child whenever this object itself is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextGameButton : MonoBehaviour 
{
  void OnDisable()
  {
    Debug.Log("Disabling the ring panel when next button gets off");
    gameObject.transform.GetChild(0).gameObject.SetActive(false);
  }
}
