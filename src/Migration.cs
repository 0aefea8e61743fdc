/*
 * Holds one Version string, set by the one-argument constructor.
 */
using System;

[System.Serializable]
public class Migration {
	public Migration() {
	}

	public Migration(string version) {
		Version = version;
	}
	public String Version { get; set; }
}
