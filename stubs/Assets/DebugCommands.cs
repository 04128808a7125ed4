// Stand-in for the device console's DebugCommands: a registered command runs when the host types
// `console NAME ARGS`; as in the console, its handler gets the typed words with the command's name first.
using System;
using System.Linq;
using UnityEngine;

public class DebugCommands {
	public static DebugCommands Instance { get; } = new DebugCommands();

	public void AddCommand(string name, Action<string[]> handler, string description, string usage) =>
		EngineHost.ConsoleCommands[name] = args => handler(new[] { name }.Concat(args).ToArray());
}
