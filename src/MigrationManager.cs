/*
 * Brings the local SQLite database up to date when the scene starts. The constructor lists the
 * known migration versions, Start drops those already recorded in the Migration table, and each
 * remaining version runs through reflection as the public static method migrate_<version>, then
 * gets recorded. Home is activated whether or not anything ran, and the loading overlay events
 * wrap only the migration pass. migrate_100 creates the schema, and migrate_105 copies rows from
 * read-only databases into it.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;
using SQLite4Unity3d;

public class MigrationManager : MonoBehaviour
{
    /// <summary>
    /// The order matters: migrate_105 inserts into Pack, Loop, Track and Sample tables that only
    /// migrate_100 creates.
    /// </summary>
    List<string> versions;

    public GameObject Home;

	public MigrationManager () {
        	versions = new List<string>();
		versions.Add("100");
		versions.Add("105");
	}
	
    public void Start() {
        SQLiteConnection dbConn = DataService.GetConnection();
        // The table is created before it is queried, so the query below also works on a first run.
        dbConn.CreateTable<Migration>();

        List<Migration> migrations = dbConn.Query<Migration>("SELECT * FROM Migration");
        
        for ( int i = 0; i < migrations.Count; i++ ) {
            // Removal is by string value; e.g. a single recorded row "100" leaves ["105"] to run.
            versions.Remove(migrations[i].Version);
        }
            
        if ( versions.Count == 0 ) {
            Home.SetActive(true);
            return;
        }


        EventManager.TriggerEvent("loading.show");
        Type obj_class = this.GetType ();
				
        //iterate over the list, executing functions on the object with the right name.
        for (int i = 0; i < versions.Count; i++) {
            try {
                string method_name = String.Format("migrate_{0}", versions[i]);
                // A missing method or a throwing migration lands in the catch, and the loop still
                // moves on to the later versions.
                obj_class.InvokeMember(method_name,
            BindingFlags.Static | BindingFlags.Public | 
            BindingFlags.InvokeMethod,
            null,
            null,
            null);
                // Only a migration that ran through is recorded; a failed one runs again on the next start.
                dbConn.Insert(new Migration(versions[i]));
            } catch(Exception e) {
                Debug.LogError(e);
            }


				}

				Home.SetActive(true);
        EventManager.TriggerEvent("loading.hide");
			
	}

	public static void migrate_100() {
		SQLiteConnection dbConn = DataService.GetConnection();
		// RunInDatabaseLock only holds the connection's lock; unlike RunInTransaction it does not
		// roll back the tables already created if a later call throws.
		dbConn.RunInDatabaseLock(() => {
		  
		  dbConn.CreateTable<Feature>();
		  dbConn.CreateIndex<Feature>(f => f.Type);

		  dbConn.CreateTable<ChartHit>();
		  dbConn.CreateTable<Artist>();
		  dbConn.CreateIndex<ChartHit>(c => c.Chart);
		  dbConn.CreateTable<Pack>();
		  dbConn.CreateTable<Loop>();
		  dbConn.CreateIndex<Pack>(p => p.Id, true);
		  dbConn.CreateIndex<Pack>(p => p.IAP, true);
		  
		  dbConn.CreateIndex<Loop>(l => l.PackId);
		  dbConn.CreateIndex<Loop>(l => l.Downloaded);
		  dbConn.CreateIndex<Loop>(l => l.Type);

		  dbConn.CreateTable<Track>();
		  dbConn.CreateTable<Sample>();
		  dbConn.CreateTable<TrackSnapshot>();
		  dbConn.CreateTable<SampleSnapshot>();
		  dbConn.CreateIndex<Track>(t => t.LocalId, true);
		  dbConn.CreateIndex<Sample>(s => s.TrackId);
		  dbConn.CreateIndex<TrackSnapshot>(t => t.LocalId, true);
		  dbConn.CreateIndex<SampleSnapshot>(t => t.TrackId);
		  
		  dbConn.CreateTable<Achievement>();
			dbConn.CreateTable<User>();
		});
	}
  
  public static void migrate_105() {
    SQLiteConnection dbConn = DataService.GetConnection();
    // GetTableInfo returns the table's columns, so a count above zero means a Profanity table
    // exists on the main connection; only then are rows copied from the default read-only
    // database.
    if ( dbConn.GetTableInfo("Profanity").Count > 0 ) {
      using (SQLiteConnection oldConn = DataService.GetReadOnlyConnection()) {
	  	dbConn.RunInTransaction(() => {
		  dbConn.CreateTable<Profanity>();
		  foreach ( Profanity profanity in oldConn.Table<Profanity>()) {
		  	dbConn.InsertOrReplace(profanity);
		  }
	  	});
	  	oldConn.Close();
      }
    }
	
    // The tables are copied in this order so that Loop rows are present before Sample rows are
    // resolved against the old Loop table.
    using (SQLiteConnection oldConn = DataService.GetReadOnlyConnection("1.0.0")) {
	  	dbConn.RunInTransaction(() => {

		  foreach ( Pack pack in oldConn.Table<Pack>()) {
		  	dbConn.InsertOrReplace(pack);
		  }
		  
		  foreach (Loop loop in oldConn.Table<Loop>()) {
		  	dbConn.InsertOrReplace(loop);
		  }

		  foreach (Track track in oldConn.Table<Track>()) {
		  	dbConn.InsertOrReplace(track);
		  }

		  foreach (Sample sample in oldConn.Table<Sample>()) {
		  	// First throws when a sample's LoopId has no Loop row; that rolls the transaction back
		  	// and leaves 105 unrecorded, so it is retried on the next start.
		  	sample.PackId = oldConn.Table<Loop>().Where(l => l.Id == sample.LoopId).First().PackId;
		  	dbConn.InsertOrReplace(sample);
		  }
	  	});
	  	oldConn.Close();
	}
  }
}
