/*
 * Builds and registers, under Prefabs/ paths, the row and cell templates the hub's scripts fill
 * in, plus a twelve-sprite array under Images/Loading. Each template's child labels and pictures
 * go straight into its cell script's fields, and each template passes through Engine.MakeTemplate
 * by way of Add.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The hub's prefabs (chart, slide, pack, pack description, loop and player rows) and the loading sprites.</summary>
	public static class HubPrefabs
	{
		public static void Register()
		{
			// Chart, pack and player rows use Row, so their root carries the Image and Button. The
			// description and loop cells are plain nodes with no button of their own.
			GameObject chart = Row("ChartCell");
			ChartCell chartCell = chart.AddComponent<ChartCell>();
			chartCell.TrackNumber = Ui.Label(chart.transform, "Number", "", false);
			chartCell.Title = Ui.Label(chart.transform, "Title");
			chartCell.Artist = Ui.Label(chart.transform, "Artist");
			chartCell.Time = Ui.Label(chart.transform, "Time");
			Add("Prefabs/ChartCell", chart);

			// The slide's image and button both start disabled; the Slide script gets the button
			// through btn.
			GameObject slide = Ui.Size(Ui.Node(null, "Slide"), 375, 200);
			slide.AddComponent<RawImage>().enabled = false;
			Button link = slide.AddComponent<Button>();
			link.enabled = false;
			slide.AddComponent<Slide>().btn = link;
			Add("Prefabs/Slide", slide);

			GameObject pack = Row("PackCell");
			PackCell packCell = pack.AddComponent<PackCell>();
			packCell.Cover = Ui.Node(pack.transform, "Cover");
			packCell.Cover.AddComponent<RawImage>();
			packCell.Title = Ui.Label(pack.transform, "Title");
			packCell.SaleBadge = Ui.Label(pack.transform, "Sale", "SALE", false);
			Add("Prefabs/PackCell", pack);

			GameObject description = Ui.Node(null, "PackDescriptionCell");
			// The description text sits inside its background picture, and the cell has no script.
			Ui.Label(Ui.Picture(description.transform, "Background").transform, "Text");
			Add("Prefabs/PackDescriptionCell", description);

			GameObject loop = Ui.Node(null, "LoopCell");
			LoopCell loopCell = loop.AddComponent<LoopCell>();
			loopCell.Id = Ui.Label(loop.transform, "Number");
			loopCell.Title = Ui.Label(loop.transform, "Title");
			loopCell.Bars = Ui.Label(loop.transform, "Bars");
			loopCell.TypePanel = Ui.Picture(loop.transform, "TypePanel");
			loopCell.Type = Ui.Label(loopCell.TypePanel.transform, "Type");
			Add("Prefabs/LoopCell", loop);

			GameObject player = Row("PlayerCell");
			PlayerCell playerCell = player.AddComponent<PlayerCell>();
			playerCell.Title = Ui.Label(player.transform, "Title");
			playerCell.Artist = Ui.Label(player.transform, "Artist");
			playerCell.Time = Ui.Label(player.transform, "Time");
			Add("Prefabs/PlayerCell", player);

			// Registered as one array under a single path, not as twelve entries.
			var loading = new Object[12];
			for (int i = 0; i < loading.Length; i++) loading[i] = new Sprite();
			Resources.Register("Images/Loading", loading);
		}

		/// <summary>A tappable row: the button on the prefab's root, as the scripts read it.</summary>
		static GameObject Row(string name)
		{
			GameObject go = Ui.Node(null, name);
			go.AddComponent<Image>();
			go.AddComponent<Button>();
			return go;
		}

		static void Add(string path, GameObject go) { Resources.Register(path, Engine.MakeTemplate(go)); }
	}
}
