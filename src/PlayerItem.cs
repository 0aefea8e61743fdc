/*
 * Playlist row built from a ChartHit, keyed in SQLite by a nullable auto-increment Id.
 */
using SQLite4Unity3d;
[System.Serializable]
public class PlayerItem {
	public PlayerItem() {
	}

	/// <summary>
	/// Copies the hit's Demo into URL and its Id into HitId; the current argument sets Current.
	/// </summary>
	public PlayerItem(ChartHit hit, bool current = false) {
		TrackTitle = hit.Title;
		DJayName = hit.DJayName;
		URL = hit.Demo;
		Length = hit.Length;
		Current = current;
		HitId = hit.Id;
	}

	[PrimaryKey][AutoIncrement]
	public int? Id { get; set; }
	public bool Current { get; set; }
	public string TrackTitle { get; set; }
	public string DJayName { get; set; }
	public float Length { get; set; }
	public string URL { get; set; }
	public int HitId { get; set; }

	public override string ToString ()
	{
		return string.Format ("[PlayerItem Id={0}, TrackTitle={1}, HitId={2}, Current={3}", Id, TrackTitle, HitId, Current);
	}
}
