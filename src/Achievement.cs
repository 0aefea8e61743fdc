/*
 * Stores one achievement row in SQLite, keyed by Id. The public fields back the Key, Title,
 * Description and Unlocked properties. EventName, RequiredHits and CurrentHits are auto-properties
 * with no field behind them.
 */
using UnityEngine;
using SQLite4Unity3d;

public class Achievement  {
	public int id;
	public string title;
	public string description;
	public bool unlocked;
	public string key;

	[PrimaryKey]
	public int Id {
		get { return id;}
		set { id = value; }
	}

	public string Key {
		get { return key;}
		set { key = value; }
	}

	public string Title {
		get { return title;}
		set { title = value; }
	}

	public string Description {
		get { return description;}
		set { description = value; }
	}

	public bool Unlocked {
		get { return unlocked;}
		set { unlocked = value; }
	}

	public string EventName { get; set; }
	public int RequiredHits { get; set; }
	public int CurrentHits { get; set; }
}
