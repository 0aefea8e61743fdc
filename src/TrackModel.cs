/*
 * Keeps the user's tracks and samples in the local SQLite database from DataService and mirrors
 * them with the server through Client. Unsaved work lives in a snapshot row with the fixed id
 * snapshotId. SaveTrack writes locally, clears the snapshot and, when logged in, posts the track.
 * syncTrack then swaps the local row for the server's copy via insertTrack, keeping its LocalId
 * and marking it Synced. Login and logout events from EventManager drive claiming and syncing of
 * offline tracks and removal of the snapshot.
 */
using UnityEngine;
using UnityEngine.Events;
using SQLite4Unity3d;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using Facebook.Unity;

public class TrackModel : MonoBehaviour {
  private const int tutorialTrackId = 1;
  private const int snapshotId = 2;

  // Event Listeners
  UnityAction userLoginListener;
  UnityAction userLogoutListener;

  /// <summary>
  /// The delegates are built once so OnEnable and OnDisable register and remove the same instances.
  /// </summary>
  public void Awake () {
    userLoginListener = new UnityAction(UserLoggedIn);
    userLogoutListener = new UnityAction(UserLoggedOut);
  }

  public void OnEnable () {
    EventManager.StartListening("user.login", userLoginListener);
    EventManager.StartListening("user.logout", userLogoutListener);
  }

  public void OnDisable () {
    EventManager.StopListening("user.login", userLoginListener);
    EventManager.StopListening("user.logout", userLogoutListener);
  }

  public void UserLoggedIn() {
    var userModel = Camera.main.GetComponent<UserModel>();

    if (!userModel.IsLoggedIn()) return;

    var dbConn = DataService.GetConnection();
    dbConn.RunInTransaction(() =>
    {
      // Tracks saved with ArtistId 0, which SaveTrack writes when the user has no id, are assigned
      // to the user who just logged in, all in one transaction.
      foreach (var track in dbConn.Table<Track>().Where(t => t.ArtistId == 0))
      {
        track.ArtistId = userModel.currentUser.Id;
        dbConn.Update(track);
      }
    });

    if (dbConn.Table<Track>().Where(t => t.Synced == false).Count() > 0)
    {
      // The retry is looked up by method name, first fires after 120 seconds and then every 120,
      // and SyncTracks cancels it once nothing is left. The direct call below syncs right away
      // either way.
      InvokeRepeating("SyncTracks", 120, 120);
    }
    SyncTracks();
  }

  public void UserLoggedOut () {
    DeleteSnapshot ();
  }

  public void SyncTracks () {
    if (! Camera.main.GetComponent<UserModel>().IsLoggedIn()) return;

    var dbConn = DataService.GetConnection ();
    // Only owned tracks are synced; ArtistId 0 rows wait for UserLoggedIn to claim them. Each one
    // is reloaded with its loops and packs before posting, with no completion callback.
    var tracks = dbConn.Table<Track>().Where(t => t.ArtistId != 0 && t.Synced == false);

    foreach (Track oldTrack in tracks) {
        var track = LoadLocalTrack(oldTrack.LocalId.Value);
        syncTrack(track, null);
    }

    // Count re-runs the query, so the repeat stops only when the table holds no owned, unsynced
    // track at this moment.
    if (tracks.Count() == 0) CancelInvoke("SyncTracks");
  }

  public TrackSnapshot LoadSnapshot() {
    var packModel = Camera.main.GetComponent<PackModel>();
    
    // Build snapshot
    var dbConn = DataService.GetConnection();
    // Returns null when no snapshot row exists. Otherwise each sample's Loop is resolved first
    // because its PackId selects the Pack.
    var snapshot = dbConn.Table<TrackSnapshot>().Where(x => x.Id == snapshotId).FirstOrDefault();
    if (snapshot != null) {
      var sampleSnapshots = dbConn.Table<SampleSnapshot>().Where(x => x.TrackId == snapshotId);
      foreach (SampleSnapshot sampleSnapshot in sampleSnapshots) {
        sampleSnapshot.Loop = packModel.GetLoop(sampleSnapshot.LoopId);
        sampleSnapshot.Pack = packModel.GetPack(sampleSnapshot.Loop.PackId);
        snapshot.samples.Add(sampleSnapshot);
      }
    }

    return snapshot;
  }

  public TrackSnapshot LoadTutorialTrack() {
    var packModel = Camera.main.GetComponent<PackModel>();

    var dbConn = DataService.GetConnection();
    var snapshot = dbConn.Table<TrackSnapshot>().Where(x => x.Id == tutorialTrackId).FirstOrDefault();
    if (snapshot != null) {
      var sampleSnapshots = dbConn.Table<SampleSnapshot>().Where(x => x.TrackId == tutorialTrackId);
      foreach (SampleSnapshot sampleSnapshot in sampleSnapshots)
      {
        sampleSnapshot.Loop = packModel.GetLoop(sampleSnapshot.LoopId);
        sampleSnapshot.Pack = packModel.GetPack(sampleSnapshot.Loop.PackId);
        snapshot.samples.Add(sampleSnapshot);
      }
    }

    return snapshot;
  }

  public void DeleteSnapshot () {
    var dbConn = DataService.GetConnection ();
    TrackSnapshot snapshot = dbConn.Table<TrackSnapshot>().Where(x => x.Id == snapshotId).FirstOrDefault ();
    if (snapshot != null) {
      // The row and its samples are removed together in one transaction. Samples tagged with
      // snapshotId are removed only when the snapshot row itself exists.
      dbConn.RunInTransaction(()=> {
        dbConn.Delete(snapshot);

        var sampleSnapshots = dbConn.Table<SampleSnapshot>().Where(x => x.TrackId == snapshotId);
        foreach (SampleSnapshot sampleSnapshot in sampleSnapshots) 
        {
          dbConn.Delete(sampleSnapshot);
        }
      });
    }
  }

  public void SaveSnapshot (Track track) {
    // Clearing first frees the fixed id, because the passed track is given snapshotId as both Id
    // and LocalId. The caller's object is changed in place.
    DeleteSnapshot ();

    // Save snapshot
    var dbConn = DataService.GetConnection ();
    track.Id = snapshotId;
    track.LocalId = snapshotId;
    dbConn.RunInTransaction (() => {
      dbConn.Insert (track);
      foreach (Sample sample in track.samples) {
        var sampleSnapshot = new SampleSnapshot (sample);
        sampleSnapshot.TrackId = snapshotId;
        dbConn.Insert (sampleSnapshot);
      }
    });
  }

  public void SaveTrack (Track track, Action<bool> onComplete) {
    var userModel = Camera.main.GetComponent<UserModel>();
    track.ArtistId = userModel.currentUser.Id;

    var dbConn = DataService.GetConnection ();

    // Check title does not conflict with a shared track and tweak the name
    if (TrackNameExistsAndShared(track.title)) {
      // Example: "Beat V2" gives prefix "Beat V" and num 2, then num rises while "Beat V2", "Beat
      // V3" and so on exist locally. "Beat" becomes "Beat V2" without a further check. If the text
      // after the last V does not parse, num stays 0.
      if (Regex.IsMatch(track.title, " V[0-9]")) {
        var pos = track.title.LastIndexOf("V");
        var prefix = track.title.Substring(0, pos + 1);
        int num = 0;
        int.TryParse(track.title.Substring(pos + 1), out num);

        while (TrackNameExists(prefix + num.ToString())) {
          num++;
        }

        track.title = prefix + num.ToString();
      }
      else {
        track.title = track.title + " V2";
      }
    }

    Camera.main.GetComponent<CreateController>().UpdateTitle(track.title);

    // Save Track & Samples
    dbConn.RunInTransaction (() => {
      if (track.IsNew()) {
        dbConn.Insert (track);
      }
      else {
        dbConn.InsertOrReplace (track);
      }

      // Existing sample rows for this LocalId are deleted and the in-memory list is reinserted, so
      // the table matches track.samples. This needs LocalId to hold a value after the insert.
      foreach (Sample sample in dbConn.Table<Sample>().Where(x=>x.TrackId == track.LocalId)) dbConn.Delete(sample);
      foreach (Sample sample in track.samples) {
        sample.TrackId = track.LocalId.Value;
        dbConn.Insert (sample);
      }
    });

    // Delete the snapshot
    DeleteSnapshot ();

    // If not authenticated just return
    if (! userModel.IsLoggedIn ()) {
      // A logged-out save reports success after the local write only; the track stays unsynced
      // until a login runs SyncTracks.
      if (onComplete != null) onComplete (true);
      return;
    }

    syncTrack(track, onComplete);
  }

  private void syncTrack(Track track, Action<bool> onComplete) {
    Client.Post ("/tracks", track, (string request, bool success) => {
      if (success) {
        // On success the local copy and its samples are removed. The server's reply is then parsed
        // and stored through insertTrack together with the old track, which carries its LocalId
        // over. onComplete receives the post result either way.
        clearTempTrack(track);

        Track newTrack = JsonUtility.FromJson<Track>(request);
        insertTrack(newTrack, track);
      }
      if (onComplete != null) onComplete (success);
    });
  }

  private void clearTempTrack(Track track) {
    var dbConn = DataService.GetConnection();
    dbConn.RunInTransaction(() =>
    {
      foreach (Sample sample in track.samples) dbConn.Delete(sample);
    });
    
    dbConn.Delete(track);
  }

  // Is there a saved track?
  public bool TrackExists (int id) {
    var dbConn = DataService.GetConnection ();

    return dbConn.Table<Track>().Where(x => x.Id == id).Count() > 0;
  }

  // Is there a saved track?
  public bool TrackNameExists(string title) {
    var dbConn = DataService.GetConnection ();

    return dbConn.Table<Track>().Where(x => x.Title == title).Count() > 0;
  }

  // Is there a saved track?
  public bool TrackNameExistsAndShared (string title) {
    var dbConn = DataService.GetConnection ();

    return dbConn.Table<Track>().Where(x => x.Title == title && x.Shared == true).Count() > 0;
  }

  // Load a saved track
  public Track LoadTrack(int id) {
    var dbConn = DataService.GetConnection ();
    // Looks up by server Id and fails when no row matches, unlike LoadLocalTrack, which returns
    // null. Samples are attached without resolving loops or packs.
    Track track = dbConn.Table<Track>().Where(x => x.Id == id).First();

    var samples = dbConn.Table<Sample> ().Where (x => x.TrackId == track.LocalId);
    foreach (Sample sample in samples) {
      track.samples.Add (sample);
    }

    return track;
  }

  public Track LoadLocalTrack(int id) {
    var packModel = Camera.main.GetComponent<PackModel>();

    var dbConn = DataService.GetConnection();
    Track track = dbConn.Table<Track>().Where(x => x.LocalId == id).FirstOrDefault();
    if (track == null) return track;
    var samples = dbConn.Table<Sample>().Where(x => x.TrackId == track.LocalId);
    foreach (Sample sample in samples)
    {
      // If a loop or pack lookup fails with a null reference, the error is logged and the sample
      // is still added, with Pack and possibly Loop unset.
      try {
        sample.Loop = packModel.GetLoop(sample.LoopId);
        sample.Pack = packModel.GetPack(sample.Loop.PackId);
      }
      catch (NullReferenceException e) {
        Debug.LogError(e);
      }
      track.samples.Add(sample);
    }

    return track;
  }

  public void DeleteTrack(Track track) {
    var dbConn = DataService.GetConnection ();
    dbConn.RunInTransaction (() => {
      foreach (Sample sample in track.samples) {
        dbConn.Delete (sample);
      }
      dbConn.Delete (track);
    });

    Client.Delete (string.Format("/tracks/{0}", track.Id), (bool success) => {});
  }

  // Load my tracks
  public void LoadMyTracks (Action<System.Collections.Generic.List<Track>> onComplete) {
    Client.Get ("/tracks", (String request, bool success) => {
      if (success)
      {
        // On failure onComplete is never called. On success the local tables are rebuilt from the
        // reply, keeping unsynced tracks, before the update event and the callback.
        TrackResult trackResult = JsonUtility.FromJson<TrackResult>(Client.FixJSON(request));

        resetDatabase ();
        insertTracks (trackResult);
        EventManager.TriggerEvent ("model.tracks.update");

        onComplete (trackResult.Tracks);
      }
    });
  }

  public TableQuery<Track> GetTracksForUser(User user) {
    var dbConn = DataService.GetConnection ();
    return dbConn.Table<Track>().Where (x => x.ArtistId == user.Id);
  }

  public void UpdateArtistName(User user) {
    var dbConn = DataService.GetConnection ();
    var artists = dbConn.Table<Artist>().Where(a => a.Id == user.Id);
    foreach (var artist in artists) {
        artist.DJayName = user.DjayName;
        dbConn.Update(artist);
    }
  }



  // Private

  private void resetDatabase() {
    var dbConn = DataService.GetConnection ();
    // Tracks not yet on the server are kept, with their samples.
    var unsynced = dbConn.Table<Track> ().Where (t => t.Synced == false).ToList ();
    var unsyncedSamples = unsynced.SelectMany (t => dbConn.Table<Sample> ().Where (s => s.TrackId == t.LocalId)).ToList ();
    dbConn.DropTable<Track> ();
    dbConn.DropTable<Sample> ();
    dbConn.CreateTable<Track> ();
    dbConn.CreateTable<Sample> ();
    dbConn.CreateIndex<Track>(t => t.LocalId, true);
    dbConn.CreateIndex<Sample>(s => s.LocalId, true);
    foreach (Track track in unsynced) dbConn.InsertOrReplace (track);
    foreach (Sample sample in unsyncedSamples) dbConn.InsertOrReplace (sample);
  }

  private void insertTracks (TrackResult trackResult) {
    foreach (Track track in trackResult.Tracks) {
      insertTrack (track);
    }
  }

  private void insertTrack (Track track, Track oldTrack = null) {
    var dbConn = DataService.GetConnection ();
    track.Synced = true;

    // Remove any conflicting tracks
    dbConn.RunInTransaction(() =>
    {
      // Any local rows that share the server Id, and their samples, are removed first so the
      // server copy replaces them.
      foreach (Track conflicting in dbConn.Table<Track>().Where(x => x.Id == track.Id))
      {
        foreach (Sample sample in dbConn.Table<Sample>().Where(x => x.TrackId == conflicting.LocalId)) dbConn.Delete(sample);
        dbConn.Delete(conflicting);
      }
      if (oldTrack != null) {
        dbConn.Delete(oldTrack);
        // Reusing the old LocalId keeps the replaced track's local identity, and its samples are
        // rewritten below under that id.
        track.LocalId = oldTrack.LocalId;
      }

      track.ArtistId = track.artist.Id;
      dbConn.InsertOrReplace(track);

      User user = track.artist;
      dbConn.InsertOrReplace(user);

      foreach (Sample existingSample in dbConn.Table<Sample>().Where(x => x.TrackId == track.LocalId))
      {        
        dbConn.Delete(existingSample);
      }
      foreach (Sample sample in track.samples)
      {
        sample.TrackId = track.LocalId.Value;
        dbConn.InsertOrReplace(sample);
      }
    });
  }
}
