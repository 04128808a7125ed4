// The "map" scene (loaded by RootLogic.Start, hidden until the player opens it): MapLogic on the first root object
// and its Canvas on the second, as MapLogic.IsMapEnabled/SetMapEnabled expect. The canvas covers the screen, whose size
// is the scaler's reference resolution; the background, the line renderer and the selection box are anchored at its
// lower left corner, where MapLogic's canvas coordinates start, and stay when a mission's unload clears the canvas.
using LORVEVEX.Map;
using LORVEVEX.Utility;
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
			var size = new Vector2(1920, 1080);
			canvas.Add<CanvasScaler>(new { referenceResolution = size });
			// The backdrop hides the mission's view; index 1 (the background) lies above it, the icons above both.
			var backdrop = Image("Backdrop", canvas.transform);
			backdrop.color = Color.black;
			backdrop.rectTransform.anchorMin = Vector2.zero;
			backdrop.rectTransform.anchorMax = Vector2.one;
			backdrop.rectTransform.sizeDelta = Vector2.zero;
			var background = Image("Map Background", canvas.transform);
			var lines = Ui("Map Lines", canvas.transform);
			lines.AddComponent<Canvas>();
			var line = Prefabs.Get("Map Line", root => root.AddComponent<Image>());
			var selectionBox = Image("Selection Box", canvas.transform);
			foreach (var t in new[] { background.rectTransform, (RectTransform)lines.transform, selectionBox.rectTransform })
				t.anchorMin = t.anchorMax = Vector2.zero;
			var icon = Prefabs.Get("Map Icon", root => { root.AddComponent<Image>(); Text("Label", root.transform); });
			var label = Prefabs.Get("Map Label", root => root.AddComponent<Text>());
			logic.Add<MapLogic>(new {
				canvas, mapBackgroundImage = background, selectionBox,
				mapLineRenderer = lines.Add<MapLineRenderer>(new { imageTemplate = line }),
				temporaryObjectHolder = logic.Add<TemporaryObjectHolder>(),
				dontDeleteThese = new[] { backdrop.transform, background.transform, lines.transform, selectionBox.transform },
				mapIconPrefab = icon, freeLabelPrefab = label,
				bulletSprite = Sprite("bullet"), anomalyIconSprite = Sprite("anomaly"), selectSprite = Sprite("select"),
				moveOrderSprite = Sprite("move order"), attackOrderSprite = Sprite("attack order"),
				escortOrderSprite = Sprite("escort order"), enterOrbitOrderSprite = Sprite("enter orbit order"),
			});
		}
	}
}
