using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.Map;
using LORVEVEX.OuterSpace;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
	/// <summary>The tactical map over the sandbox after Start combat, driven with the mouse, the wheel and the keys.</summary>
	public class MapTests : GameTest {
		private static MapLogic Map => Object.FindObjectOfType<MapLogic>();
		private static Dictionary<RadarTarget, MapVehicleRepr> Icons => (Dictionary<RadarTarget, MapVehicleRepr>)Map.Get("vehicles");
		private static GameObject Player => EntityManagers.Instance.PlayerShip;
		private static RadarTarget Opponent => EntityManagers.Instance.radarTargets.All().Single(t => t.name == "OpponentShip");
		private static List<RadarTarget> Fleet => EntityManagers.Instance.radarTargets.All().Where(t => t.GetComponent<ShipAI>() is ShipAI ai && ai.enabled && t.race == Race.PLAYER).ToList();
		private static Vector2 Center(RectTransform r) => (r.offsetMin + r.offsetMax) / 2;
		private static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
		private static List<Order> Orders(RadarTarget t) => t.GetComponent<ShipAI>().Orders.ToList();

		/// <summary>From the welcome menu into the sandbox, with fighters bought for the player's fleet (through the fleet tab's
		/// drag handlers, as SandboxTests does), to Start combat.</summary>
		private void StartCombat(int fighters = 0) {
			Start(seed: 12);
			Run("wait 1");
			EnterSandbox();
			for (int i = 0; i < fighters; i++) BuyShip("Fighter");
			Run("click \"Start combat\"", "wait 0.5");
		}

		/// <summary>Opens the map and zooms out by the notches given about the screen's centre.</summary>
		private void OpenMap(int notches = 0) {
			Run("press ToggleMap", "mouse 960 540");
			for (int i = 0; i < notches; i++) Run("scroll -1");
			Run("wait 1");
		}

		private void MouseOn(RadarTarget t) {
			var c = Center(Icons[t].Image.rectTransform);
			Run($"mouse {F(c.x)} {F(c.y)}");
		}

		private void Click(int button) => Run($"button {button} down", $"button {button} up");

		private static int Lines => Object.FindObjectsOfType<Image>().Count(i => i.name == "Map Line(Clone)");

		/// <summary>A planet as the exploration scenes place one (the sandbox has none), and the orbit helper its ships' Steering needs.</summary>
		private static RadarTarget PlacePlanet(Vector3 position) {
			foreach (var ship in Fleet) ship.GetComponent<LORVEVEX.ShipSystems.Steering>().Set("orbitHelperPrefab", Prefabs.OrbitHelper);
			return Prefabs.PlacePlanet("Planet", position, 100, 1000, 2000).GetComponent<RadarTarget>();
		}

		private static RadarTarget PlaceRock(Vector3 position) => Prefabs.Place("Rock", position, 1e6f, 1, 1, true, 50).GetComponent<RadarTarget>();

		private static Texture2D CursorTexture => (Texture2D)typeof(Cursor).GetField("texture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		private static Texture2D SpriteTexture(string field) => ((Sprite)Map.Get(field)).texture;
		private static HashSet<RadarTarget> Selected => new HashSet<RadarTarget>(Icons.Where(e => e.Value.IsSelected).Select(e => e.Key));
		private static void AssertSelected(params RadarTarget[] ships) => Assert.True(Selected.SetEquals(ships), $"selected {Selected.Count}, expected {ships.Length}");

		[Fact]
		public void ToggleMapShowsTheMapOverTheMissionInsteadOfTheShipsCameraAndBack() {
			StartCombat();
			var camera = EntityManagers.Instance.starshipCameraControl.Camera;
			var music = Object.FindObjectOfType<MusicPlayer>();
			Assert.False(MapLogic.IsMapEnabled());
			Assert.DoesNotContain("Canvas/PlayerShip/Label", Session.Screen());

			Run("press ToggleMap", "axis Throttle 1", "wait 1");
			Assert.True(MapLogic.IsMapEnabled());
			Assert.False(camera.enabled);
			Assert.Contains("text Canvas/PlayerShip/Label: PlayerShip", Session.Screen());
			Assert.Contains("text Canvas/OpponentShip/Label: OpponentShip", Session.Screen());
			Assert.Equal(MusicType.EPIC_BUILDUP, music.Get("currentMoodForInspector"));
			// The player's controls are ignored while the map is shown.
			Assert.InRange(Player.GetComponent<LORVEVEX.ShipSystems.Steering>().calcForwardSpeed(), -0.1f, 0.1f);

			Run("press ToggleMap", "wait 1");
			Assert.False(MapLogic.IsMapEnabled());
			Assert.True(camera.enabled);
			Assert.DoesNotContain("Canvas/PlayerShip/Label", Session.Screen());
			Assert.True(Player.GetComponent<LORVEVEX.ShipSystems.Steering>().calcForwardSpeed() > 5);
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("MapLogic"));
		}

		[Fact]
		public void MarkersShowContactsAsIdentifiedGhostsBulletsAndNebulaRingsAndGoWithTheirShipsAndTheMission() {
			StartCombat(1);
			var stranger = Prefabs.PlaceShip(Prefabs.Fighter, "Stranger", Race.PIRATES, new Vector3(0, 0, -8600)).GetComponent<RadarTarget>();
			Prefabs.PlaceNebula("Crab Nebula", new Vector3(-1500, -1000, 0), 400);
			Run("hold FireGuns 0.2");
			OpenMap(4);
			var fighter = Fleet.Single();
			foreach (var t in new[] { Player.GetComponent<RadarTarget>(), Opponent, fighter }) {
				Assert.Same(t.MapIcon, Icons[t].Image.sprite);
				Assert.Equal(1, Icons[t].Image.color.a);
			}
			var screen = Session.Screen();
			Assert.Contains("text Canvas/PlayerShip/Label: PlayerShip", screen);
			Assert.Contains("text Canvas/Fighter(Clone)/Label: Fighter", screen);
			// Beyond the sensor's drop-off range the stranger is an unnamed anomaly.
			Assert.Equal("anomaly", Icons[stranger].Image.sprite.name);
			Assert.Contains("text Canvas/Stranger/Label: \n", screen.Replace("\r", "") + "\n");
			Assert.Contains(Object.FindObjectsOfType<Image>(), i => i.sprite != null && i.sprite.name == "bullet" && i.name == "Bullet(Clone)");
			// The nebula's ring nearest the player in bright green, the rings above and below it darker, and its name.
			var lines = Object.FindObjectsOfType<Image>().Where(i => i.name == "Map Line(Clone)").GroupBy(i => i.color).Select(g => g.Count()).ToList();
			Assert.Equal(new[] { 1, 2 }, lines.Select(n => n / lines.Min()).OrderBy(n => n));
			Assert.Contains("text Canvas/Map Label(Clone): Crab Nebula", screen);

			// Markers follow their ships: the opponent's moves by its world motion times the zoom.
			var zoom = (float)Map.Get("actualZoom");
			var before = (Opponent.transform.position, Center(Icons[Opponent].Image.rectTransform));
			Run("wait 1");
			var moved = Opponent.transform.position - before.Item1;
			Assert.True(Vector2.Distance(Center(Icons[Opponent].Image.rectTransform) - before.Item2, new Vector2(moved.x, moved.z) * zoom) < 0.5f);

			// Identified when near, then lost again: the icon and name stay, at half alpha where it was last seen.
			stranger.transform.position = new Vector3(0, 0, -1500);
			Run("wait 1.5");
			Assert.Same(stranger.MapIcon, Icons[stranger].Image.sprite);
			Assert.Contains("text Canvas/Stranger/Label: Stranger", Session.Screen());
			stranger.transform.position = new Vector3(0, 0, -9600);
			Run("wait 1.5");
			Assert.Same(stranger.MapIcon, Icons[stranger].Image.sprite);
			Assert.Equal(0.5f, Icons[stranger].Image.color.a);

			// A destroyed ship's marker goes; the player's too.
			fighter.GetComponent<LORVEVEX.DamageRelated.Damage>().Set("doDestroy", true);
			Run("wait 0.5", "press ToggleMap", "press SelfDestruct", "wait 0.5", "press ToggleMap", "wait 0.5");
			Assert.False(Icons.ContainsKey(fighter));
			Assert.DoesNotContain("Canvas/PlayerShip", Session.Screen());
			Assert.Contains("text Canvas/Map Label(Clone): Crab Nebula", Session.Screen());

			// The mission's unload clears the map of its markers, and the next mission brings its own.
			Run("press Cancel", "wait 0.5", "click Quit", "wait 1");
			Assert.Empty(Icons);
			Assert.Equal(new[] { "Backdrop", "Map Background", "Map Lines", "Selection Box" }, Map.Get("canvas") is Canvas c ? c.transform.Cast<Transform>().Select(t => t.name).ToArray() : null);
			Assert.False(MapLogic.IsMapEnabled());
			EnterSandbox();
			Run("click \"Start combat\"", "press ToggleMap", "wait 0.5");
			Assert.Equal(new[] { "OpponentShip", "PlayerShip" }, Icons.Keys.Select(k => k.name).OrderBy(n => n));
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("MapLogic"));
		}

		[Fact]
		public void AClickOrADraggedBoxSelectsThePlayersShipsAndLeftShiftAdds() {
			StartCombat(2);
			OpenMap(6);
			var (a, b) = (Fleet[0], Fleet[1]);
			MouseOn(a);
			Click(0);
			AssertSelected(a);
			MouseOn(b);
			Run("key LeftShift down");
			Click(0);
			Run("key LeftShift up");
			AssertSelected(a, b);
			// A click on empty space, or on a ship that takes no orders, selects nothing.
			Run("mouse 5 5");
			Click(0);
			AssertSelected();
			MouseOn(b);
			Click(0);
			MouseOn(Player.GetComponent<RadarTarget>());
			Click(0);
			AssertSelected();

			// A box from one corner of the screen to the other: while dragged the boxed ships show white, then they are selected.
			Run("mouse 0 0", "button 0 down", "mouse 1920 1080", "wait 0.1");
			Assert.True(Session.Find("Canvas/Selection Box").activeSelf);
			Assert.Equal(Color.white, Icons[a].Image.color);
			Run("button 0 up");
			Assert.False(Session.Find("Canvas").transform.Find("Selection Box").gameObject.activeSelf);
			AssertSelected(a, b);
			// A new box replaces the selection, LeftShift adds to it.
			var ca = Center(Icons[a].Image.rectTransform);
			Run($"mouse {F(ca.x - 30)} {F(ca.y - 30)}", "button 0 down", $"mouse {F(ca.x + 30)} {F(ca.y + 30)}", "wait 0.1", "button 0 up");
			AssertSelected(a);
			var cb = Center(Icons[b].Image.rectTransform);
			Run("key LeftShift down", $"mouse {F(cb.x - 30)} {F(cb.y - 30)}", "button 0 down", $"mouse {F(cb.x + 30)} {F(cb.y + 30)}", "wait 0.1", "button 0 up", "key LeftShift up");
			AssertSelected(a, b);
			// Closing the map drops the selection.
			Run("press ToggleMap", "press ToggleMap");
			AssertSelected();
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("MapLogic"));
		}

		[Fact]
		public void ARightClickOrdersTheSelectedShipsLeftShiftQueuesTheLinesShowAndTheShipsCarryTheOrdersOut() {
			StartCombat(2);
			var (a, b) = (Fleet[0], Fleet[1]);
			var planet = PlacePlanet(a.transform.position + a.transform.forward * 2300);
			OpenMap(9);
			MouseOn(a);
			Click(0);
			// Move to the point under the cursor, at the ship's own height; LeftShift queues orbiting the planet after it.
			Run("mouse 900 500");
			Click(1);
			var move = Assert.IsType<MoveOrder>(Orders(a).Single());
			var zoom = (float)Map.Get("actualZoom");
			var pan = (Vector2)Map.Get("pan");
			Assert.True(Vector2.Distance(new Vector2(900 / zoom - pan.x, 500 / zoom - pan.y), new Vector2(move.WorldCoordinates.x, move.WorldCoordinates.z)) < 1);
			Assert.Equal(a.transform.position.y, move.WorldCoordinates.y, 0);
			MouseOn(planet);
			Run("key LeftShift down");
			Click(1);
			Run("key LeftShift up");
			Assert.Equal(new[] { typeof(MoveOrder), typeof(EnterOrbitOrder) }, Orders(a).Select(o => o.GetType()));
			Assert.Equal(2, Lines);
			Assert.Empty(Orders(b));
			var distance = Vector3.Distance(a.transform.position, move.WorldCoordinates);
			Run("wait 2");
			Assert.Equal("Moving to coordinates", a.GetComponent<ShipAI>().CurrentBehavior.Name);
			Assert.True(Vector3.Distance(a.transform.position, move.WorldCoordinates) < distance, $"{Vector3.Distance(a.transform.position, move.WorldCoordinates)} from {distance}");

			// Without LeftShift the new order replaces the queue: the ship goes into orbit round the planet.
			MouseOn(planet);
			Click(1);
			Assert.IsType<EnterOrbitOrder>(Orders(a).Single());
			Run("wait 8");
			Assert.Empty(Orders(a));
			Assert.True(a.GetComponent<LORVEVEX.ShipSystems.Steering>().IsInOrbit);
			Assert.Same(planet.GetComponent<SphereOfInfluence>(), a.GetComponent<LORVEVEX.ShipSystems.Steering>().getReferenceBody());

			// Both ships escort the player's ship, then attack the opponent once queued, then at once.
			Run("key LeftShift down");
			MouseOn(b);
			Click(0);
			Run("key LeftShift up");
			MouseOn(Player.GetComponent<RadarTarget>());
			Click(1);
			MouseOn(Opponent);
			Run("key LeftShift down");
			Click(1);
			Run("key LeftShift up");
			foreach (var ship in new[] { a, b }) Assert.Equal(new[] { "Escort PlayerShip", "Attack OpponentShip" }, Orders(ship).Select(o => o.DebugName));
			Assert.Equal(4, Lines);
			Click(1);
			Run("wait 1");
			foreach (var ship in new[] { a, b }) {
				Assert.Equal("Attack OpponentShip", Orders(ship).Single().DebugName);
				Assert.Same(Opponent, ship.GetComponent<LORVEVEX.ShipSystems.Targeting>().Target?.RadarTarget);
			}
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("MapLogic") || e.StackTrace.Contains("Orders"));
		}

		[Fact]
		public void TheMapPansZoomsAboutTheCursorFollowsThePlayersShipAndRecenters() {
			StartCombat();
			OpenMap();
			var player = Player.GetComponent<RadarTarget>();
			Vector2 Icon(RadarTarget t) => Center(Icons[t].Image.rectTransform);
			Vector3 WorldAt(Vector2 canvas) => (Vector3)(canvas / (float)Map.Get("actualZoom") - (Vector2)Map.Get("pan"));
			Assert.True(Vector2.Distance(new Vector2(960, 540), Icon(player)) < 1);

			// Two notches in about a point left of the ship: the world under the cursor stays under it.
			Run("mouse 700 400");
			var under = WorldAt(new Vector2(700, 400));
			Run("scroll 1", "scroll 1", "wait 1");
			Assert.Equal(2 * 1.25f * 1.25f, (float)Map.Get("actualZoom"), 2);
			Assert.True(Vector2.Distance(under, WorldAt(new Vector2(700, 400))) < 0.5f);
			Assert.True(Vector2.Distance(new Vector2(700, 400) + (new Vector2(960, 540) - new Vector2(700, 400)) * 1.5625f, Icon(player)) < 1);

			// The middle button pans with the planar axes at 400 screen units a second, whatever the zoom.
			var before = Icon(player);
			Run("button 2 down", "axis Horizontal 1", "axis Vertical -0.5", "wait 0.5", "axis Horizontal 0", "axis Vertical 0", "button 2 up");
			Assert.True(Vector2.Distance(before + new Vector2(200, -100), Icon(player)) < 5);
			// The axes alone don't pan.
			Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
			Assert.True(Vector2.Distance(before + new Vector2(200, -100), Icon(player)) < 5);
			// The mission's background lies centred on the world's origin, where the player's ship still is.
			Assert.True(Vector2.Distance(Icon(player), Center(((Image)Map.Get("mapBackgroundImage")).rectTransform)) < 1);

			Run("press CenterViewOnShip");
			Assert.True(Vector2.Distance(new Vector2(960, 540), Icon(player)) < 1);

			// Flying with the map closed, the ship leaves the centre; with the map open the view moves with it.
			Run("press ToggleMap", "axis Throttle 1", "wait 1.5", "press ToggleMap");
			var shown = Icon(player);
			Assert.True(shown.y > 600);
			Run("wait 1");
			Assert.True(Vector2.Distance(shown, Icon(player)) < 2);
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("MapLogic"));
		}

		[Fact]
		public void OnlyThePlayersOwnShipsThatTakeOrdersFromTheMapCanBeSelected() {
			StartCombat(2);
			var (a, b) = (Fleet[0], Fleet[1]);
			var rock = PlaceRock(new Vector3(300, 0, -300));
			b.GetComponent<ShipAI>().CanTakeOrdersFromMapScreen = false;
			OpenMap(6);
			Run("mouse 0 0", "button 0 down", "mouse 1920 1080", "wait 0.1", "button 0 up");
			AssertSelected(a);
			foreach (var t in new[] { b, Player.GetComponent<RadarTarget>(), Opponent, rock }) {
				Run("key LeftShift down");
				MouseOn(t);
				Click(0);
				Run("key LeftShift up");
				AssertSelected(a);
			}
			// With nothing selected the cursor shows "select" over a ship that can be selected only.
			Run("mouse 5 5");
			Click(0);
			MouseOn(a);
			Run("wait 0.1");
			Assert.Same(SpriteTexture("selectSprite"), CursorTexture);
			MouseOn(b);
			Run("wait 0.1");
			Assert.Null(CursorTexture);
		}

		[Fact]
		public void ARightClickGivesMoveOnEmptySpaceEscortOnAPlayersShipOrbitOnAnOrbitableBodyMoveToOtherBodiesAndAttackOnTheRest() {
			StartCombat(2);
			var (a, b) = (Fleet[0], Fleet[1]);
			var planet = PlacePlanet(new Vector3(-2000, 0, 3000));
			var rock = PlaceRock(new Vector3(2000, 500, -1000));
			OpenMap(8);
			// With nothing selected a right click orders nothing; the icon under the cursor blinks.
			MouseOn(Opponent);
			Click(1);
			Assert.NotNull(Icons[Opponent].Image.GetComponent<LORVEVEX.ShipHUD.Utility.BlinkImage>());
			Assert.Empty(Orders(a).Concat(Orders(b)));

			Run("mouse 0 0", "button 0 down", "mouse 1920 1080", "wait 0.1", "button 0 up");
			AssertSelected(a, b);
			var cases = new (RadarTarget target, string sprite, System.Type order, Vector3? position)[] {
				(null, "moveOrderSprite", typeof(MoveOrder), null),
				(Player.GetComponent<RadarTarget>(), "escortOrderSprite", typeof(EscortOrder), null),
				(a, "escortOrderSprite", typeof(EscortOrder), null),
				(planet, "enterOrbitOrderSprite", typeof(EnterOrbitOrder), null),
				(rock, "moveOrderSprite", typeof(MoveOrder), rock.transform.position),
				(Opponent, "attackOrderSprite", typeof(AttackOrder), null),
			};
			foreach (var (target, sprite, order, position) in cases) {
				if (target == null) Run("mouse 1500 300"); else MouseOn(target);
				Run("wait 0.05");
				Assert.Same(SpriteTexture(sprite), CursorTexture);
				var meanHeight = (a.transform.position.y + b.transform.position.y) / 2;
				Click(1);
				foreach (var ship in new[] { a, b }) {
					var given = Orders(ship).Single();
					Assert.IsType(order, given);
					if (given is MoveOrder move) Assert.Equal(position?.y ?? meanHeight, move.WorldCoordinates.y, 0);
					if (given is EscortOrder escort) Assert.Same(target, escort.EscortTarget);
					if (given is EnterOrbitOrder orbit) Assert.Same(planet, orbit.Target);
					if (given is AttackOrder attack) Assert.Same(Opponent, attack.Target);
				}
				// Over empty space the selected ships blink, over a ship that ship.
				foreach (var blinking in target == null ? new[] { a, b } : new[] { target })
					Assert.NotNull(Icons[blinking].Image.GetComponent<LORVEVEX.ShipHUD.Utility.BlinkImage>());
				Run("wait 1");
			}
		}
	}
}
