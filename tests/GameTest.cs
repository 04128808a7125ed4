using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
	/// <summary>Starts the program as the host does, with a PlayerPrefs file of the test's own and its output kept.</summary>
	public abstract class GameTest : IDisposable {
		protected readonly List<string> Log = new List<string>();
		private readonly string prefsFile = Path.Combine(Path.GetTempPath(), "lorvevex-test-" + Guid.NewGuid() + ".txt");
		protected Session Session;

		protected GameTest() {
			EngineHost.PlayerPrefsPath = prefsFile;
			EngineHost.Output += Log.Add;
		}

		protected Session Start(string scene = "root", int seed = 1) {
			EngineHost.SeedRandom(seed);
			Session = new Session(scene);
			return Session;
		}

		protected void Run(params string[] lines) {
			foreach (var line in lines) Session.Run(line);
		}

		/// <summary>From the welcome menu through the sandbox button and its loading scene: the fitting dialog is open.</summary>
		protected void EnterSandbox() => Run("click Sandbox", "wait 0.5", "press Submit", "wait 1");

		/// <summary>Drags a vendor's ship into the fleet, as the fleet tab's drag handlers do.</summary>
		protected static void BuyShip(string prefabName) {
			var fleet = UnityEngine.Object.FindObjectOfType<FleetTabLogic>();
			var icon = UnityEngine.Object.FindObjectsOfType<VendorShipIcon>().First(i => i.SoldGood.Prefab.name == prefabName);
			fleet.OnVendorShipDragBegin(icon);
			fleet.OnVendorShipDragEnd(icon);
		}

		protected bool Logged(string fragment) => Log.Any(l => l.Contains(fragment));

		public void Dispose() {
			EngineHost.Output -= Log.Add;
			EngineHost.Reset();
			if (File.Exists(prefsFile)) File.Delete(prefsFile);
		}
	}
}
