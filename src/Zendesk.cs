/*
 * Files helpdesk tickets from the app. ReportRating fills a ticket from the current user and app
 * details, and CreateTicket posts it as JSON with Basic authorization built from the user and key
 * fields. A coroutine then waits for the reply and reports success.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System;
using System.Text;
using Facebook.Unity;

public class Zendesk : MonoBehaviour {
  public string baseURL = "https://helpdesk.example/api/v2";
  // The helpdesk account and its API token are settings that the build or host supplies; the client
  // ships without them.
  public string user;
  public string key;

  public void ReportRating(int rating, string comment, Action<UnityWebRequest, bool> onComplete) {
    var userModel = Camera.main.GetComponent<UserModel> ();
    var user = userModel.currentUser;

    var ticket = new Ticket();
    ticket.subject = "Low rating feedback";
    ticket.comment = new TicketComment(comment);
    ticket.requester_id = user.Id;
    // The custom fields are keyed by numeric field ids and carry the platform, app version and
    // rating as strings.
    ticket.custom_fields.Add(new TicketField(114096805172L, Application.platform.ToString()));
    ticket.custom_fields.Add(new TicketField(114096805212L, Application.version));
    ticket.custom_fields.Add(new TicketField(114096844551L, rating.ToString()));

    CreateTicket(ticket, onComplete);
  }

  public void CreateTicket(Ticket ticket, Action<UnityWebRequest, bool> onComplete) {
    string url = baseURL + "/tickets.json";
    var request = new UnityWebRequest(url, "POST");
    
    string s = "{ \"ticket\": " + JsonUtility.ToJson(ticket) + "}";
    byte[] bodyRaw = Encoding.UTF8.GetBytes(s.ToCharArray());
    UploadHandler uploader = new UploadHandlerRaw(bodyRaw);
    uploader.contentType = "application/json";

    request.uploadHandler = uploader;

    request.SetRequestHeader("Content-Type", "application/json");
    request.SetRequestHeader("Authorization", "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(user + "/token:" + key)));

    StartCoroutine(waitForRequest(request, onComplete));
  }

  IEnumerator waitForRequest (UnityWebRequest request, Action<UnityWebRequest, bool> onComplete)
  {
    yield return request.SendWebRequest ();

    if (onComplete != null)
    {
      bool success = false;

      // A code from 1 to 299 counts as success. A code of 0, as when no response arrived, or one
      // of 300 or above counts as failure.
      if (request.responseCode > 0 && request.responseCode < 300)
      {
        success = true;
      }

      onComplete(request, success);
    }

    // The request is disposed after onComplete returns, so the callback must read the response
    // before returning.
    request.Dispose();
  }
}
