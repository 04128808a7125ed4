using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Host;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.Map;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific.CommandDemo;
using LORVEVEX.ShipHUD;
using LORVEVEX.Utility;
using UnityEngine;
using Xunit;
using Id = LORVEVEX.ScenarioSpecific.CommandDemo.CommandDemoExplorerCommsMessageId;

namespace Tests {
	/// <summary>The command demo: the explorers' visits and lines, their distress, and the player's orders from the map.</summary>
	public class CommandDemoTests : GameTest {
		/// <summary>Every line put into the comms dialog, in order, with the game time it was queued.</summary>
		private readonly List<(float time, string line)> sent = new List<(float, string)>();
		private readonly List<CommsMessage> shown = new List<CommsMessage>();
		private CommsMessage current;

		private void StartCommandDemo() {
			Start();
			EngineHost.SeedRandom(16);
			Run("wait 1", "click \"Command Demo\"", "wait 0.5", "press Submit");
			EngineHost.Updated += Track;
			Run("wait 0.5");
		}

		/// <summary>What the dialog has shown, then what waits in its queue, is everything queued so far.</summary>
		private void Track() {
			var dialog = CommsDialog.Instance;
			if (dialog == null) return;
			var message = (CommsMessage)dialog.Get("currentMessage");
			if (message != null && message != current) shown.Add(message);
			current = message;
			var all = shown.Concat((Queue<CommsMessage>)dialog.Get("messages")).ToList();
			for (int i = sent.Count; i < all.Count; i++) sent.Add((Time.time, all[i].Source + ": " + all[i].Text));
		}

		private List<string> Sent(string who) { Track(); return sent.Where(s => s.line.StartsWith(who + ":")).Select(s => s.line).ToList(); }
		private float TimeSent(string fragment) => sent.First(s => s.line.Contains(fragment)).time;

		private static CommandDemoExplorerShipAI Explorer(string name) =>
			Object.FindObjectsOfType<CommandDemoExplorerShipAI>().Single(a => a.name == name);
		private static RadarTarget[] Raiders => EntityManagers.Instance.radarTargets.All().Where(t => t.name.StartsWith("Raider")).ToArray();
		private static Vector3 At(string place) => Object.FindObjectsOfType<SphereOfInfluence>().Single(s => s.name == place).transform.position;

		/// <summary>Plays until the condition holds (checked every 0.5 s), at most the seconds given.</summary>
		private static void PlayUntil(System.Func<bool> condition, float seconds) {
			for (float t = 0; t < seconds && !condition(); t += 0.5f) EngineHost.Play(0.5f);
			Assert.True(condition(), "not reached in " + seconds + " s");
		}

		/// <summary>A hit that the shields stop.</summary>
		private static void Hit(Damage damage, float amount, RadarTarget attacker) =>
			damage.DealDamage(new DamageContext(amount, 0, damage.transform.position, Vector3.forward, damage.gameObject, attacker, DamageType.SHIELDS, Vector3.zero, false));

		[Fact]
		public void TheExplorersWarpToEachPlaceOrbitItOrStopShortStayTheirTimeWithTheirTimedLinesAndWarpOn() {
			StartCommandDemo();
			var copernicus = Explorer("Copernicus");
			var faraday = Explorer("Faraday");
			float topSpeed = 0, loiterStart = float.NaN;
			bool orbitingWhenLoitering = false;
			EngineHost.Updated += () => {
				topSpeed = Mathf.Max(topSpeed, copernicus.Rigidbody.velocity.magnitude);
				if (copernicus.Get("visitPhase").ToString() != "LOITER" || (int)copernicus.Get("currentVisitIndex") != 0 || !float.IsNaN(loiterStart)) return;
				loiterStart = Time.time;
				orbitingWhenLoitering = copernicus.Steering.IsInOrbit && copernicus.Steering.getReferenceBody().name == "Planet II";
			};
			PlayUntil(() => copernicus.CurrentOrder is EnterOrbitOrder o && o.Target.name == "Planet I", 90);

			// Planet II: warped there, went into orbit, stayed 30 s with a line at 0 s and one at 15 s, then on to Planet I. The
			// survey moves on every 3 s, so each line goes out at the first step at or after its time.
			Assert.True(topSpeed > 1000);
			Assert.True(orbitingWhenLoitering);
			Assert.Equal(new[] {
				"Copernicus: Copernicus here, out of warp. Starting our survey of the system.", "Copernicus: Setting course for Planet II.",
				"Copernicus: Good to have you, Newton.", "Copernicus: In orbit around Planet II. Scanning.",
				"Copernicus: Planet II has an ocean. Of ethanol!", "Copernicus: On to Planet I.",
			}, Sent("Copernicus"));
			Assert.Contains("Newton: Save us a bottle, Copernicus.", Sent("Newton"));
			Assert.InRange(TimeSent("Scanning.") - loiterStart, 3, 3.1f);
			Assert.InRange(TimeSent("ethanol") - loiterStart, 15, 15.1f);
			Assert.InRange(TimeSent("On to Planet I") - loiterStart, 33, 33.1f);

			// Star A can't be orbited: Faraday stops short of it, at its preferred landing distance.
			var toStar = Assert.IsType<MoveOrder>(faraday.CurrentOrder);
			Assert.Equal(4500, Vector3.Distance(toStar.WorldCoordinates, At("Star A")), 0);
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("CommandDemo"));
		}

		[Fact]
		public void UnderAttackTheExplorerCallsForHelpReportsHeavyDamageAndBelowHalfRetreatsHome() {
			StartCommandDemo();
			var copernicus = Explorer("Copernicus");
			var start = new Vector3(250, 20, 150);
			PlayUntil(() => copernicus.Get("visitPhase").ToString() == "LOITER", 45);
			for (int i = 0; i < Raiders.Length; i++) Raiders[i].transform.position = copernicus.transform.position + new Vector3(i * 80, 0, 1200);
			PlayUntil(() => copernicus.Damage.Attackers.Any(), 30);
			Run("wait 1");
			const string help = "Copernicus: Copernicus under attack! Requesting assistance!";
			Assert.Single(Sent("Copernicus"), help);

			// A missile strike through the hull: heavy damage, and below half it gives up the survey for home.
			copernicus.Damage.dealDamageStraightToHp(600);
			Assert.Equal("RETREAT", copernicus.Get("missionPhase").ToString());
			PlayUntil(() => copernicus.CurrentOrder != null, 3.5f);
			Assert.Contains(copernicus.Orders, o => o is MoveOrder m && m.WorldCoordinates == start);
			var lines = Sent("Copernicus");
			Assert.Equal(new[] { help, "Copernicus: We're taking heavy damage!", "Copernicus: Hull breached. Copernicus is pulling out!" }, lines.Skip(lines.IndexOf(help)));
			// It heads home (leaving once there is the rules' test below).
			var distance = Vector3.Distance(start, copernicus.transform.position);
			PlayUntil(() => Vector3.Distance(start, copernicus.transform.position) < distance - 500, 20);
			Assert.Equal("RETREAT", copernicus.Get("missionPhase").ToString());
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("CommandDemo"));
		}

		[Fact]
		public void FromTheMapThePlayerOrdersTheExplorerAndSendsTheFightersToProtectIt() {
			StartCommandDemo();
			var copernicus = Explorer("Copernicus");
			var wings = new[] { "Wing 1", "Wing 2" }.Select(n => EntityManagers.Instance.radarTargets.All().Single(t => t.name == n).GetComponent<ShipAI>()).ToArray();
			var map = Object.FindObjectOfType<MapLogic>();
			var icons = (Dictionary<RadarTarget, MapVehicleRepr>)map.Get("vehicles");
			void Mouse(Vector2 p) => Run(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y));
			Vector2 Icon(Component c) { var r = icons[c.GetComponent<RadarTarget>()].Image.rectTransform; return (r.offsetMin + r.offsetMax) / 2; }
			Vector2 Corner(Component c) => icons[c.GetComponent<RadarTarget>()].Image.rectTransform.offsetMin;
			void Click(int button) => Run($"button {button} down", $"button {button} up");

			Run("press ToggleMap", "mouse 960 540");
			for (int i = 0; i < 8; i++) Run("scroll -1");
			Run("wait 1");
			// The explorer is sent out to a point right of the start: its survey waits while the player's order runs.
			Mouse(Icon(copernicus));
			Click(0);
			Run("mouse 1400 540");
			Click(1);
			var move = Assert.IsType<MoveOrder>(copernicus.CurrentOrder);
			Assert.True(move.WorldCoordinates.x > 1500);
			var distance = Vector3.Distance(copernicus.transform.position, move.WorldCoordinates);
			Run("press ToggleMap", "wait 8");
			Assert.Same(move, copernicus.CurrentOrder);
			Assert.Equal(-1, copernicus.Get("currentVisitIndex"));
			Assert.True(Vector3.Distance(copernicus.transform.position, move.WorldCoordinates) < distance - 100);

			// Raiders close in on it; the fighters, boxed on the map, are told to escort it and take them on.
			for (int i = 0; i < Raiders.Length; i++) Raiders[i].transform.position = move.WorldCoordinates + new Vector3(i * 80, 0, 1500);
			Run("press ToggleMap", "wait 0.5");
			// A ship is boxed by its icon's lower left corner.
			var between = (Corner(wings[0]) + Corner(wings[1])) / 2;
			Mouse(between - new Vector2(20, 8));
			Run("button 0 down");
			Mouse(between + new Vector2(20, 8));
			Run("wait 0.1", "button 0 up");
			Mouse(Icon(copernicus));
			Click(1);
			Run("press ToggleMap");
			foreach (var wing in wings) Assert.Equal("Escort Copernicus", wing.CurrentOrder.DebugName);
			PlayUntil(() => Raiders.Any(r => r.GetComponent<Damage>().InternalHitPointsLostInTotal() > 0), 45);
			Assert.Contains(wings, w => Raiders.Contains(w.Targeting.Target?.RadarTarget));
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("CommandDemo") || e.StackTrace.Contains("MapLogic"));
		}

		private static readonly MethodInfo send = typeof(CommandDemoExplorerShipAI).GetMethod("SendMessage", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Id) }, null);

		/// <summary>The lines one conversation puts into the dialog, sent now by the explorer.</summary>
		private List<string> Say(CommandDemoExplorerShipAI explorer, Id id) {
			Track();
			int before = sent.Count;
			send.Invoke(explorer, new object[] { id });
			Track();
			return sent.Skip(before).Select(s => s.line).ToList();
		}

		[Fact]
		public void AConversationKeepsOnlyTheSpeakersAtHandByItsTypeAndTheSenderAlwaysSpeaks() {
			StartCommandDemo();
			// The map has been open: its icons carry the explorers' names.
			Run("press ToggleMap", "wait 0.5", "press ToggleMap", "wait 5");
			var (copernicus, faraday, newton) = (Explorer("Copernicus"), Explorer("Faraday"), Explorer("Newton"));
			string ocean = "Copernicus: Planet II has an ocean. Of ethanol!", bottle = "Newton: Save us a bottle, Copernicus.";
			string onStation = "Faraday: Faraday on station.", welcome = "Newton: Welcome, Faraday. Newton is on its way too.";
			Assert.Equal(new[] { ocean, bottle }, Say(copernicus, Id.COPERNICUS_FOUND_ETHANOL_OCEAN));
			Assert.Equal(new[] { onStation, welcome }, Say(faraday, Id.FARADAY_ARRIVED));

			// An explorer under fire (not yet listening to its own hits here) is in distress and drops out of others' talk...
			Hit(newton.Damage, 1, Raiders[0]);
			Hit(faraday.Damage, 1, Raiders[0]);
			Assert.True(newton.IsInDistress);
			Assert.Equal(new[] { ocean }, Say(copernicus, Id.COPERNICUS_FOUND_ETHANOL_OCEAN));     // stops at the first missing
			Assert.Equal(new[] { onStation }, Say(faraday, Id.FARADAY_ARRIVED));                     // filters the missing out
			Assert.Empty(Say(copernicus, Id.COPERNICUS_PLANETIVA_IS_FALLING_APART));                // all must be there
			// ...but its own lines go out: its calls for help, and the talk it starts.
			Assert.Equal(new[] { "Newton: Newton under attack! Requesting assistance!" }, Say(newton, Id.NEWTON_UNDER_ATTACK));
			Assert.Equal(new[] { "Copernicus: Whose mine?", "Newton: No markings. Someone left in a hurry." }, Say(newton, Id.NEWTON_ABANDONED_MINE_FOLLOWUP));

			// Five seconds after the last hit the distress is over; a departed explorer is missing too.
			Run("wait 6");
			Assert.False(newton.IsInDistress);
			Assert.Equal(new[] { ocean, bottle }, Say(copernicus, Id.COPERNICUS_FOUND_ETHANOL_OCEAN));
			newton.gameObject.SetActive(false);
			Assert.Equal(new[] { ocean }, Say(copernicus, Id.COPERNICUS_FOUND_ETHANOL_OCEAN));
			// NO_MESSAGE says nothing; an id that the explorer's holder lacks is an error.
			Assert.Empty(Say(copernicus, Id.NO_MESSAGE));
			Assert.Empty(Say(faraday, Id.COPERNICUS_ARRIVED));
			Assert.True(Logged("Missing message: COPERNICUS_ARRIVED"));
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("CommandDemo"));
		}

		[Fact]
		public void HitsCallForHelpOnceEvery30SecondsHullDamageIsReportedOnceAndBelowHalfTheExplorerRetreatsAndLeavesFromHome() {
			StartCommandDemo();
			var copernicus = Explorer("Copernicus");
			var raider = Raiders[0];
			PlayUntil(() => Sent("Copernicus").Any(), 10);
			List<string> Lines() => Sent("Copernicus").Skip(1).ToList();
			const string help = "Copernicus: Copernicus under attack! Requesting assistance!", heavy = "Copernicus: We're taking heavy damage!";

			// Shields only: a call for help, no damage report.
			Hit(copernicus.Damage, 10, raider);
			Assert.Equal(new[] { help }, Lines());
			// The first hit through to the hull is reported, once; within 30 s no new call for help.
			Run("wait 10");
			copernicus.Damage.dealDamageStraightToHp(100);
			Run("wait 2");
			copernicus.Damage.dealDamageStraightToHp(50);
			Assert.Equal(new[] { help, heavy }, Lines());
			// Under fire nothing of the survey advances; 30 s after the first call, the next hit calls again.
			Run("wait 16");
			Assert.Equal(-1, copernicus.Get("currentVisitIndex"));
			Run("wait 2.5");
			Hit(copernicus.Damage, 10, raider);
			Assert.Equal(new[] { help, heavy, help }, Lines());

			// Below half hp it retreats: its orders are dropped, it says so once and, already home, leaves.
			copernicus.AddOrder(new MoveOrder(copernicus, new Vector3(5000, 0, 0)));
			copernicus.Damage.dealDamageStraightToHp(400);
			Assert.Equal("RETREAT", copernicus.Get("missionPhase").ToString());
			Assert.Null(copernicus.CurrentOrder);
			Run("wait 3.5");
			Assert.Equal(new[] { help, heavy, help, "Copernicus: Hull breached. Copernicus is pulling out!" }, Lines());
			Assert.False(copernicus.gameObject.activeSelf);
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("CommandDemo"));
		}
	}
}
