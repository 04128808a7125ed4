using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests {
	public class TechDemo2Tests : GameTest {
		private readonly ITestOutputHelper output;
		public TechDemo2Tests(ITestOutputHelper output) { this.output = output; }

		private void StartTechDemo2() {
			Start();
			Run("wait 1", "click \"Tech Demo 2\"", "wait 0.5", "press Submit", "wait 1");
		}

		[Fact]
		public void Scratch() {
			StartTechDemo2();
			try {
				foreach (var line in File.ReadAllLines("/work/tmp/td2/cmds.txt")) {
					if (line.StartsWith("eval ")) { output.WriteLine(line + " => " + Eval(line.Substring(5))); continue; }
					Session.Run(line);
				}
			} finally {
				foreach (var e in EngineHost.Exceptions) output.WriteLine(e.ToString());
				foreach (var l in Log) output.WriteLine(l);
			}
		}

		private static string Eval(string what) {
			var p = GameObject.Find("PlayerShip");
			var st = p.GetComponent<LORVEVEX.ShipSystems.Steering>();
			switch (what) {
				case "pos": return p.transform.position + " v=" + p.GetComponent<Rigidbody>().velocity + " fwd=" + p.transform.forward;
				case "warp": return st.warpState?.GetType().Name + " target=" + st.warpTarget?.RadarTarget.name + " ref=" + (st.getReferenceBody() == null ? "-" : st.getReferenceBody().name) + " orbit=" + st.IsInOrbit + " g=" + st.gForce();
				case "known": return string.Join(", ", p.GetComponent<LORVEVEX.ShipSystems.Sensor>().KnownObjects.Select(k => k.RadarTarget.name + ":" + k.CurrentStatus));
				case "direct": return string.Join(", ", p.GetComponent<LORVEVEX.ShipSystems.Sensor>().DirectlyDetectedObjects.Select(k => k.RadarTarget.name + ":" + k.CurrentStatus));
				case "obstacle": { var t = p.GetComponent<LORVEVEX.ShipSystems.Targeting>().Target; var land = st.CalculateWarpLandingPoint(t); return "land=" + land + " min=" + st.MinimalWarpDistance + " " + st.FindObstacleForWarp(land).DebugName + " maxwarp=" + st.warpMaxSpeed; }
				case "toasts": return string.Join(" | ", UnityEngine.Object.FindObjectsOfType<LORVEVEX.ShipHUD.ToastMessage>().Select(t => t.GetComponentsInChildren<UnityEngine.UI.Text>().Select(x => x.text).Aggregate((a, b) => a + "/" + b)));
				case "toggle": st.toggleWarpToTarget(); return "toggled " + st.warpTarget?.RadarTarget.name;
				case "checklist": return string.Join(" | ", Session.Screen().Split('\n').Where(l => l.Contains("Tactical Warp")));
				case "helper": { var h = UnityEngine.Object.FindObjectOfType<LORVEVEX.Utility.OrbitHelper>(); return h == null ? "none" : h.transform.position + " v=" + h.Rigidbody.velocity + " speed=" + st.calcForwardSpeed() + " dist=" + Vector3.Distance(p.transform.position, GameObject.Find("Planet").transform.position); }
				case "stats": return string.Join(" | ", Session.Screen().Split('\n').Where(l => l.Contains("Stats Text")));
				case "screen": return "\n" + Session.Screen();
			}
			if (what.StartsWith("tp ")) { var a = what.Split(' ').Skip(1).Select(float.Parse).ToArray(); p.transform.position = new Vector3(a[0], a[1], a[2]); return "ok"; }
			if (what.StartsWith("target ")) {
				var name = what.Substring(7);
				var ko = p.GetComponent<LORVEVEX.ShipSystems.Sensor>().KnownObjects.First(k => k.RadarTarget.name == name);
				p.GetComponent<LORVEVEX.ShipSystems.Targeting>().Target = ko; return "ok";
			}
			return "?";
		}
	}
}
