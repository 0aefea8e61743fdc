/*
 * Static HTTP client for the app's API, backed by one scene component that the instance getter
 * finds and initialises on first use. Each request first calls setRequestCredentials, which sends
 * the held access token as Bearer or else the app's client id and secret as Basic. Credentials
 * live both in memory and as JSON in PlayerPrefs under "credentials". Get, Put, Post and Delete
 * share one auth-failure path, and other responses reach onComplete on the main thread through
 * UnityMainThreadDispatcher.
 */
using UnityEngine;
using CI.HttpClient;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

public class Client : MonoBehaviour {
	// The host points this at the server it runs against.
	public static string BASE_URL = "https://api.loopstudio.example";
	private const string CLIENT_ID = "YOUR_CLIENT_ID";
	private const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";
	private HttpClient client;
	private Credentials credentials;
	private static Client self;

	/// <summary>
	/// Finds the Client component in the scene on first access, runs Init once and keeps its
	/// GameObject across scene loads. When no component exists it logs an error and returns null.
	/// </summary>
	public static Client instance {
		get {
			if (!self) {
				self = FindObjectOfType (typeof(Client)) as Client;
				if (!self) {
					Debug.LogError ("There needs to be one active EventManger script on a GameObject in your scene.");
				}
				else
				{
					self.Init ();
					DontDestroyOnLoad (self.gameObject);
				}
			}
			return self;
		}
	}

	public void Init() {
		// This setting is process-wide through ServicePointManager: a server certificate is
		// accepted only when validation reports no policy errors.
		System.Net.ServicePointManager.ServerCertificateValidationCallback = (
			object sender, 
			X509Certificate certificate, 
			X509Chain chain, 
			System.Net.Security.SslPolicyErrors errors
			)=>
		{
			return errors == System.Net.Security.SslPolicyErrors.None;
		};
		client = new CI.HttpClient.HttpClient ();
		client.CustomHeaders.Add ("X-REMX-Version", Application.version);
		client.Timeout = 30000;

		// Reloads the saved token pair. SetCredentials parses it and immediately writes it back to
		// PlayerPrefs.
		string token = PlayerPrefs.GetString ("credentials");
		SetCredentials (token);
	}

	/// <summary>
	/// Wraps a raw JSON value in an object under data, because JsonUtility cannot parse a top-level
	/// array. For example, [1,2] becomes { "data": [1,2]}, which matches the data field of the
	/// result classes.
	/// </summary>
	public static string FixJSON(string data) {
		return "{ \"data\": " + data + "}";
	}

	public static bool HasCredentials() {
		// Only a non-empty access token counts; a stored refresh token alone returns false.
		var c = instance.credentials;
		return c != null && !string.IsNullOrEmpty (c.access_token);
	}

	public static void ClearCredentials() {
		instance.credentials = null;
		PlayerPrefs.DeleteKey ("credentials");
	}

	public static void SetCredentials(string json) {
		// The parsed object, not the input string, is what gets saved, so JSON fields other than
		// access_token and refresh_token are dropped from storage.
		instance.credentials = JsonUtility.FromJson<Credentials> (json);
		PlayerPrefs.SetString ("credentials", JsonUtility.ToJson (instance.credentials));
		PlayerPrefs.Save ();
	}


	/// <summary>
	/// On 401 or 403 with a refresh token, the credentials are cleared, one refresh is attempted
	/// and the same call is repeated once (retry false), its answer going to the caller. Without a
	/// refresh token the credentials are dropped and the caller gets (null, false).
	/// </summary>
	public static void Get(string uri, Action<string, bool> onComplete = null, bool retry = true) {
		instance.setRequestCredentials ();
		instance.client.GetString (new Uri (BASE_URL + uri), (HttpResponseMessage<string> r) => {
			if(retry && (r.StatusCode == System.Net.HttpStatusCode.Forbidden || r.StatusCode == System.Net.HttpStatusCode.Unauthorized)) {
				if(instance.credentials != null && !string.IsNullOrEmpty(instance.credentials.refresh_token)) {
					string refreshToken = instance.credentials.refresh_token;
					// Cleared before refreshing so that setRequestCredentials inside
					// refreshAndRetry falls back to the Basic client header instead of resending
					// the rejected token.
					ClearCredentials();
					instance.refreshAndRetry(refreshToken, (bool ok) => {
						if(ok) {
							// retry is false here, so a second 401 or 403 goes to the caller
							// rather than starting another refresh.
							Get(uri, onComplete, false);
						}
						else if(onComplete != null) {
							// This reply, like the one in the branch below, is called directly
							// from the response callback, not queued on the dispatcher.
							onComplete(null, false);
						}
					});
				}
				else {
					ClearCredentials();
					if(onComplete != null) {
						onComplete(null, false);
					}
				}
			}
			else if(onComplete != null) {
				UnityMainThreadDispatcher.Instance().Enqueue(delegate() {
					onComplete(r.Data, r.IsSuccessStatusCode);
				});
			}
		});
	}

	/// <summary>
	/// Sends data as JsonUtility JSON, so only its serializable public fields go out. The
	/// auth-failure branches call onComplete without a null check, so callers must pass one; the
	/// same holds for Post and Delete.
	/// </summary>
	public static void Put(string uri, object data, Action<string, bool> onComplete, bool retry = true) {
		StringContent content = new StringContent (JsonUtility.ToJson (data));
		instance.setRequestCredentials ();
		instance.client.Put (new Uri (BASE_URL + uri), content, (HttpResponseMessage<string> r) => {
			if(retry && (r.StatusCode == System.Net.HttpStatusCode.Forbidden || r.StatusCode == System.Net.HttpStatusCode.Unauthorized)) {
				if(instance.credentials != null && !string.IsNullOrEmpty(instance.credentials.refresh_token)) {
					string refreshToken = instance.credentials.refresh_token;
					ClearCredentials();
					instance.refreshAndRetry(refreshToken, (bool ok) => {
						if(ok) {
							Put(uri, data, onComplete, false);
						}
						else{
							onComplete(null, false);
						}
					});
				}
				else {
					ClearCredentials();
					onComplete(null, false);
				}
			}
			else if(onComplete != null) {
				UnityMainThreadDispatcher.Instance().Enqueue(delegate() {
					onComplete(r.Data, r.IsSuccessStatusCode);
				});
			}
		});
	}

	public static void Post(string uri, object data, Action<string, bool> onComplete, bool retry = true) {
		StringContent content = new StringContent (JsonUtility.ToJson (data));
		instance.setRequestCredentials ();
		instance.client.Post (new Uri (BASE_URL + uri), content, (HttpResponseMessage<string> r) => {
			if(retry && (r.StatusCode == System.Net.HttpStatusCode.Forbidden || r.StatusCode == System.Net.HttpStatusCode.Unauthorized)) {
				if(instance.credentials != null && !string.IsNullOrEmpty(instance.credentials.refresh_token)) {
					string refreshToken = instance.credentials.refresh_token;
					ClearCredentials();
					instance.refreshAndRetry(refreshToken, (bool ok) => {
						if(ok) {
							Post(uri, data, onComplete, false);
						}
						else{
							onComplete(null, false);
						}
					});
				}
				else {
					ClearCredentials();
					onComplete(null, false);
				}
			}
			else if(onComplete != null) {
				UnityMainThreadDispatcher.Instance().Enqueue(delegate() {
					onComplete(r.Data, r.IsSuccessStatusCode);
				});
			}
		});
	}

	/// <summary>
	/// Reports only whether the status code was a success; the response body is discarded.
	/// </summary>
	public static void Delete(string uri, Action<bool> onComplete, bool retry = true) {
		instance.setRequestCredentials ();
		instance.client.Delete (new Uri (BASE_URL + uri), (HttpResponseMessage<string> r) => {
			if(retry && (r.StatusCode == System.Net.HttpStatusCode.Forbidden || r.StatusCode == System.Net.HttpStatusCode.Unauthorized)) {
				if(instance.credentials != null && !string.IsNullOrEmpty(instance.credentials.refresh_token)) {
					string refreshToken = instance.credentials.refresh_token;
					ClearCredentials();
					instance.refreshAndRetry(refreshToken, (bool ok) => {
						if(ok) {
							Delete(uri, onComplete, false);
						}
						else{
							onComplete(false);
						}
					});
				}
				else {
					ClearCredentials();
					onComplete(false);
				}
			}
			else if(onComplete != null) {
				UnityMainThreadDispatcher.Instance().Enqueue(delegate() {
					onComplete(r.IsSuccessStatusCode);
				});
			}
		});
	}


	/* Private Methods */

	private void setRequestCredentials() {
		// Removing the header first keeps each request to one Authorization header, even though
		// the HttpClient instance is shared.
		client.Headers.Remove (HttpRequestHeader.Authorization);
		if (credentials != null && !string.IsNullOrEmpty (credentials.access_token)) {
			client.Headers.Add (HttpRequestHeader.Authorization, "Bearer " + credentials.access_token);
		}
		else {
			string toEncode = CLIENT_ID + ":" + CLIENT_SECRET;
			client.Headers.Add (HttpRequestHeader.Authorization, "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(toEncode)));
		}
	}

	private void refreshAndRetry(string refreshToken, Action<bool> retry) {
		var request = new TokenRequest () { refresh_token = refreshToken, grant_type = "refresh_token" };
		string data = JsonUtility.ToJson (request);
		StringContent content = new StringContent (data);
		// Goes out with Basic client credentials, since every caller clears the stored credentials
		// before calling this.
		this.setRequestCredentials ();
		client.Post (new System.Uri(BASE_URL + "/security/token"), content, (HttpResponseMessage<string> r) => {
			// On success the new token pair replaces the cleared one and is saved. On failure the
			// credentials stay cleared, so HasCredentials then returns false.
			if(r.IsSuccessStatusCode) {
				this.credentials = JsonUtility.FromJson<Credentials> (r.Data);
				PlayerPrefs.SetString ("credentials", JsonUtility.ToJson (credentials));
				PlayerPrefs.Save ();
			}
			retry(r.IsSuccessStatusCode);
		});
	}
}
