/*
 * Places one loop on a track. Line and Position locate it, LoopId and PackId name the loop, and
 * TrackId ties it to a track. SQLite keys rows by the nullable LocalId, so IsNew holds until one
 * is assigned.
 */
using System;
using UnityEngine;
using SQLite4Unity3d;

[System.Serializable]
public class Sample {
	/// <summary>
	/// Excluded from serialization; only the ids below identify the loop and the pack.
	/// </summary>
	[NonSerialized]
	public Loop Loop;
	[NonSerialized]
	public Pack Pack;

	public int id;
	public int line;
	public int position;
	public int loop_id;
	public int pack_id;

	[PrimaryKey][AutoIncrement]
	public int? LocalId {get; set;}
	public int Id {
		get { return id;}
		set { id = value; }
	}
	public int TrackId {get; set;}
	
	public int Line {
		get { return line;}
		set { line = value; }
	}

	public int Position {
		get { return position;}
		set { position = value; }
	}

	public int LoopId {
		get { return loop_id;}
		set { loop_id = value; }
	}

	public int PackId {
		get { return pack_id; }
		set { pack_id = value; }
	}
	
	public Sample () {
		
	}
	
	public Sample(int whichTrack, int whichPosition, int sampleID, int packID) {
		line = whichTrack;
		position = whichPosition;                
		loop_id = sampleID;
		pack_id = packID;
	}
	
	public Sample(int Id, int whichTrack, int whichPosition, int sampleID, int packID) {
		id = Id;
		line = whichTrack;
		position = whichPosition;
		loop_id = sampleID;
		pack_id = packID;
	}
	
	public bool IsNew () {
		return LocalId == null;
	}
	
	public override string ToString() {
		// Reads Loop.Bars and Pack.Id, so both references must be set before calling this.
		return string.Format("[Sample: ID={0} LoopId={1}, PackId={2}, TrackId={3}, Line={4}, Position={5}, NumberOfBeats={6}, Pack={7}]", LocalId, LoopId, PackId, TrackId, Line, Position, Loop.Bars, Pack.Id);
	}
}

[Serializable]
public class SampleSnapshot : Sample {
	public SampleSnapshot() {}

	/// <summary>
	/// Copies only Line, Position and LoopId; PackId, TrackId and the ids keep their defaults.
	/// </summary>
	public SampleSnapshot(Sample sample) {
		Line = sample.Line;
		Position = sample.Position;
		LoopId = sample.LoopId;
	}
}
