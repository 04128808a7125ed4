// The scene builders: one for each scene that the game loads by name, standing for the editor's scene files.
using LORVEVEX.Common;
using LORVEVEX.ShipHUD;
using Rewired.UI.ControlMapper;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		public static void RegisterAll() {
			EngineHost.RegisterScene("root", Root);
		}

		/// <summary>"root": RootLogic and ControlsGlyphMapper on "Root", the control mapper, the UI sounds.</summary>
		private static void Root() {
			var root = Go("Root");
			var mapper = Go("ControlMapper", root.transform).AddComponent<ControlMapper>();
			root.Add<RootLogic>(new { controlMapper = mapper });
			root.Add<ControlsGlyphMapper>();
			var sounds = Go("UI Sounds");
			Sound("Button Click", sounds.transform);
			Sound("Enemies nearby", sounds.transform);
		}
	}
}
