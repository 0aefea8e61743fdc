/*
 * Loop record stored in SQLite by Id, plus the path and download of its .ogg file. Files follow
 * packs/{PackId}/{File}.ogg, under streamingAssetsPath for pack 1 and under persistentDataPath
 * otherwise. Download queues the file with DownloadManager. On completion it fires loop.downloaded
 * and then saves Downloaded through DataService.
 */
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;
using System.Linq;
using System;
using System.IO;

[System.Serializable]
public class Loop  {
	public int id;
	public string title;
	public string type;
	public string file;
	public int bars;
	
	
	[PrimaryKey]
	public int Id {
		get { return id;}
		set { id = value; }
	}
	
	public int PackId { get; set; }
	
	public string Title {
		get { return title;}
		set { title = value; }
	}
	
	public bool Downloaded { get; set; }
	
	public string Type {
		get { return type;}
		set { type = value; }
	}
	
	public string File {
		get { return file;}
		set { file = value; }
	}
	
	public int Bars {
		get { return bars;}
		set { bars = value; }
	}
	public DateTime LastUsed {get;set;}

	// Where loop files are served from; the host points this at the server it runs against.
	public static string downloadBaseURL = "https://cdn.loopstudio.example";
	
	public Loop() {
		this.LastUsed = DateTime.MinValue;
	}
	
	public bool IsDownloaded () {
		// Checks the stored flag first and falls back to the file, so a file already on disk
		// counts as downloaded even when the flag is unset.
		if (Downloaded) {
			return true;
		}
		
		return FileExists ();
	}
	
	public bool FileExists() {
		return System.IO.File.Exists (pathToFile ());    
	}
	
	public void Download() {
		// For example, PackId 3 and File kick give {downloadBaseURL}/packs/3/kick.ogg.
		string downloadUrl = string.Format ("{0}/packs/{1}/{2}.ogg", downloadBaseURL, PackId, File);
		DownloadManager.QueueFile (downloadUrl, pathToFile (), delegate {
			EventManager.TriggerEvent ("loop.downloaded");
			MarkDownloadComplete ();
		});
	}
	
	public int CalculateBeats() {
		return Bars;
	}
	
	public void MarkDownloadComplete() {
		this.Downloaded = true;
		DataService
			.GetConnection ()
			.Update (this);
	}
	
	public string PlaybackPath() {
		string path = pathToFile ();
		
		if (PackId != 1) {
			return string.Format ("file://{0}", path);
		} else {
			return path;
		}
	}
	/**
	 * Determines if the sound file is on the disk or bundled with
	 * the application
	 */
	private string pathToFile () {
		string rootDir;
		if (PackId == 1) {
			rootDir = Application.streamingAssetsPath;
		} else {
			rootDir = Application.persistentDataPath;
		}	
		
		string outfile = string.Format ("{0}.ogg", File);
		string[] parts = {rootDir, "packs", PackId.ToString(), outfile};
		// Aggregate folds Path.Combine from left to right, giving for example
		// root/packs/3/kick.ogg.
		return parts.Aggregate (System.IO.Path.Combine);
	}
}

[System.Serializable]
public class LoopResult {
	public List<Loop> data = new List<Loop>();
	
	public List<Loop> Loops {
		get { return data; }
		set { data = value; }
	}
}
