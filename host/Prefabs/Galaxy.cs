// The galaxy view's prefabs: the bodies a star builds when the player's token comes near, and the line a scanner
// station draws its range with.
using LORVEVEX.Common;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		public static GameObject GalaxySun => Get("Sun", Body);
		public static GameObject GalaxyPlanet => Get("Planet", Body);
		public static GameObject ScannerRangeLine => Get("Scanner Range Line", root => root.Add<LineRenderer>());

		private static void Body(GameObject root) {
			root.Add<MeshRenderer>();
			root.Add<NamedObject>();
		}
	}
}
