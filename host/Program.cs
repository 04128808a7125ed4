// The example that does the Unity player's part: builds the scene named on the command line ("root" by default, and beside
// any other), plays its frames and reads input commands, one a line, from standard input.
using System;
using UnityEngine;

namespace Host {
	public static class Program {
		public static int Main(string[] args) {
			EngineHost.Output += Console.WriteLine;
			var session = new Session(args.Length > 0 ? string.Join(" ", args) : "root");
			string line;
			while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null) {
				try {
					session.Run(line);
				} catch (Exception e) {
					Console.WriteLine("! " + e.Message);
				}
			}
			EngineHost.Quit();
			return 0;
		}
	}
}
