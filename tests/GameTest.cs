using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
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

		protected Session Start(string scene = "root") {
			EngineHost.SeedRandom(1);
			Session = new Session(scene);
			return Session;
		}

		protected void Run(params string[] lines) {
			foreach (var line in lines) Session.Run(line);
		}

		protected bool Logged(string fragment) => Log.Any(l => l.Contains(fragment));

		public void Dispose() {
			EngineHost.Output -= Log.Add;
			EngineHost.Reset();
			if (File.Exists(prefsFile)) File.Delete(prefsFile);
		}
	}
}
