/*
 * Opens the app's SQLite database. On first run for the current version, it copies a database file
 * bundled in the app package into persistent storage. The instance property finds the scene's
 * DataService lazily and runs Init when it first finds it, so GetConnection returns the connection
 * that Init opened. GetReadOnlyConnection is static and opens a separate read-only connection to a
 * versioned or default file in the same folder, without touching the singleton.
 */
using UnityEngine;
using System.IO;
using SQLite4Unity3d;

public class DataService : MonoBehaviour {

    private const string defaultDatabaseName = "remx.db";
    /// <summary>
    /// The version is part of the file name, so changing it makes Init treat the versioned file as
    /// missing and copy the bundled database again.
    /// </summary>
    private const string dbVersion = "1.0.5";
    private SQLiteConnection _connection;
    
    //singleton
    private static DataService dataService;

    public static DataService instance {
        get {
            if (!dataService) {
                dataService = FindObjectOfType(typeof(DataService)) as DataService;

                if (!dataService) {
                    Debug.LogError ("There needs to be one active DataService script on a GameObject in your scene.");
                }
                else 
                {
                     dataService.Init(); 
                }
            }

            return dataService;
        }
    }

    public void Init () {
        // For example, version 1.0.5 gives remx-1.0.5.db under persistentDataPath.
        string dbName = string.Format("remx-{0}.db",dbVersion);
        string filePath = string.Format ("{0}/{1}", Application.persistentDataPath, dbName);
        string tmpFilePath = string.Format("{0}/{1}", Application.persistentDataPath, defaultDatabaseName);

        if (!File.Exists(filePath)) {
            // The jar:file URL with "!/assets/" reads from inside the Android package. The empty
            // loop spins until the whole file has loaded, holding the calling frame until then.
            WWW load = new WWW("jar:file://" + Application.dataPath + "!/assets/" + "remx.db" );
            while (!load.isDone) {}
            //move it to a temp location
			File.WriteAllBytes(tmpFilePath, load.bytes);

            //copy it over to a new db
			File.WriteAllBytes(filePath, load.bytes);
        }
        
        // Opens the file read-write. Create would make an empty file if the path were absent, but
        // the copy above has just written it.
        _connection = new SQLiteConnection(filePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
    }

    public static SQLiteConnection GetReadOnlyConnection(string dbVersion = null) {
        string dbName;
        // A null or empty version falls back to remx.db, the unversioned copy that Init writes
        // alongside the versioned one.
        if (!string.IsNullOrEmpty(dbVersion)) {
            dbName = string.Format("remx-{0}.db",dbVersion);
        }
        else {
            dbName = defaultDatabaseName;
        }
        
        string filepath = string.Format ("{0}/{1}", Application.persistentDataPath, dbName);
        
        // Open the database
        return new SQLiteConnection(filepath, SQLiteOpenFlags.ReadOnly, false);
        
    }

    public static SQLiteConnection GetConnection() {
        return instance._connection;
    }

}
