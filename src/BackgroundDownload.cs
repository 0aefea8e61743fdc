/*
 * Describes one queued file download. Two instances are equal when Uri and Path both match,
 * ignoring Callback and Retries, so DownloadManager's Contains check skips duplicates.
 */
using System;
class BackgroundDownload {
	public string Uri;
	public string Path;
	public Action Callback;
	public int Retries = 0;

	public override bool Equals(object obj) {
		if(!(obj is BackgroundDownload)) {
			return false;
		}

		return (obj as BackgroundDownload).Uri == Uri && (obj as BackgroundDownload).Path == Path;
	}

	public override int GetHashCode ()
	{
		int hash = 17;
		hash = hash * 23 + Uri.GetHashCode ();
		hash = hash * 23 + Path.GetHashCode ();
		return hash;
	}
}
