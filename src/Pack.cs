/*
 * Pack record stored in SQLite by Id, holding its loops, shop flags, and the local paths and
 * downloads of its cover and banner images. Free packs read images from a per-pack folder under
 * streamingAssetsPath and never download them. Other packs store flat files under
 * persistentDataPath/packs. DownloadCover and DownloadBanner queue files with DownloadManager and
 * save the row through DataService on completion, setting Downloaded and BannerDownloaded
 * respectively.
 */
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Linq;

using SQLite4Unity3d;
using UnityEngine;

[System.Serializable]
public class Pack {
	public int id;
	public string iap;
	public string title;
	public string description;
	public string producer;
	public List<Loop> loops = new List<Loop>();
	public int bpm;
	public bool is_featured;
	public bool is_free;
	public bool on_sale;
	public bool purchased;
	public string genre;
	public string demo;
	public string cover;
	
	[PrimaryKey]
	public int Id {
		get { return id;}
		set { id = value; }
	}
	
	public string IAP {
		get { return iap;}
		set { iap = value; }
	}
	
	public string Title {
		get { return title;}
		set { title = value; }
	}
	
	public string Description {
		get { return description;}
		set { description = value; }
	}
	
	public string Producer {
		get { return producer;}
		set { producer = value; }
	}
	
	public string Genre {
		get { return genre;}
		set { genre = value; }
	}
	
	public int BPM {
		get { return bpm;}
		set { bpm = value; }
	}
	
	public bool IsFeatured {
		get { return is_featured;}
		set { is_featured = value; }
	}
	
	public bool IsPurchased {
		get { return purchased; }
		set { purchased = value; }
	}
	
	/// <summary>
	/// Downloaded is the flag DownloadCover sets and checks; BannerDownloaded plays the same role
	/// for the banner.
	/// </summary>
	public bool Downloaded { get; set; }
	public bool IsDownloading { get; set; }
	public bool BannerDownloaded { get; set; }
	public bool LoopsDownloaded { get; set; }
	
	public bool IsFree {
		get { return is_free; }
		set { is_free = value;}
	}
	
	public bool OnSale {
		get { return on_sale;}
		set { on_sale = value;}
	}
	
	public string Demo {
		get { return demo; }
		set { demo = value; }
	}
	
	public string Cover {
		get { return cover;}
		set { cover = value;}
	}
	
	
	
	public override string ToString ()
	{
		return string.Format ("[Pack: Id={0} Title={1} IAP={2} Purchased={3} Free={4}]", 
		                      this.Id, 
		                      this.Title, 
		                      this.IAP,
		                      this.IsPurchased, 
		                      this.IsFree);
	}

	public string BannerPath() {
		string[] parts;

		// For example, a free pack 7 gives streamingAssetsPath/packs/7/banner.png, and a paid pack
		// 7 gives persistentDataPath/packs/banner7.png.
		if (IsFree) {
			parts = new string[]{Application.streamingAssetsPath, "packs", Id.ToString (), "banner.png"};
		} else {
			string outfile = string.Format ("banner{0}.png", Id);
			parts = new string[]{Application.persistentDataPath, "packs", outfile};
		}
		
		return parts.Aggregate (System.IO.Path.Combine);
	}
	
	public string CoverPath() {
		string[] parts;
		
		if (IsFree) {
			parts = new string[]{Application.streamingAssetsPath, "packs", Id.ToString (), "cover.png"};
		} else {
			// A paid pack 7 gives persistentDataPath/packs/pack7.png.
			string outfile = string.Format ("pack{0}.png", Id);
			parts = new string[]{Application.persistentDataPath, "packs", outfile};
		}
		
		return parts.Aggregate (System.IO.Path.Combine);
	}
	
	public string BannerPathOnDisk() {
		string bannerPath = BannerPath ();
		if(IsFree) {
			return bannerPath;
		}
		return "file://" + bannerPath;
	}
	
	public string CoverPathOnDisk() {
		string coverPath = CoverPath ();
		if (IsFree) {
			return coverPath;
		}
		return "file://" + coverPath;
	}
	
	public string PathForLoop(Loop loop) {
        // Delegates entirely to the loop, which builds the path from its own PackId, not from this
        // pack's Id.
        return loop.PlaybackPath();
	}
	
	public string Path() {
		// This is the same folder Loop uses for loops of packs other than 1, for example
		// persistentDataPath/packs/7.
		string folder = string.Format ("packs/{0}", Id);
		return System.IO.Path.Combine (Application.persistentDataPath, folder);
	}
	
	public void DownloadCover(System.Action callback = null) {
		string downloadPath = CoverPath ();

		// Free covers are bundled, so nothing is fetched and the callback is never called.
		if (IsFree) {
			return;
		}

		// Checked against the flag only; an existing file is not inspected.
		if (Downloaded) {
			return;
		}

		string p = System.IO.Path.GetDirectoryName(downloadPath);
		if(!System.IO.Directory.Exists(p)){
			System.IO.Directory.CreateDirectory(p);
		}
		DownloadManager.QueueFile (Cover, downloadPath, () => {
			Downloaded = true;
			DataService.GetConnection().Update(this);
			if(callback != null) {
				callback();
			}
		});
	}
	
	public void DownloadBanner(System.Action callback = null) {
		string downloadPath = BannerPath ();

		if (IsFree) {
			return;
		}

		if (BannerDownloaded) {
			return;
		}

		string p = System.IO.Path.GetDirectoryName(downloadPath);
		if(!System.IO.Directory.Exists(p)){
			System.IO.Directory.CreateDirectory(p);
		}
		// The banner URL is the cover URL with every occurrence of cover replaced by banner, so
		// .../cover/7.png becomes .../banner/7.png.
		DownloadManager.QueueFile (Cover.Replace ("cover", "banner"), downloadPath, () => {
			BannerDownloaded = true;
			DataService.GetConnection().Update(this);
			if(callback != null) {
				callback();
			}
		});
	}
}

/// <summary>
/// Holds the pack list under data so that Client.FixJSON output can be parsed into it.
/// </summary>
[System.Serializable]
public class PackResult {
	public List<Pack> data = new List<Pack> ();
	
	public List<Pack> Packs {
		get { return data; }
		set { data = value; }
	}
}
