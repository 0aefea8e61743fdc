/*
 * Builds the pack-list and track-list cell templates in code: each gets its cell script, whose
 * fields are filled with newly made child objects and whose buttons call that same script's
 * methods by name. Each template is then registered under a Resources path so the lists can load
 * and copy it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The profile lists' cells: Prefabs/MyPackCell and Prefabs/TrackCell.</summary>
	public static class ProfilePrefabs
	{
		public static void Register()
		{
			GameObject pack = Ui.Size(Ui.Node(null, "MyPackCell"), 375, 72);
			var packCell = pack.AddComponent<MyPackCell>();
			packCell.DetailsPanel = Ui.Node(pack.transform, "DetailsPanel");
			packCell.Cover = Ui.Node(packCell.DetailsPanel.transform, "Cover");
			packCell.Cover.AddComponent<RawImage>();
			packCell.Title = Ui.Label(packCell.DetailsPanel.transform, "Title");
			packCell.DownloadButton = Ui.Button(packCell.DetailsPanel.transform, "DownloadButton", packCell, "DownloadButtonTapped");
			// The download button, the downloading panel and the action sheet all start hidden, so
			// a fresh pack cell shows only its cover and title until the cell script turns them
			// on.
			packCell.DownloadButton.SetActive(false);
			packCell.DownloadingPanel = Ui.Node(packCell.DetailsPanel.transform, "DownloadingPanel", false);
			packCell.ProgressBar = Ui.Node(packCell.DownloadingPanel.transform, "ProgressBar");
			packCell.ProgressBar.AddComponent<Slider>();
			packCell.ProgressText = Ui.Label(packCell.DownloadingPanel.transform, "ProgressText", "0%");
			packCell.ActionSheet = Ui.Node(pack.transform, "ActionSheet", false);
			Ui.Button(packCell.ActionSheet.transform, "DeleteButton", packCell, "DeleteButtonTapped");
			Ui.Button(packCell.ActionSheet.transform, "CloseSheetButton", packCell, "CloseActionSheet");
			Resources.Register("Prefabs/MyPackCell", Engine.MakeTemplate(pack));

			// Unlike the pack cell, the track cell's root is itself a button with no call
			// attached, and its action sheet starts active.
			GameObject track = Ui.Size(Ui.Button(null, "TrackCell"), 375, 72);
			var trackCell = track.AddComponent<TrackCell>();
			trackCell.DetailsPanel = Ui.Node(track.transform, "DetailsPanel");
			trackCell.Title = Ui.Label(trackCell.DetailsPanel.transform, "Title");
			trackCell.ActionButton = Ui.Button(trackCell.DetailsPanel.transform, "ActionButton", trackCell, "ToggleActionSheet");
			trackCell.ActionSheet = Ui.Node(track.transform, "ActionSheet");
			trackCell.EditButton = Ui.Button(trackCell.ActionSheet.transform, "EditButton", trackCell, "EditButtonTapped");
			Ui.Button(trackCell.ActionSheet.transform, "DeleteButton", trackCell, "DeleteButtonTapped");
			Resources.Register("Prefabs/TrackCell", Engine.MakeTemplate(track));
		}
	}
}
