/*
 * Activates the ring panel unless FTUE has started with GameIndex 1.
 */
using UnityEngine;


public class SwordAnim : MonoBehaviour
{
    public GameObject ringPanel;

    public void ShowRingPanel()
    {
        if (!FTUE.FtueStarted || FTUE.GameIndex != 1)
        {
            ringPanel.SetActive(true);
         }
    }
}
