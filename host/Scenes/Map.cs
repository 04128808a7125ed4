// The "map" scene (loaded by RootLogic.Start, hidden until the player opens it): MapLogic on the first root object
// and its Canvas on the second, as MapLogic.IsMapEnabled/SetMapEnabled expect. So far only what MapLogic reads while
// the map is hidden (its icons are made then too); the map's own issue adds its lines, labels and order sprites.
using LORVEVEX.Map;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		[Scene("map")]
		private static void Map() {
			var logic = Go("Map Logic");
			var canvas = Ui("Canvas");
			canvas.AddComponent<Canvas>().enabled = false;
			canvas.Add<CanvasScaler>(new { referenceResolution = new Vector2(1920, 1080) });
			var background = Image("Map Background", canvas.transform);
			var selectionBox = Ui("Selection Box", canvas.transform);
			// Icons of sensor contacts and bullets are made while the map is hidden too.
			var icon = Prefabs.Get("Map Icon", root => { root.AddComponent<Image>(); Text("Label", root.transform); });
			// A mission's unload clears the canvas of all but these.
			logic.Add<MapLogic>(new {
				canvas = canvas, mapBackgroundImage = background, selectionBox = selectionBox,
				dontDeleteThese = new[] { background.transform, selectionBox.transform },
				mapIconPrefab = icon, bulletSprite = Sprite("bullet"), anomalyIconSprite = Sprite("anomaly"),
			});
		}
	}
}
