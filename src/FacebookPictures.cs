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
	
	public IEnumerator SaveFbImage(string fbid) {
		WWW url = new WWW("https://graph.facebook.com/" + fbid + "/picture?type=large");
		Debug.Log("Fb Id to save is: "+fbid);
		Texture2D textFb2 = new Texture2D(128, 128, TextureFormat.DXT1, false);
		yield return url;
		Debug.Log("Converting Texture to bytes");
		byte[] bytes = url.texture.EncodeToJPG();
		string byteData = Convert.ToBase64String(bytes);
		Debug.Log("Checking for file");
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + "/FbPictures.dat", FileMode.Append);
		Debug.Log("Adding id to dictionary");
		Dictionary<string, string> dict = new Dictionary<string, string>();                 
		if (dict.ContainsKey(fbid)) {
		  Debug.Log("Already contains key => " + fbid);
		} else {
		  dict.Add(fbid, byteData);
		  Debug.Log("FID:=> " + fbid);
		  bf.Serialize(file, dict);
		  file.Close();
		}	
	}	
}
