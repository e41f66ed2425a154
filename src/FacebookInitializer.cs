/*
 * A MonoBehaviour that wraps the Facebook SDK: initialization, read-permission login, graph
 * requests for the profile and permissions, app requests, invites and link sharing. Awake
 * initializes the SDK, or reactivates it if already initialized, and stores the component in a
 * static field exposed through Instance. Login leads to LoginCallback, which stores the token and
 * requests the profile; APIcallback handles that reply and calls GetDeniedPermissions.
 * PermissionCallback keeps a list of declined permissions and may start a friend-list sync. Invite
 * and share results are reported through Track.TrackCounter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Facebook.Unity;

public class FaceBookInitializer : MonoBehaviour {
	/// <summary>
	/// Set in Awake and null before it runs.
	/// </summary>
	public static FaceBookInitializer instance;
	/// <summary>
	/// Holds permissions the graph reported as declined; a later "granted" status removes them.
	/// </summary>
	static List<string> permissionList = new List<string>();
	private static string accessToken;
	/// <summary>
	/// True from the login call until LoginCallback runs.
	/// </summary>
	public static bool fbLogInProgress=false;
	
	public static FaceBookInitializer Instance {
		get { return instance; }
	}
	
	public static string AccessToken {
		get { return accessToken; }    
		set { accessToken = value; }
	}
	
	public static List<string> PermissionList {
		get { return permissionList; }		
		set { permissionList = value; }
	}
	
	/// <summary>
	/// If the SDK is already initialized, Init is not called again, so Initcallback does not run
	/// for this instance.
	/// </summary>
	void Awake() {		
		if (!FB.IsInitialized) {			
			FB.Init(Initcallback, OnHideUnity);			
		} else {			
			Debug.Log("if already initialized then call Login");			
			FB.ActivateApp();		
		}		
		
		instance = this;	
	}	
	
	/// <summary>
	/// For a user who is already logged in, re-syncs the friend lists without forcing and, when a
	/// stored token exists, refreshes the declined permissions.
	/// </summary>
	void Initcallback() {
		if (FB.IsInitialized) {
			FB.ActivateApp();
			
			FB.Mobile.ShareDialogMode = ShareDialogMode.NATIVE;
			if (Util.IsFbLoggedIn())  {
				Friends.SyncFriendLists(false);
				if (User.FbAccessToken != null && User.FbAccessToken != string.Empty)  {
				  GetDeniedPermissions(User.FbAccessToken); 
				}
			}
		} else {
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}
	
	/// <summary>
	/// Pauses game time while the SDK's UI hides the game, and restores a time scale of 1 when it
	/// is shown again.
	/// </summary>
	void OnHideUnity(bool isGameShown) {
		if (!isGameShown) {
			Time.timeScale = 0;
		} else { 
			Time.timeScale = 1;
		}
	}
	
	/// <summary>
	/// Checks connectivity first. User.Permission records whether the user was already logged in
	/// before this attempt; APIcallback treats false as a fresh login.
	/// </summary>
	public void Login() {
		if (!UIController.instance.CheckForInternet()) {
			UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
			return ;
		}
		Debug.Log("Inside Login function");			
		Debug.Log("Login Pressed : "+FB.IsLoggedIn);
		
		if (Util.IsFbLoggedIn()) {
		  User.Permission = true;
		} else {
		  User.Permission = false;
		}
		
		fbLogInProgress=true;
		var perms = new List<string>(){"public_profile", "email", "user_friends"};
		FB.LogInWithReadPermissions(perms, LoginCallback);
	}
	
	/// <summary>
	/// Three outcomes: an error, no error but not logged in (a cancel), or success. In the first
	/// two the login button states are restored.
	/// </summary>
	void LoginCallback(ILoginResult result) {		
		fbLogInProgress = false;
		if (result.Error == null) {			
			//if no error then  user has successfully logged in			
			Debug.Log("Logged into Facebook");
			if (FB.IsLoggedIn) {
			// The token is kept both in the static field and in User.FbAccessToken.
			var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			User.FbId = aToken.UserId;
			accessToken = aToken.TokenString;
				User.FbAccessToken = aToken.TokenString;
				// The profile reply is handled by APIcallback.
				FB.API("/me?fields=id,name,email,birthday,gender", HttpMethod.GET, APIcallback);
			} else {			
				//if result.Error==null && FB.IsLoggedIn is false then user has cancelled login procedure				
				Debug.Log("User cancelled login");
				if (FbLogin.instance != null) {
					FbLogin.instance.ToggleLoginButtonStates(true);
				}
			}		
		} else {			
			//if result.Error!=null means user cancelled or there was some error during login           						
			Debug.Log("Error during Login : " + result.Error);
			if (FbLogin.instance != null) {
				FbLogin.instance.ToggleLoginButtonStates(true);
			}
		}
	}
	
	void APIcallback(IGraphResult pResult) {
		// Permissions are checked whatever the profile result was.
		GetDeniedPermissions(accessToken);
		
		if (pResult.RawResult != null && pResult.RawResult != string.Empty && pResult.Error == null) {
			Debug.Log("Reset the profile parameters");
			// Only for a fresh login: the local user data is reset and synced, FIRST_LAUNCH is
			// set, INITIAL_DATA is deleted, and PlayerPrefs are saved at once.
			if (!User.Permission) {
				User.ResetData();
				User.SyncUserData();
				PlayerPrefs.SetInt("FIRST_LAUNCH", 1);
                PlayerPrefs.DeleteKey("INITIAL_DATA");
                PlayerPrefs.Save();
			}
			// Depending on the current screen, either hides the login screen or the connect
			// button.
			if (Util.curScreen==Util.SCREEN_MULTIPLAYER_FB_LOGIN_SCREEN) {
			   FbLogin.instance.Hide();
			} else if (Util.curScreen==Util.SCREEN_MULTIPLAYER_FRIENDS3) {
			   FbFriendList.instance.fbConnectButton.SetActive(false);
			}
			
			UIController.instance.ShowLoadingAnimation();
		} else {
			// The toast is given the message's own length as its second argument.
			UnityAndroidExtras.instance.makeToast("There was some error while logging to facebook. Please check your internet connection and try loggin again", "There was some error while logging to facebook. Please check your internet connection and try loggin again".Length);
			Debug.Log("There was some error while loggin to facebook");
			FbLogin.instance.ToggleLoginButtonStates(true);
		}
	}
	
	public void GetDeniedPermissions(string accessToken ) {
		Debug.Log("Inside denied permission method");
		// The reply is handled by PermissionCallback.
		FB.API("me/permissions?"+accessToken, HttpMethod.GET, PermissionCallback);
	}
	
	void PermissionCallback(IGraphResult pResult) {
		Debug.Log("permission callback result is: "+pResult.RawResult);
		
		if (pResult.RawResult != null && pResult.RawResult != string.Empty && pResult.Error == null) {
			// if there is no error, search for declined permission in the response
			
			JSONObject obj = new JSONObject(pResult.RawResult);
			JSONObject dataObj = obj.GetField("data");
			
			if (dataObj.list != null && dataObj.list.Count>0) {
				foreach (JSONObject tempJson in dataObj.list) {
					// "declined" adds a permission once and "granted" removes it; other statuses
					// are ignored. Example: email declined on one call and granted on a later one
					// is added, then removed.
					if (tempJson.GetField("status").str=="declined") {
						if (!permissionList.Contains(tempJson.GetField("permission").str)) {
							permissionList.Add(tempJson.GetField("permission").str);						
							Debug.Log ("Permission added");
						}
					} else if (tempJson.GetField("status").str=="granted") {						
						if (permissionList.Contains(tempJson.GetField("permission").str)) {
							permissionList.Remove(tempJson.GetField("permission").str);
						}
					}
				}
			}	
			Debug.Log("Permission count is: "+permissionList.Count);
		}
		
		// Runs whether or not the reply parsed. The forced friend sync happens only for users who
		// were already logged in before the login.
		if (User.Permission) {
            Friends.SyncFriendLists(true);
        }
	}
	
	/// <summary>
	/// Only logs out of the SDK; the stored token and User fields are left as they are.
	/// </summary>
	public void LogOut() {
		// if facebook is loggedin then only perform logout
		if (FB.IsLoggedIn) {
			FB.LogOut();
		}
	}
	
	/// <summary>
	/// No recipients are given, so the SDK's picker chooses them, with 50 as the maximum number of
	/// recipients.
	/// </summary>
	public void SendInvites() {
		FB.AppRequest(
			"install",
			null,
			null,
			null,
			50,
			string.Empty,
			"Word Wars",
			SentInviteCallback
		);	
	}
	
	public void SendCustomInvite(List<Friend2> tempList) {
		if (!UIController.instance.CheckForInternet()) {
			UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
			return ;
		}
		List<string> toList = new List<string>();
		// Each friend's Token is used as the recipient id.
		foreach (Friend2 tempFriend in tempList) {
			toList.Add(tempFriend.Token);
			Debug.Log("token is: "+tempFriend.Token);
		}
		
		FB.AppRequest(
			"I just challenged you to a game of WordWars. Play your turn now! #Wordwars #Word.",
			toList,
			null,
			null,
			50,
			string.Empty,
			"Word Wars",		
			SentInviteCallback
		);		
	}
	
	/// <summary>
	/// The source is "send", or "send_more" when the button already reads "Send More"; after a
	/// successful send the button text is set to that, so later sends are tagged send_more.
	/// </summary>
	void SentInviteCallback(IAppRequestResult result) {
		Debug.Log(result.RawResult);
		string tempSource = "";
		if (result.Error == null || result.Error == string.Empty) {			
			if (!result.Cancelled) {
				UIController.instance.ShowInPlayNotif(string.Empty, "Message Sent");
				tempSource = "send";
				if (MFS.instance.sendButtonText.text=="Send More") {
				  tempSource = "send_more";
				}
				Track.TrackCounter("request", "non_app", string.Empty, tempSource, "sent", MFS.instance.inviteList.Count.ToString(), string.Empty, string.Empty, string.Empty);
				
				Debug.Log ("succesfully sent the request");
				
				MFS.instance.sendButtonText.text = "Send More";
				
				// Only friends already in invitableTsList get the current timestamp, and Friends
				// is saved after each one.
				foreach (Friend2 tempFriend in MFS.instance.inviteList) {
				    if (Friends.invitableTsList.ContainsKey(tempFriend)) { 
                      Friends.invitableTsList[tempFriend] = Util.GetCurrentTimestamp();
				      Friends.Save();
                    }
				}
				
				MFS.instance.RefreshList();
			} else {
				tempSource = "send";
				if (MFS.instance.sendButtonText.text=="Send More") {
				  tempSource = "send_more";
				}
				
				// A cancelled dialog is counted as not_sent, the same as an error.
				Track.TrackCounter("request", "non_app", string.Empty, tempSource, "not_sent", MFS.instance.inviteList.Count.ToString(), string.Empty, string.Empty, string.Empty);
			}		
		} else {
			tempSource = "send";
			if (MFS.instance.sendButtonText.text=="Send More") {
			  tempSource = "send_more";
			}
			
			Track.TrackCounter("request", "non_app", string.Empty, tempSource, "not_sent", MFS.instance.inviteList.Count.ToString(), string.Empty, string.Empty, string.Empty);
		}
	}
	
	public void InviteButtonClicked() {
		SendInvites();
	}
	
	/// <summary>
	/// Checks connectivity, opens the SDK invite dialog, and counts the action as friends/search.
	/// </summary>
	public void FacebookInvitePressed() {
		if (!UIController.instance.CheckForInternet()) {
			UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
			return ;
		}
		FB.Mobile.AppInvite(new Uri("https://fb.me/YOUR_APP_LINK_ID"), 
		new Uri("https://assets.example/wordwars/fb_banner.png"));
		
        Track.TrackCounter("friends", "search", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
	}
	
	public void FbShareClicked(string url) {
		if (!UIController.instance.CheckForInternet()) {
			UIController.instance.ShowInPlayNotif(string.Empty, "noInternet");
			return ;
		}
		// The result is reported by PostShareCallback.
		FB.ShareLink(new Uri(url), "Let's Play", "Join me in WordWars, the best multiplayer word game", new Uri("https://assets.example/wordwars/share_logo.png"), PostShareCallback);
	}
	
	public void PostShareCallback(IShareResult result) {		
		// A cancel or any non-empty error is counted as "cancel"; everything else is counted as
		// "post".
		if (result.Cancelled || (!String.IsNullOrEmpty(result.Error))) {
            Track.TrackCounter("profile", "share", "cancel", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
		} else {
            Track.TrackCounter("profile", "share", "post", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
		}
	}
}
