/*
 * Plays three clips as one-shots on the attached AudioSource. The static data field is set in
 * Start, so calls made before Start find it null.
 */
using UnityEngine;

public class SoundController : MonoBehaviour {

  public AudioClip tap;
  public AudioClip apply;
  public AudioClip finish;

  public static SoundController data;

  AudioSource soundSource;

	// Use this for initialization
	void Start () {
    data = this;
    soundSource = GetComponent<AudioSource>();
	}

  public void playTap()
  {
    soundSource.PlayOneShot(tap);
  }

  public void playApply()
  {
    soundSource.PlayOneShot(apply);
  }

  public void playFinish()
  {
    soundSource.PlayOneShot(finish);
  }
}
