/*
 * Artist row keyed in SQLite by Id, with its name held in djay_name behind DJayName.
 */
using UnityEngine;
using SQLite4Unity3d;

[System.Serializable]
public class Artist {
	public int id;
	public string djay_name;

	[PrimaryKey]
	public int Id {
		get { return id;}
		set { id = value; }
	}
	
	public string DJayName {
		get { return djay_name;}
		set { djay_name = value; }
	}
}
