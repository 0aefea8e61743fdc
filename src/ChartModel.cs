/*
 * Keeps the three server charts ("latest", "editors", "hot") cached in the ChartHit table and
 * answers queries from it. LoadCharts runs on every "app.wake" event while the component is
 * enabled. After a successful fetch it rebuilds the table and raises "model.charts.update" so that
 * views can query again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SQLite4Unity3d;
using System.Linq;

public class ChartModel : MonoBehaviour
{
    UnityAction appWakeListener;

    public void Awake()
    {
        // The delegate is created once, so OnEnable and OnDisable add and remove the same listener
        // instance.
        appWakeListener = LoadCharts;
    }

    public void OnEnable()
    {
        EventManager.StartListening("app.wake", appWakeListener);
    }

    public void OnDisable()
    {
        EventManager.StopListening("app.wake", appWakeListener);
    }

    public void LoadCharts() {
        Client.Get("/charts", (request, success) =>
        {
            if (success)
            {
                ChartResult chartResult = JsonUtility.FromJson<ChartResult>(request);
                SQLiteConnection dbConn = DataService.GetConnection();
                // The drop, recreate and inserts run in one transaction. An exception partway
                // through rolls back to the previous chart rows instead of leaving the table
                // half-filled.
                dbConn.RunInTransaction(() =>
                {
                    dbConn.DropTable<ChartHit>();
                    dbConn.CreateTable<ChartHit>();
                    dbConn.DeleteAll<Artist>();

                    for (int i = 0; i < chartResult.latest.Count; i++) {
                        ChartHit hit = chartResult.latest[i];
                        // Each hit copies its nested artist's djay_name and Id into its own
                        // fields. It is also tagged with its chart name, which GetChart filters
                        // on.
                        hit.DJayName = hit.artist.djay_name;
                        hit.Chart = "latest";
                        hit.ArtistId = hit.artist.Id;
                        dbConn.Insert(hit);
                    }

                    for (int i = 0; i < chartResult.editors.Count; i++)
                    {
                        ChartHit hit = chartResult.editors[i];
                        hit.DJayName = hit.artist.djay_name;
                        hit.Chart = "editors";
                        hit.ArtistId = hit.artist.Id;
                        dbConn.Insert(hit);
                    }

                    for (int i = 0; i < chartResult.hot.Count; i++)
                    {
                        ChartHit hit = chartResult.hot[i];
                        hit.DJayName = hit.artist.djay_name;
                        hit.Chart = "hot";
                        hit.ArtistId = hit.artist.Id;
                        dbConn.Insert(hit);
                    }
                });
                // Raised after the transaction has finished and only on success. A failed fetch
                // leaves the cached charts as they were and sends no update.
                EventManager.TriggerEvent("model.charts.update");
            }
        });
    }

    public void TrackListen(ChartHit hit) {
        // Listens from logged-out users are neither logged nor sent, and the result of the listen
        // request is ignored.
        if (!Camera.main.GetComponent<UserModel>().IsLoggedIn()) {
            return;
        }

        AnalyticsManager.LogTrackListen(hit.Id);
        Client.Get(string.Format("/tracks/{0}/listen", hit.Id), (request, success) =>
        {
        });
    }

    public void TrackListen(PlayerItem item) {
        // Looks up the hit by HitId in the current cache. If a reload has replaced the table and
        // the hit is gone, the listen is dropped without notice.
        ChartHit hit = DataService.GetConnection().Table<ChartHit>().Where(h => h.Id == item.HitId).FirstOrDefault();
        if (hit != null) {
            TrackListen(hit);
        }
    }

    public ChartHit GetHit(int id) {
        return DataService.GetConnection().Find<ChartHit>(id);
    }

    public TableQuery<ChartHit> GetChart(string type)
    {
        if (type == "editors") {
            // Only the editors chart is sorted, ascending by Featured. The other charts come back
            // in the table's default order.
            return DataService.GetConnection().Table<ChartHit>().Where(c => c.Chart == type).OrderBy(c => c.Featured);
        }
        return DataService.GetConnection().Table<ChartHit>().Where(c => c.Chart == type);
        
    }
}
