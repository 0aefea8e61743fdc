/*
 * Featured banner row stored in SQLite by Id, whose image is downloaded once to persistent
 * storage. DownloadBanner queues the Banner URL with DownloadManager. When the download completes,
 * the callback sets Downloaded and saves the row through DataService. FeatureResult holds the list
 * under data.
 */
using System.Collections.Generic;

using System;
using System.Security.Cryptography;
using System.IO;

using SQLite4Unity3d;
using UnityEngine;

[System.Serializable]
public class Feature {
	public int id;
	public string banner;
	public string type;
	public string link;
	public string url;

	[PrimaryKey]
	public int Id {
		get { return id;}
		set { id = value; }
	}
	
	public string Banner {
		get { return banner;}
		set { banner = value; }
	}
	
	public string Type {
		get { return type;}
		set { type = value; }
	}
	
	public bool Downloaded { get; set; }
	
	public string Link {
		get { return link;}
		set { link = value; }
	}

	public string URL {
		get { return url;}
		set { url = value; }
	}

	public string BannerPath() {
		// For example, Type promo and Id 4 give persistentDataPath/banners/promo/4.png.
		string bannerPath = string.Format ("banners/{0}/{1}.png", Type, Id);
		return System.IO.Path.Combine (Application.persistentDataPath, bannerPath);
	}
	
	public string BannerPathOnDisk() {
		string bannerPath = BannerPath ();
		return "file://" + bannerPath;
	}

	public void DownloadBanner(System.Action callback = null) {
		string downloadPath = BannerPath ();

		// Relies on the stored flag, not on the file, so a deleted image is not fetched again.
		if (Downloaded) {
			return;
		}

		string p = System.IO.Path.GetDirectoryName(downloadPath);
		// The directory must exist before the download can write the file into it.
		if(!System.IO.Directory.Exists(p)){
			System.IO.Directory.CreateDirectory(p);
		}
		DownloadManager.QueueFile (Banner, downloadPath, () => {
			Downloaded = true;
			DataService.GetConnection().Update(this);
			if(callback != null) {
				callback();
			}
		});
	}
}

[System.Serializable]
public class FeatureResult {
	public List<Feature> data = new List<Feature> ();
	
	public List<Feature> Features {
		get { return data; }
		set { data = value; }
	}
}
