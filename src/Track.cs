/*
 * Track record with its samples, tags and artist. SQLite keys rows by the nullable auto-increment
 * LocalId, which is kept apart from the server's Id. IsNew is true while LocalId is null.
 * TrackResult holds the list under data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using System.Linq;
using System.Security.Cryptography;

using SQLite4Unity3d;

[System.Serializable]
public class Track {
	public int id;
	public string title;
	public bool shared;
	/// <summary>
	/// authorId has no property of its own; ArtistId is a separate auto-property.
	/// </summary>
	public int authorId;
	public List<Sample> samples = new List<Sample>();
	public string demo;
	public float length;
	public User artist;
	public List<string> tags = new List<string> ();

	[PrimaryKey][AutoIncrement]
	public int? LocalId {
		get;
		set;
	}
	
	public int Id {
		get { return id;}
		set { id = value; }
	}
	public string Title {
		get { return title;}
		set { title = value; }
	}
	public bool Shared {
		get { return shared;}
		set { shared = value; }
	}
	
	public string Demo {
		get { return demo;}
		set { demo = value; }
	}
	
	public float Length {
		get { return length;}
		set { length = value; }
	}
	
	public int ArtistId {
		get; set;
	}

	public bool Synced { get; set; }

	public override string ToString() {
		// Reports the sample count, so samples must not be null.
		return string.Format("[Track: Id={0}, Title={1}, LocalID={2} Samples={3}]", 
		                     Id, 
		                     Title, 
		                     LocalId, 
		                     samples.Count);
	}
	
	public bool IsNew () {
		return LocalId == null;
	}
}

[System.Serializable]
public class TrackResult {
	public List<Track> data = new List<Track> ();

	public List<Track> Tracks {
		get { return data; }
		set { data = value; }
	}
}
