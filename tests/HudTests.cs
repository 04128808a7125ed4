/*
 * Tests of the combat HUD, each driving a fresh game session with scripted input strings through
 * Run and checking the result. Most checks read Session.Screen(), a text dump of the UI with one
 * element per line, and match fragments of it. Private Unity fields read by reflection expose an
 * animator's state name and a graphic's render alpha. StartCombat leads from the welcome menu into
 * a fight. Until polls game time in 0.1 s steps, so waits stay short when the condition comes
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.SystemMessages;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
	public class HudTests : GameTest {
		/// <summary>
		/// Reads the non-public "state" field of an Animator; State and the tips test cast it to a
		/// string such as "Shown" or "Hidden".
		/// </summary>
		private static readonly FieldInfo animatorState = typeof(Animator).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance);
		/// <summary>
		/// Multiplied into the colour's alpha by Alpha, so a fully opaque text whose renderAlpha is
		/// 0 still reads as invisible (1 × 0 = 0).
		/// </summary>
		private static readonly FieldInfo renderAlpha = typeof(Graphic).GetField("renderAlpha", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// Re-fetched on every read, so each Count or Shown sees the screen as it is after the
		/// latest Run.
		/// </summary>
		private static string[] Screen => Session.Screen().Split('\n');
		/// <summary>
		/// Counts lines, not occurrences, so one clone per line gives the number of clones, e.g.
		/// the four bracket lines once a target is picked.
		/// </summary>
		private static int Count(string fragment) => Screen.Count(l => l.Contains(fragment));
		private static bool Shown(string fragment) => Count(fragment) > 0;
		private static string State(string path) => (string)animatorState.GetValue(Session.Find(path).GetComponent<Animator>());
		/// <summary>
		/// Effective opacity: a toast with colour alpha 1 and renderAlpha 0.5 gives 0.5.
		/// </summary>
		private static float Alpha(Graphic g) => g.color.a * (float)renderAlpha.GetValue(g);
		private static GameObject Player => GameObject.Find("PlayerShip");
		private static GameObject Opponent => GameObject.Find("OpponentShip");
		private static Transform Hud => EntityManagers.Instance.Canvas.transform;
		/// <summary>
		/// Looks only at direct children of the canvas root, matching by name prefix, so nested
		/// elements are not returned.
		/// </summary>
		private static List<Image> OnCanvas(string prefix) =>
			Hud.Cast<Transform>().Where(t => t.name.StartsWith(prefix)).Select(t => t.GetComponent<Image>()).ToList();
		/// <summary>
		/// One Image per contact under the radar clone; a test that expects a single contact uses
		/// Assert.Single on this list.
		/// </summary>
		private static List<Image> Blips => Hud.Find("HUD Bottom Right/Radar(Clone)").Cast<Transform>().Select(t => t.GetComponent<Image>()).ToList();
		/// <summary>
		/// Empty entries are dropped, so after the options reset the list compares equal to an
		/// empty array.
		/// </summary>
		private static string[] SeenTips => MelvoVexSettings.SeenContextualTips.Where(s => s != "").ToArray();

		/// <summary>From the welcome menu into the sandbox's fitting dialog, then into combat (with an enemy fighter bought
		/// for the opponent's fleet if asked).</summary>
		private void StartCombat(bool enemyFighter = false) {
			Start();
			// A fixed seed makes the random draws repeat from run to run, which the timed waits in
			// the tests rely on.
			EngineHost.SeedRandom(1);
			Run("wait 1");
			EnterSandbox();
			// The short waits let the vendor page and the purchase settle before the next click.
			if (enemyFighter) {
				Run("click \"Next vendor\"", "wait 0.2");
				BuyShip("Fighter");
				Run("wait 0.3");
			}
			Run("click \"Start combat\"", "wait 0.5");
		}

		private bool Until(Func<bool> condition, float seconds) {
			// At most about seconds / 0.1 waits of 0.1 s; the loop stops as soon as the condition
			// holds, and the result is the condition checked once more after the last wait.
			for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
			return condition();
		}

		/// <summary>
		/// Damage lands 50 units ahead of the ship along its forward axis, travels back along
		/// -forward, and is credited to the player's radar target; with SHIELDS_THEN_HULL, a hit of
		/// 300 first lowers the shield bars.
		/// </summary>
		private static void Hit(GameObject ship, float amount) =>
			ship.GetComponent<Damage>().DealDamage(new DamageContext(amount, 0, ship.transform.position + ship.transform.forward * 50, -ship.transform.forward,
				ship, Player.GetComponent<RadarTarget>(), DamageType.SHIELDS_THEN_HULL, Vector3.zero, false));

		[Fact]
		public void TargetingDrawsBracketsLockRingSubsystemMarkerLeadMarkerArrowsAndAimDots() {
			StartCombat();
			// Before any target is chosen, the two aim dots are yellow (r 1, g 1, b 0) and no
			// bracket is drawn.
			var dots = OnCanvas("laser dot for ");
			Assert.Equal(2, dots.Count);
			Assert.All(dots, d => Assert.Equal((1f, 1f, 0f), (d.color.r, d.color.g, d.color.b)));
			Assert.False(Shown("Target Bracket"));

			// Choosing a target and a subsystem draws four bracket clones, a lock ring at fill 0
			// and the subsystem marker; the target line names a turret.
			Run("press NextTarget", "press NextSubsystem", "wait 0.2");
			Assert.Equal(4, Count("Canvas/Target Bracket(Clone) "));
			Assert.True(Shown("Canvas/Missile Lock(Clone) fill 0"));
			Assert.True(Shown("Canvas/Subsystem Marker(Clone) "));
			Assert.True(Shown("Target: OpponentShip") && Shown("(Turret"));
			Run("axis Throttle 1");
			// The lead marker needs the ships to close in, so the throttle is opened and the test
			// waits up to 10 s.
			Assert.True(Until(() => Shown("Canvas/Lead Marker(Clone) "), 10));
			Assert.Equal("Lead", OnCanvas("Lead Marker").Single().sprite.name);

			// Yawing for 2 s turns the target off screen; three arrow clones then point at it, and
			// the lock ring is gone.
			Run("axis Throttle 0", "axis Yaw 1", "wait 2", "axis Yaw 0", "wait 0.1");
			Assert.Equal(3, Count("Canvas/Target Arrow(Clone) "));
			Assert.False(Shown("Canvas/Missile Lock(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheLeadMarkerSitsOnTheScreenPointWhereTheGunsMustAim() {
			StartCombat();
			Run("press NextTarget", "axis Throttle 1");
			Assert.True(Until(() => Shown("Canvas/Lead Marker(Clone) "), 10));
			// The root canvas covers the screen, its lower left corner at pixel (0, 0).
			var marker = (RectTransform)Hud.Find("Lead Marker(Clone)");
			// The expected spot is the guns' predicted target position, projected by the ship
			// camera into screen pixels, where it should lie within half a pixel of the marker's
			// centre.
			var aim = Player.GetComponent<Steering>().MyGuns.OrDefault.CalculateAimingPoint(Opponent.transform);
			var expected = EntityManagers.Instance.starshipCameraControl.Camera.WorldToScreenPoint(aim.targetPredictedPosition);
			Assert.InRange(Vector2.Distance(expected, marker.TransformPoint(marker.rect.center)), 0, 0.5f);
		}

		[Fact]
		public void BracketsEncloseTheTargetsColliderAndAimDotsTurnRedWhileTheGunsCool() {
			StartCombat();
			Run("press NextTarget", "axis Throttle 1");
			var camera = EntityManagers.Instance.starshipCameraControl.Camera;
			// Waits until the ships are under 900 units apart, so the brackets span a measurable
			// part of the view.
			Assert.True(Until(() => Vector3.Distance(Player.transform.position, Opponent.transform.position) < 900, 15));
			var bounds = Opponent.GetComponentInChildren<Collider>().bounds;
			// The eight corners of the collider's bounds are projected to viewport space; the
			// leftmost x and the topmost y must match the brackets' anchors to two decimals.
			var corners = new[] { -1f, 1f }.SelectMany(x => new[] { -1f, 1f }.SelectMany(y => new[] { -1f, 1f }.Select(z =>
				camera.WorldToViewportPoint(bounds.center + new Vector3(bounds.extents.x * x, bounds.extents.y * y, bounds.extents.z * z))))).ToList();
			var anchors = Hud.Cast<Transform>().Where(t => t.name == "Target Bracket(Clone)").Select(t => ((RectTransform)t).anchorMin).ToList();
			Assert.Equal(corners.Min(p => p.x), anchors.Min(a => a.x), 2);
			Assert.Equal(corners.Max(p => p.y), anchors.Max(a => a.y), 2);

			// Brief fire makes at least one dot red (r 1, g 0).
			Run("axis Throttle 0", "hold FireGuns 0.1");
			Assert.Contains(OnCanvas("laser dot for "), d => (d.color.r, d.color.g) == (1f, 0f));
		}

		[Fact]
		public void TheRadarShowsEachContactByRaceAndSoundsOnceWhenEnemiesAppear() {
			Start();
			var sound = GameObject.Find("UI Sounds/Enemies nearby").GetComponent<AudioSource>();
			// In the fitting dialog before combat, the single contact is not hostile, so its blip
			// is not red and the warning sound stays silent.
			Run("wait 1", "click Sandbox", "wait 0.5", "press Submit", "wait 1.5");
			var blip = Assert.Single(Blips);
			Assert.NotEqual(Color.red, blip.color);
			Assert.False(sound.isPlaying);

			// Once combat starts, the opponent's blip turns red at scale 1 and the sound plays
			// once.
			Run("click \"Start combat\"", "wait 0.3");
			blip = Assert.Single(Blips);
			Assert.Equal(Color.red, blip.color);
			Assert.Equal(1f, blip.transform.localScale.x);
			Assert.True(sound.isPlaying);
			// Targeting the contact grows its blip to 1.66 and the sound has ended.
			Run("press NextTarget", "wait 1.5");
			Assert.Equal(1.66f, blip.transform.localScale.x, 2);
			Assert.False(sound.isPlaying);
		}

		[Fact]
		public void ContactsNeverDetectedGetNoBlipAndLostOnesStayAtTheirLastKnownPosition() {
			StartCombat();
			// A pirate 90000 units ahead is never detected, so the radar still shows only the
			// opponent's blip.
			var far = Prefabs.PlaceShip(Prefabs.Fighter, "Far pirate", Race.PIRATES, new Vector3(0, 0, 90000));
			Run("wait 1.1");
			Assert.Single(Blips);
			var known = Player.GetComponent<Sensor>().KnownObjects.Single(k => k.RadarTarget.gameObject == far);
			Assert.Equal(DetectionStatus.NotDetected, known.CurrentStatus);

			// Moving the opponent a million units behind loses it; it keeps a ghost position, and
			// its blip anchor no longer follows its real position.
			Opponent.transform.position = Player.transform.position + new Vector3(0, 0, -1e6f);
			Run("wait 1.1");
			var blip = Assert.Single(Blips);
			var lost = Player.GetComponent<Sensor>().KnownObjects.Single(k => k.RadarTarget.gameObject == Opponent);
			Assert.Equal(DetectionStatus.NotDetected, lost.CurrentStatus);
			Assert.True(lost.GhostPosition.HasValue);
			var anchor = blip.rectTransform.anchorMin;
			Opponent.transform.position += new Vector3(1e5f, 0, 0);
			Run("wait 0.5");
			Assert.Equal(anchor, Assert.Single(Blips).rectTransform.anchorMin);
		}

		[Fact]
		public void ShipWidgetsShowDamageStatsMissilesPowerSituationCreditsAndVendor() {
			StartCombat();
			const string own = "HUD Bottom Left/Vehicle Image(Clone)/Image/", target = "HUD Bottom Right/Vehicle Image(Clone)/Image/";
			// Four lines match the front shield segments and the front armour is full; no left
			// armour line is shown for the player's own ship.
			Assert.Equal(4, Count(own + "Shield Bar Front"));
			Assert.True(Shown(own + "Armor Front fill 1"));
			Assert.False(Shown(own + "Armor Left"));
			Assert.True(Shown("Stats Text(Clone): Speed:    0"));
			var guns = Player.GetComponentInChildren<LORVEVEX.ShipSystems.Weapons.Guns>();
			Assert.True(Shown("Stats Text(Clone): Firing mode: " + guns.CurrentSequencerLabel));
			foreach (var missile in guns.MissileBay.ItemManifest)
				Assert.True(Shown($"{missile.Key}/count: {missile.Value}") && Shown($"{missile.Key}/name: {missile.Key.Label}"));
			Assert.True(Shown("Decoys/count: 10"));
			foreach (var bar in new[] { "Main", "Capacitor", "Warp" }) Assert.True(Shown("Power Meter/Power Bar(Clone)/Label: " + bar));
			Assert.True(Shown("Power Meter/Power Meter Fuel Bar Template(Clone) fill 1"));
			Assert.Equal(1, Count("Situation Monitor/Foes/Grid/Situation Image(Clone) "));
			Assert.Equal("Shown", State("Canvas/Vendor Icon"));
			// Credits use thousands separators, e.g. 1000 shows as "1,000cr."; no change line is
			// shown until credits change.
			Assert.True(Shown("text Canvas/Credits: Credits: 1,000cr."));
			Assert.False(Shown("Credits/Change"));

			// All inputs are sent before a single 1 s wait, so every widget is checked after the
			// same update.
			Run("press NextTarget", "press GunFiringMode", "press NextMissile", "press Decoys", "axis Throttle 1", "wait 1");
			Assert.True(Shown("Target: OpponentShip"));
			Assert.True(Shown("Firing mode: " + guns.CurrentSequencerLabel));
			Assert.True(Shown("/name: >" + guns.MissileToFire.Label) && Shown("Decoys/count: 9"));
			Assert.True(Shown("Situation Image(Clone)/Targeted "));
			Assert.Equal(4, Count(target + "Shield Bar Front"));
			Assert.True(Shown(target + "Armor Left fill 1"));
			Hit(Opponent, 300);
			Run("wait 0.1");
			// After 300 damage at least one of the target's four front shield bars is gone; the
			// fuel bar is also no longer at fill 1 after the thrust.
			Assert.InRange(Count(target + "Shield Bar Front"), 0, 3);
			Assert.False(Shown("Power Meter/Power Meter Fuel Bar Template(Clone) fill 1"));

			// Adding 250 shows "+250cr." in green, and it clears within 5 s.
			Player.GetComponent<CreditsHolder>().Credits += 250;
			Run("wait 0.1");
			Assert.True(Shown("text Canvas/Credits: Credits: 1,250cr."));
			Assert.True(Shown("Credits/Change: <color=green>+250cr.</color>"));
			Run("wait 5");
			Assert.False(Shown("Credits/Change"));

			// A lethal hit marks the situation image Destroyed; 5 s later the image is removed.
			Hit(Opponent, 1e6f);
			Run("wait 0.5");
			Assert.True(Shown("Situation Image(Clone)/Destroyed "));
			Run("wait 5");
			Assert.False(Shown("Situation Image(Clone)"));
		}

		[Fact]
		public void AnIncomingMissileRaisesABlinkingWarningAndAYellowBlip() {
			StartCombat(enemyFighter: true);
			// The enemy fighter launches a missile at some point, so the test allows up to 60 s.
			Assert.True(Until(() => Shown("Warnings/template(Clone)/Text: Missile"), 60));
			Run("wait 0.04");
			Assert.NotEmpty(EntityManagers.Instance.Alerts.For(Player.transform));
			Assert.Contains(Blips, b => b.color == Color.yellow);
			var text = GameObject.Find("Warnings/template(Clone)/Text").GetComponent<Text>();
			var before = text.color;
			// Three colour samples 0.06 s apart must differ at least once, whichever phase the
			// blink is in.
			Run("wait 0.06");
			var between = text.color;
			Run("wait 0.06");
			Assert.True(before != between || between != text.color); // a swap within 0.12 s, whatever its phase

			Assert.True(Until(() => !EntityManagers.Instance.Alerts.For(Player.transform).Any(), 20));
			Run("wait 0.1");
			Assert.False(Shown("Warnings/template(Clone)"));
			// The blip lasts as long as the missile itself.
			Assert.True(Until(() => !Blips.Any(b => b.color == Color.yellow), 12));
		}

		[Fact]
		public void AlertsForOtherShipsAreIgnoredWhileThereIsNoPlayerShip() {
			StartCombat();
			// With the player ship inactive, registering and removing an alert for the opponent
			// must raise no exception.
			Player.SetActive(false);
			Run("wait 0.1");
			var alert = new Alert { id = AlertID.MISSILE, recipient = Opponent.transform, owner = Opponent.transform, timeToReact = 1 };
			EntityManagers.Instance.Alerts.Register(alert);
			EntityManagers.Instance.Alerts.Unregister(alert);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TechDemo2ShowsItsToastSystemMessagesAndTheCrewsRadioMessagesInTurn() {
			Start();
			EngineHost.SeedRandom(1);
			Run("wait 1", "click \"Tech Demo 2\"", "wait 0.5", "press Submit", "wait 1.5");
			var toast = UnityEngine.Object.FindObjectOfType<ToastMessage>().transform.Find("Big text").GetComponent<Text>();
			Assert.Equal(("Find the pirate base", 1f), (toast.text, Alpha(toast)));
			Run("press ToggleMusic");
			Assert.True(Shown("System Messages/Message(Clone)/Text: Music off"));
			var targeting = Player.GetComponent<Targeting>();
			// Cycles at most ten targets; a null target keeps the loop going, since null is never
			// equal to "Asteroid field".
			for (int i = 0; i < 10 && targeting.Target?.RadarTarget.name != "Asteroid field"; i++) Run("press NextTarget");
			Run("press WarpToTarget");

			// Warping to the field starts the crew's radio chatter within 40 s; by then the
			// earlier system message has expired.
			Assert.True(Until(() => State("Canvas/Comms") == "Shown", 40));
			Assert.False(Shown("Text: Music off"));
			var message = GameObject.Find("Comms/Scroll/Message").GetComponent<Text>();
			var first = message.text;
			Assert.True(Shown("Comms/Source: Science officer"));
			Assert.True(Until(() => message.text != first, 8));
			Assert.True(Until(() => State("Canvas/Comms") == "Hidden", 8));
			// After the comms panel hides, the visit reward toast follows within 2 s.
			Assert.True(Until(() => Shown("Toast(Clone)/Big text: Asteroid field visited") && Shown("Toast(Clone)/Small text: +100 credits"), 2));
		}

		[Fact]
		public void TheTacticalWarpChecklistShowsWhileAStarshipNotYetReadyHoldsTheKey() {
			Start();
			// Holding TacticalWarp while too slow shows the checklist, with the speed entry in
			// maroon and the rest in green.
			Run("wait 1", "click \"Tech Demo 2\"", "wait 0.5", "press Submit", "wait 1.5", "axis TacticalWarp 1", "wait 0.2");
			Assert.Equal("Shown", State("Canvas/Tactical Warp"));
			Assert.True(Shown("Obstacles Value: <color=green>none</color>") && Shown("Power Value: <color=green>charged</color>"));
			Assert.True(Shown("Speed Value: <color=maroon>too slow</color>"));
			// Full starship throttle turns the speed entry green within 10 s; releasing the key
			// hides the checklist.
			Run("axis StarshipThrottle 1");
			Assert.True(Until(() => Shown("Speed Value: <color=green>sufficient</color>"), 10));
			Run("axis TacticalWarp 0", "wait 0.1");
			Assert.Equal("Hidden", State("Canvas/Tactical Warp"));
		}

		[Fact]
		public void ToastsShowOneAtATimeRadioMessagesInTurnAndTheControlsOverlayTiltsInAndOut() {
			StartCombat();
			// The second toast waits at alpha 0 while the first shows; after 5 s the first is
			// destroyed (Unity's null comparison) and the second is visible.
			var first = ToastMessage.Show("Cannot Warp", "Select a target");
			var second = ToastMessage.Show("Cannot Warp", "Target too close.");
			Run("wait 1");
			Assert.Equal(1f, Alpha(first.transform.Find("Big text").GetComponent<Text>()));
			Assert.Equal(0f, Alpha(second.transform.Find("Small text").GetComponent<Text>()));
			Run("wait 4");
			Assert.True(first == null);
			Assert.Equal(1f, Alpha(second.transform.Find("Small text").GetComponent<Text>()));

			// Each voice clip claims 3 s, and the waits of 5.2 s let each queued message play in
			// turn before the panel hides.
			AudioClip Clip() => Build.Asset<AudioClip>("Voice").Set("clipLength", 3f);
			CommsDialog.Instance.EnqueueMessages(new[] {
				new CommsMessage("Pirates ahead, stay sharp.", "Base", null, Clip()), new CommsMessage("Two more behind them.", "Base", null, Clip()) });
			Run("wait 0.2");
			Assert.Equal("Shown", State("Canvas/Comms"));
			Assert.True(Shown("Comms/Scroll/Message: Pirates ahead, stay sharp."));
			Run("wait 5.2");
			Assert.True(Shown("Comms/Scroll/Message: Two more behind them."));
			Run("wait 5.2");
			Assert.Equal("Hidden", State("Canvas/Comms"));

			// What the tutorial does: the bindings of the actions, device by device, tilting in and out.
			var overlay = Prefabs.BindingsOverlay(Hud);
			Run("wait 0.1");
			Assert.Equal(90f, overlay.transform.localRotation.eulerAngles.x, 1);
			overlay.Show(ATWI.Action.FireGuns, ATWI.Action.LaunchMissile);
			Run("wait 0.5");
			Assert.True(Shown("Canvas/Controls Overlay/Device(Clone)/Binding(Clone)/Text: FireGuns"));
			Assert.True(Shown("Canvas/Controls Overlay/Device(Clone)/Binding(Clone)/Text: LaunchMissile"));
			Assert.Equal(0f, overlay.transform.localRotation.eulerAngles.x, 1);
			overlay.Hide();
			Run("wait 0.5");
			Assert.Equal(90f, overlay.transform.localRotation.eulerAngles.x, 1);
		}

		[Fact]
		public void SystemMessagesKeepAtMostEightAndUrgentOnesStayRedForLonger() {
			StartCombat();
			// Firing-mode changes and a same-frame pair of changes flood the message list, which
			// never holds more than eight lines.
			for (int i = 0; i < 7; i++) Run("press GunFiringMode");
			Run("axis GunFiringMode 1", "axis ToggleMusic 1", "wait 0.02", "axis GunFiringMode 0", "axis ToggleMusic 0");
			for (int i = 0; i < 4; i++) Run("press GunFiringMode");
			Assert.InRange(Count("System Messages/Message(Clone)/Text"), 1, 8);

			// Ten seconds later only the urgent message remains, still red.
			SystemMessageContainer.NewMessage("Hull breach!");
			Run("wait 10");
			var urgent = GameObject.Find("System Messages/Message(Clone)/Text").GetComponent<Text>();
			Assert.Equal(("Hull breach!", Color.red), (urgent.text, urgent.color));
			Assert.Equal(1, Count("System Messages/Message(Clone)/Text"));
		}

		[Fact]
		public void TipsAppearOnceWhenTheirTurnComesAndAreRememberedUntilResetInTheOptions() {
			StartCombat();
			// Six seconds in, the first look tip shows its Pitch and Yaw bindings; yawing
			// satisfies it, so it is recorded as seen and removed, and the next tip follows.
			Run("wait 6");
			Assert.Equal("Shown", State("Contextual Tips/Fighter Look 1"));
			Assert.True(Shown("Fighter Look 1/Controls Overlay/Device(Clone)/Binding(Clone)/Text: Pitch") && Shown("Fighter Look 1/Controls Overlay/Device(Clone)/Binding(Clone)/Text: Yaw"));
			Run("axis Yaw 1", "wait 1", "axis Yaw 0", "wait 6");
			Assert.Equal(new[] { "Fighter Look 1" }, SeenTips);
			Assert.Null(GameObject.Find("Contextual Tips/Fighter Look 1"));
			Assert.True(Until(() => State("Contextual Tips/Fighter Look 2") == "Shown", 5));
			Assert.True(Shown("Fighter Look 2/Controls Overlay/Device(Clone)/Binding(Clone)/Text: Throttle"));

			// A new combat in the same session does not repeat a seen tip until Reset Contextual
			// Help clears the list.
			StartCombat();
			Run("wait 6");
			Assert.Null(GameObject.Find("Contextual Tips/Fighter Look 1"));
			Run("press Cancel", "wait 0.5", "click \"Reset Contextual Help\"", "click Back", "wait 0.2");
			Assert.Empty(SeenTips);
			StartCombat();
			Run("wait 6");
			Assert.Equal("Shown", State("Contextual Tips/Fighter Look 1"));
		}

		[Fact]
		public void NoTipShowsWhileHelpIsOffOrAModalIsOpenAndOnlyOneAtATime() {
			Start();
			// Turns contextual help off in the options, so no tip is displayed even 12 s into
			// combat.
			Run("wait 1", "click Options", "wait 0.2", "click \"Enable Contextual Help Toggle\"", "click Back", "wait 0.2");
			Assert.False(MelvoVexSettings.IsContextualHelpEnabled);
			EnterSandbox();
			Run("click \"Start combat\"", "wait 12");
			Assert.Null(EntityManagers.Instance.DisplayedContextualTip);

			MelvoVexSettings.IsContextualHelpEnabled = true;
			StartCombat();
			Run("wait 6");
			// With help back on, exactly one tip animator under Contextual Tips is in the Shown
			// state.
			var tips = UnityEngine.Object.FindObjectsOfType<Animator>().Where(a => a.transform.parent.name == "Contextual Tips").ToList();
			Assert.Single(tips, t => (string)animatorState.GetValue(t) == "Shown");
			// Cancel hides the tip without recording it as seen.
			Run("press Cancel", "wait 1.2");
			Assert.Equal("Hidden", State("Contextual Tips/Fighter Look 1"));
			Assert.Null(EntityManagers.Instance.DisplayedContextualTip);
			Assert.Empty(SeenTips);
		}

		[Fact]
		public void TheCrosshairsTipWaitsForATargetOnTheShipsAxisNotJustLowAndLeft() {
			Start();
			// Marking the other tips as seen leaves the crosshairs tip as the next candidate.
			foreach (var tip in new[] { "Fighter Look 1", "Fighter Look 2", "Fighter Targeting 1", "Radar 1", "Vendor Icon", "Target Attacker", "Damage Overlay 1" })
				MelvoVexSettings.MarkContextualTipAsSeen(tip);
			StartCombat();
			// The manoeuvre puts the opponent ahead but low and to the left; the tip stays hidden
			// because the target is not on the ship's axis.
			Run("axis Pitch -1", "wait 0.45", "axis Pitch 0", "axis Yaw 1", "wait 0.1", "axis Yaw 0", "wait 8");
			var p = Player.transform.InverseTransformPoint(Opponent.transform.position);
			Assert.True(p.z > 0 && p.x < -100 && p.y < -100);
			Assert.Equal("Hidden", State("Contextual Tips/Target In Crosshairs"));
		}
	}
}
