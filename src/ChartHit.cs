/*
 * Holds a chart entry read from the server and the three lists that group entries. ChartHit keeps
 * the server's id in Id, while SQLite keys its rows by the local auto-increment LocalId. Because
 * of that, Id carries no key constraint in the table.
 */
using System.Collections.Generic;

[System.Serializable]
public class ChartHit {
	public int id;
	public string title;
	public float length;
	public string demo;
	public int featured;
	public Artist artist;
	
	[SQLite4Unity3d.PrimaryKey][SQLite4Unity3d.AutoIncrement]
	public int LocalId { get; set; }
	public int Id {
		get { return id;}
		set { id = value; }
	}
	
	public string Title {
		get { return title;}
		set { title = value; }
	}
	
	public float Length {
		get { return length;}
		set { length = value; }
	}

	public string Demo {
		get { return demo;}
		set { demo = value; }
	}

	public int Featured {
		get { return featured;}
		set { featured = value; }
	}
	public string Chart { get; set; }
	public int ArtistId { get; set; }
	public string DJayName { get; set; }
}

[System.Serializable]
public class ChartResult {
	public List<ChartHit> latest = new List<ChartHit>();
	public List<ChartHit> editors = new List<ChartHit>();
	public List<ChartHit> hot = new List<ChartHit>();
}
