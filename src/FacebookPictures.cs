using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

 public class FacebookPictures : MonoBehaviour {
	public static List<string> fbIdList = new List<string>();
	
	void Awake() {
		
	}	
	
	public static List<string> FbIdList {
		get { return fbIdList; }
		set { fbIdList = value; }
	}
	
	public static void ShowFbIds() {
		foreach (string tempString in fbIdList) {
			Debug.Log("Fb id is: "+tempString);
		}
		Debug.Log("Count of the picture ids is: "+fbIdList.Count);
	}
	
	public void SaveFbImages(string fid) {
		StartCoroutine(SaveFbImage(fid));
	}
	
	/// <summary>
	/// Fetches the large profile picture and stores it as base64 JPEG under its id in
	/// FbPictures.dat, unless that id is stored already.
	/// </summary>
	public IEnumerator SaveFbImage(string fbid) {
		WWW url = new WWW("https://graph.facebook.com/" + fbid + "/picture?type=large");
		Debug.Log("Fb Id to save is: "+fbid);
		Texture2D textFb2 = new Texture2D(128, 128, TextureFormat.DXT1, false);
		yield return url;
		Destroy(textFb2);
		// A failed download holds no picture of the friend, so nothing is stored.
		if (url.error != null) {
			Debug.Log("Picture download failed: " + url.error);
			url.Dispose();
			yield break;
		}
		Debug.Log("Converting Texture to bytes");
		Texture2D picture = url.texture;
		byte[] bytes = picture.EncodeToJPG();
		// The texture is destroyed only after its JPEG bytes are taken.
		Destroy(picture);
		url.Dispose();
		string byteData = Convert.ToBase64String(bytes);
		Debug.Log("Checking for file");
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + "/FbPictures.dat", FileMode.OpenOrCreate);
		Debug.Log("Adding id to dictionary");
		Dictionary<string, string> dict = new Dictionary<string, string>();                 
		// The file holds one such dictionary per saved id, one after another: all are read, so an
		// id saved before is found, and a new one is appended after them.
		bool saved = false;
		while (file.Position < file.Length) {
			saved |= ((Dictionary<string, string>)bf.Deserialize(file)).ContainsKey(fbid);
		}
		if (saved) {
		  Debug.Log("Already contains key => " + fbid);
		  file.Close();
		} else {
		  dict.Add(fbid, byteData);
		  Debug.Log("FID:=> " + fbid);
		  // The read loop leaves the stream at its end, so this dictionary is written after the
		  // existing ones.
		  bf.Serialize(file, dict);
		  file.Close();
		}	
	}	
}
