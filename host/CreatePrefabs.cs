/*
 * Builds and registers, under Prefabs/ and Images/ paths, the objects the create scene loads:
 * three menu cells, one placed-sample object per bar length, one grid-point object per entry of
 * GridPoints, the visualiser block and two trash-can sprites. Each object gets its scripts and
 * child references first, then goes through Engine.MakeTemplate before registration. CreateScene's
 * Resources.Load calls on these paths therefore need Register to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RemxHost
{
	/// <summary>The create scene's prefabs: menu cells, placed samples, grid points, the visualiser block, the trash can's images.</summary>
	public static class CreatePrefabs
	{
		/// <summary>
		/// Order matters: CreateScene.Build reads these by index into GridManager's seven fields,
		/// with index 0 the plain point and index 6 the start point. Each name is also its prefab
		/// path after Prefabs/.
		/// </summary>
		public static readonly string[] GridPoints = { "GridPoint", "GridPointTop", "GridPointTopLeft", "GridPointLeft", "GridPointBottomLeft", "GridPointBottom", "GridPointStart" };

		public static void Register()
		{
			var loopCell = Ui.Picture(null, "CreateLoopCell");
			loopCell.AddComponent<CreateLoopCell>().Title = Ui.Label(loopCell.transform, "Title");
			Resources.Register("Prefabs/CreateLoopCell", Engine.MakeTemplate(loopCell));

			var sampleCell = Ui.Node(null, "CreateSampleCell");
			sampleCell.AddComponent<LayoutElement>();
			var sampleCellScript = sampleCell.AddComponent<CreateSampleCell>();
			sampleCellScript.Title = Ui.Label(sampleCell.transform, "Title");
			sampleCellScript.SampleArea = Ui.Node(sampleCell.transform, "SampleArea");
			Resources.Register("Prefabs/CreateSampleCell", Engine.MakeTemplate(sampleCell));

			var packCell = Ui.Button(null, "CreatePackCell");
			var cover = Ui.Node(packCell.transform, "Cover");
			cover.AddComponent<RawImage>();
			packCell.AddComponent<CreatePackCell>().Cover = cover;
			Resources.Register("Prefabs/CreatePackCell", Engine.MakeTemplate(packCell));

			// One object per loop length, registered as Prefabs/SpawnedSample2, 4, 8 and 16; the
			// trash-can highlighter on each starts disabled.
			foreach (int bars in new[] { 2, 4, 8, 16 })
			{
				var sample = new GameObject("SpawnedSample" + bars);
				sample.AddComponent<SpawnedSample>();
				sample.AddComponent<TrashCanHighlighter>().enabled = false;
				Ui.World(sample.transform, "LoopName", Vector3.zero).AddComponent<TextMesh>();
				var highlight = Ui.World(sample.transform, "Highlight", Vector3.zero);
				highlight.AddComponent<SpriteRenderer>();
				highlight.AddComponent<HighlightSample>();
				Ui.World(sample.transform, "PackName", Vector3.zero).AddComponent<TextMesh>();
				Resources.Register("Prefabs/SpawnedSample" + bars, Engine.MakeTemplate(sample));
			}

			foreach (string name in GridPoints)
			{
				var point = new GameObject(name);
				point.tag = "GridPoint";
				point.AddComponent<SpriteRenderer>();
				point.AddComponent<GridPoint>();
				Resources.Register("Prefabs/" + name, Engine.MakeTemplate(point));
			}

			var block = new GameObject("VisualiserBlock");
			block.AddComponent<MeshRenderer>();
			Resources.Register("Prefabs/VisualiserBlock", Engine.MakeTemplate(block));

			Resources.Register("Images/TrashOpen", new Sprite());
			Resources.Register("Images/TrashClosed", new Sprite());
		}
	}
}
