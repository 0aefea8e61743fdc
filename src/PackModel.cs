/*
 * Keeps the local Pack and Loop tables in step with the server and drives pack downloads.
 * LoadStorePacks pulls the catalogue, keeps each pack's local flags, replaces its loops, then
 * chains into LoadMyPacks, which marks the packs a logged-in user owns. Login and logout both
 * clear purchase flags and recent-use times through ResetRecentPacks. Each time the component is
 * enabled, it restarts any pack still flagged IsDownloading; the query helpers filter on IsFree,
 * IsPurchased, Downloaded and LastUsed.
 */
using UnityEngine;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Purchasing;
using SQLite4Unity3d;

public class PackModel : MonoBehaviour
{
	/// <summary>
	/// The delegates are kept in fields so StopListening receives the same instances that
	/// StartListening registered.
	/// </summary>
	private UnityEngine.Events.UnityAction userLoggedOutListener;
	private UnityEngine.Events.UnityAction userLoginListener;

	public void Awake()
	{
		// Unity runs Awake before OnEnable, so both listeners exist by the time they are
		// registered.
		this.userLoggedOutListener = new UnityEngine.Events.UnityAction(ResetRecentPacks);
		this.userLoginListener = new UnityEngine.Events.UnityAction(ResetRecentPacks);
	}

  public void OnEnable() {
    EventManager.StartListening("user.login", userLoginListener);
    EventManager.StartListening("user.logout", userLoggedOutListener);
		
		resumeDownloads();
  }

  public void OnDisable() {
    EventManager.StopListening("user.login", userLoginListener);
    EventManager.StopListening("user.logout", userLoggedOutListener);
  }

	public void ResetRecentPacks() {
		SQLiteConnection dbConn = DataService.GetConnection();
		
		// DateTime.MinValue is the value GetRecentLoops treats as never used.
		foreach ( Loop loop in dbConn.Table<Loop>().Where(x => x.LastUsed != System.DateTime.MinValue) ) {
			loop.LastUsed = System.DateTime.MinValue;
			dbConn.Update(loop);
		}

		// GetAllPacks excludes free packs, so only non-free packs lose their IsPurchased flag
		// here.
		foreach ( Pack pack in this.GetAllPacks() ) {
			pack.IsPurchased = false;
			dbConn.Update(pack);
		}

	}


  public void LoadStorePacks(System.Action<bool> onComplete = null) {
		Client.Get("/packs", (request, success) => {
			if (success) {
				PackResult packResult = JsonUtility.FromJson<PackResult>(Client.FixJSON(request));
				SQLiteConnection dbConn = DataService.GetConnection();
				dbConn.RunInTransaction(() => {
				  foreach(Pack pack in packResult.Packs) {
					  // A known pack keeps its purchase and download flags, and its old loops are
					  // deleted so that loops the server no longer lists do not remain.
					  Pack obj = dbConn.Table<Pack>().Where(p => p.Id == pack.Id).FirstOrDefault();
					  if ( obj != null ) {
					  	pack.IsPurchased = obj.IsPurchased;
					  	pack.Downloaded = obj.Downloaded;
					  	pack.IsDownloading = obj.IsDownloading;
					  	pack.LoopsDownloaded = obj.LoopsDownloaded;
					  	pack.BannerDownloaded = obj.BannerDownloaded;
						  foreach ( Loop loop in GetLoopsInPack(pack) ) {
						    dbConn.Delete(loop);
						  }
					  }
						
						foreach ( Loop loop in pack.loops ) {
							loop.PackId = pack.Id;
							// A loop whose file is already on disk is marked downloaded, whatever
							// the server sent.
							if ( loop.FileExists() ) {
						  	loop.Downloaded = true;
						  }
						  dbConn.InsertOrReplace(loop);
						}
					  // The loops came embedded in the pack, so no separate LoadLoopsForPack call
					  // is needed for it.
					  pack.LoopsDownloaded = true;
						dbConn.InsertOrReplace(pack);
				  }
				});

					
				EventManager.TriggerEvent("model.packs.update");
			}

		  // Runs whether or not the catalogue request succeeded, and onComplete receives only
		  // LoadMyPacks' result.
		  this.LoadMyPacks(onComplete);
		});
	}

	public void LoadLoopsForPack(Pack pack, System.Action<bool> onComplete = null) {
		Client.Get(string.Format("/packs/{0}/loops?limit=400", pack.Id.ToString()), (request, success) => {
			if (success) {
				LoopResult loopResult = JsonUtility.FromJson<LoopResult>(Client.FixJSON(request));
				SQLiteConnection dbConn = DataService.GetConnection();
				dbConn.RunInTransaction(() => {
					foreach ( Loop loop in loopResult.Loops) {
						loop.PackId = pack.Id;
						if ( loop.FileExists() ) {
						  loop.Downloaded = true;
						}
					  dbConn.InsertOrReplace(loop);
					}
					pack.LoopsDownloaded = true;
					dbConn.Update(pack);
				});
			} 
			// The callback runs on failure too, with success false.
			if ( onComplete != null) { onComplete(success); }
		});
	}

	public void LoadMyPacks(System.Action<bool> onComplete = null) {
    // With no logged-in user there is nothing to fetch, and the call reports success.
    if ( !Camera.main.GetComponent<UserModel>().IsLoggedIn() ) {
      if ( onComplete != null) { onComplete(true); }
      return;
    }

		Client.Get("/security/account/packs", (request, success) => {
			if (success) {
				PackResult packResult = JsonUtility.FromJson<PackResult>(Client.FixJSON(request));
				SQLiteConnection dbConn = DataService.GetConnection();
				dbConn.RunInTransaction(() => {
				  foreach(Pack pack in packResult.Packs) {
					  Pack obj = dbConn.Table<Pack>().Where(p => p.Id == pack.Id).FirstOrDefault();
					  if ( obj != null ) {
					    // Only packs already in the local table are marked, which is why
					    // LoadStorePacks runs this after storing the catalogue.
					    obj.IsPurchased = true;
						  dbConn.Update(obj);
					  }
				  }
				});
			} 
			if ( onComplete != null) { onComplete(success); }
		});
	}

  public void CompletePurchase(Product product) {
    // The pack is found by its IAP product id; with no match nothing is stored or posted and
    // "loading.hide" is not raised.
    Pack pack = DataService.GetConnection().Table<Pack>().Where(p => p.IAP == product.definition.id).FirstOrDefault();
    if ( pack != null ) {
      pack.IsPurchased = true;
      DataService.GetConnection().Update(pack);
      Purchase payload = new Purchase(product.definition.id, product.receipt);
      // The local purchase flag is already saved, and the post result does not change it.
      Client.Post(string.Format("/packs/purchase"), payload, (request, success) => {
		    EventManager.TriggerEvent("loading.hide");
	    });
    }
  }

	public Loop GetLoop(int Id) {
		return DataService.GetConnection().Table<Loop>().Where(l => l.Id == Id).FirstOrDefault();
	}

	public Pack GetPack(int Id) {
		// First throws when no pack matches, unlike GetLoop, which returns null.
		return DataService.GetConnection().Table<Pack>().Where(p => p.Id == Id).First();
	}

	public TableQuery<Pack> GetAllPacks() {
		return DataService.GetConnection().Table<Pack>().Where(p => p.IsFree == false);
	}

	public TableQuery<Pack> GetNewPacks() {
		return DataService.GetConnection().Table<Pack>().Where(p => p.IsFree == false).OrderByDescending(p => p.Id);
	}

	public TableQuery<Pack> GetSalePacks() {
		return DataService.GetConnection().Table<Pack>().Where(p => p.IsFree == false).Where(p => p.OnSale == true).OrderByDescending(p => p.Id);
	}

	public TableQuery<Pack> GetPacksForUser(User user) {
		return DataService.GetConnection().Table<Pack>().Where(x => x.IsPurchased);
	}

	public TableQuery<Loop> GetLoopsInPack(Pack pack) {
		return DataService.GetConnection().Table<Loop>().Where(x => x.PackId == pack.Id);
	}

	public int CountLoopsInPack(Pack pack) {
		return DataService.GetConnection().Table<Loop>().Where(x => x.PackId == pack.Id).Count();
	}

	public TableQuery<Loop> GetDownloadedLoopsInPack(Pack pack) {
		return DataService.GetConnection().Table<Loop>().Where(x => x.PackId == pack.Id && x.Downloaded == true);
	}

	public List<Pack> GetPacksForType(string type) {
    SQLiteConnection dbConn = DataService.GetConnection();
    
    List<Pack> packs = new List<Pack>();
		// A purchased pack is returned only if it has at least one downloaded loop of the type;
		// e.g. a pack whose downloaded loops are all of other types is left out. The loops it
		// keeps are attached, ordered by Bars.
		foreach(Pack pack in dbConn.Query<Pack>("SELECT * FROM Pack WHERE IsPurchased = ? ORDER BY Id ASC", true) ) {
      List<Loop> loops = dbConn.Query<Loop>("SELECT * FROM Loop WHERE Type = ? AND Downloaded = ? AND PackId = ? ORDER BY Bars ASC", type, true, pack.Id);
      
      if ( loops.Count > 0 ) {
        pack.loops = loops;
        packs.Add(pack);
      }
    }
    return packs;
	}
	
	public TableQuery<Loop> GetRecentLoops() {
		// Returns at most 100 downloaded loops, most recently used first.
		return DataService.GetConnection().Table<Loop>().Where(x => x.Downloaded == true && x.LastUsed != System.DateTime.MinValue).OrderByDescending(x => x.LastUsed).Take(100);
	}

	public void UpdateRecent(Loop loop) {
		loop.LastUsed = System.DateTime.UtcNow;
		DataService.GetConnection().Update(loop);
	}

	public void Save(Pack pack) {
		DataService.GetConnection().Update( pack );
	}

	public void DeletePack(Pack pack, System.Action onComplete = null) {
		SQLiteConnection dbConn = DataService.GetConnection();
    // IsDownloading is cleared in the saved row so resumeDownloads does not restart this pack.
    pack.IsDownloading = false;
    
		dbConn.RunInTransaction(() => {
			dbConn.Update(pack);
			foreach (Loop loop in GetLoopsInPack(pack)) {
				loop.Downloaded = false;
		    dbConn.Update(loop);
		  }
		});

		// The callback still runs when there is no directory; otherwise only the files directly in
		// the directory are deleted, and the directory itself is kept.
		if ( Directory.Exists(pack.Path()) == false ) {
		  if ( onComplete != null ) { onComplete(); }
			return;
		}

		foreach ( var file in Directory.GetFiles(pack.Path()) ) {
    	File.Delete(file);
		} 
		if ( onComplete != null ) { onComplete(); }
	}

	public void DownloadPack(Pack pack) {
		// The directory is created before any loop download starts.
		if ( Directory.Exists(pack.Path()) == false ) {
			Directory.CreateDirectory(pack.Path());
		}
		
    // The saved flag lets resumeDownloads pick this pack up again on a later enable.
    pack.IsDownloading = true;
    DataService.GetConnection().Update(pack);
		
		foreach (Loop loop in GetLoopsInPack(pack)) {
      if ( !loop.Downloaded ) {
        // A file already on disk is marked complete instead of being downloaded again.
        if ( !loop.FileExists() ) {
					loop.Download();
        } else {
          loop.MarkDownloadComplete();
        }
      }
		}
	}

	
	private void resumeDownloads() {
		foreach (Pack pack in DataService.GetConnection().Table<Pack>().Where(x => x.IsDownloading)) {
			DownloadPack(pack);
		}
	}
	
	
	private static void onDownloadComplete(string request, bool success) {
		EventManager.TriggerEvent("loading.hide");
	}

}
