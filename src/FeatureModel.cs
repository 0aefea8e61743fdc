/*
 * Fetches the feature list from the server and rebuilds the local Feature table from it, carrying
 * over each existing row's Downloaded flag. It then calls DownloadBanner on every feature still
 * marked not downloaded and raises "model.features.update". GetBannersForSection reads back only
 * downloaded features of one type.
 */
using UnityEngine;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using SQLite4Unity3d;

public class FeatureModel : MonoBehaviour
{
	public void LoadFeatures() {
		Client.Get("/features", (request, success) => {
			if (success) {
				FeatureResult featureResult = JsonUtility.FromJson<FeatureResult>(Client.FixJSON(request));
				SQLiteConnection dbConn = DataService.GetConnection();
				dbConn.RunInTransaction(() => {
					foreach (Feature feature in featureResult.Features) {
						// Downloaded flags must be copied onto the incoming rows before DeleteAll
						// below, or every feature would start as not downloaded again.
						Feature obj = dbConn.Table<Feature>().Where(f => f.Id == feature.Id).FirstOrDefault();
						if ( obj != null ) {
							feature.Downloaded = obj.Downloaded;
						}
					}
					dbConn.DeleteAll<Feature>();
					foreach (Feature feature in featureResult.Features) {
						dbConn.Insert(feature);
					}
				});

        

				List<Feature> featuresToDownload = DataService.GetConnection().Query<Feature>("SELECT * FROM Feature WHERE Downloaded = ? ORDER BY Id ASC", false);
				
				foreach ( var banner in featuresToDownload ) {
					banner.DownloadBanner();
				}

				EventManager.TriggerEvent("model.features.update");
			}
		});
	}

	public List<Feature> GetBannersForSection(string section) {
		return DataService.GetConnection().Query<Feature>("SELECT * FROM Feature WHERE type = ? AND Downloaded = ? ORDER BY Id ASC", section, true);
	}
}
