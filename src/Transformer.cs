using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Small animations on board and UI objects: a scale pulse (played word, new score), a scale to
/// a size (a recreated rack tile) and a slide of a UI panel (the menu).
/// </summary>
public class Transformer : MonoBehaviour {

    // The scale a pulse returns to, taken when no pulse is running, so pulses that overlap do
    // not creep.
    Vector3 restScale;
    int impulses = 0;
    IEnumerator moveRoutine;

    /// <summary>
    /// Scales to peak in duration seconds, then back to the scale the object had.
    /// </summary>
    public void ScaleImpulse(Vector3 peak, float duration) {
        if (impulses == 0) {
            restScale = transform.localScale;
        }
        StartCoroutine(Impulse(peak, duration));
    }

    IEnumerator Impulse(Vector3 peak, float duration) {
        impulses++;
        yield return transform.DOScale(peak, duration).WaitForCompletion();
        yield return transform.DOScale(restScale, duration).WaitForCompletion();
        impulses--;
    }

    public void Scale(Vector3 scale, float duration) {
        transform.DOScale(scale, duration);
    }

    /// <summary>
    /// Slides the RectTransform's anchoredPosition to position in duration seconds. A new slide
    /// replaces one still running.
    /// </summary>
    public void MoveUI(Vector2 position, float duration) {
        if (moveRoutine != null) {
            StopCoroutine(moveRoutine);
        }
        moveRoutine = Move(GetComponent<RectTransform>(), position, duration);
        StartCoroutine(moveRoutine);
    }

    IEnumerator Move(RectTransform rect, Vector2 to, float duration) {
        Vector2 from = rect.anchoredPosition;
        float t = 0f;
        while (t < duration) {
            yield return null;
            t += Time.deltaTime;
            float k = t < duration ? t / duration : 1f;
            rect.anchoredPosition = new Vector2(from.x + (to.x - from.x) * k, from.y + (to.y - from.y) * k);
        }
        rect.anchoredPosition = to;
        moveRoutine = null;
    }
}
