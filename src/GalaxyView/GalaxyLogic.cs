/*
 * Drives the galaxy map. Each frame it advances the in-game clock by the time scale, turns clicks
 * and drags into the player token's waypoint route, and checks how far the player is from stars
 * and other ship tokens. Nearing a star preloads its scene and moving away unloads it. Touching a
 * star opens its details dialog, and touching other tokens opens the encounter dialog. Engaging
 * moves the player ship in the additively loaded encounter scene, spawns the encountered ships
 * around it and makes that scene active. While sceneTransitionRoutine is set or the star dialog is
 * open, input and proximity checks pause, but the clock keeps running.
 */
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Scenes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityExtensions;

namespace LORVEVEX.GalaxyView
{
	#region GalaxyLogic
	/// <summary>
	/// Provides handling and logic related to the whole map view in the galaxy map scene.
	/// </summary>
	public class GalaxyLogic : MonoBehaviour
	{
		[Header("State")]
		/// <summary>
		/// When in warp, should accurately follow the current time.
		/// </summary>
		[SerializeField] private SerializedDateTime now;

		/// <summary>
		/// Set when the star details dialog closes. ReachStar won't reopen the dialog for this star
		/// until ReactToPlayerTokenMovement clears it, once the player is more than 10 units away.
		/// </summary>
		[SerializeField] private GalaxyStar? recentlyClosedStar = null;

		[Header("Links")]
		[SerializeField] private GalaxyCamera galaxyCamera;
		/// <summary>
		/// The token the player steers. Its Waypoints list is the route edited here, and its
		/// position is the reference point for every distance check.
		/// </summary>
		[SerializeField] private ShipToken playerToken;
		[SerializeField] private LineRenderer waypointRenderer;
		[SerializeField] private Transform waypointMarkerTemplate;
		[SerializeField] private GalaxyLoadingScreen loadingScreen;
		[SerializeField] private StarDetailsDialog starDetailsDialog;
		[SerializeField] private EncounterDialog encounterDialog;

		// This is from Rewired, not a standard Unity Input.
		private Rewired.Player player;

		// The two lists below are initialized in Start.
		private List<GalaxyStar> stars = null!;
		private List<ShipToken> shipTokens = null!;

		[Header("Config")]
		[SerializeField] private float tokenSpeedMod = 0.001f;
		[SerializeField] private string encounterSceneName = "encounter";

		/// <summary>
		/// The waypoint that is about to be modified by the current left button drag.
		/// </summary>
		[SerializeField] private int activeWaypointIndex = -1;

		/// <summary>
		/// Multiplies Time.deltaTime in AdvanceTime: 1 is real time and anything above 1 counts as
		/// warping. Change it through SetTimeScale so listeners receive RaiseTimeScaleChangedEvent.
		/// </summary>
		[SerializeField] private int timeScale = 1;

		/// <summary>
		/// Non-null while a scene transition coroutine runs. Update, LateUpdate and the public
		/// waypoint commands check it and ignore input in the meantime.
		/// </summary>
		private Coroutine? sceneTransitionRoutine = null;
		private Scene encounterScene;

		private SpaceShip playerShip;

		#region Properties
		public bool IsTransitioningScene => sceneTransitionRoutine != null;

		public SpaceShip PlayerShip => playerShip;

		public bool IsWarping => timeScale > 1;

		public Transform WaypointMarkerTemplate => waypointMarkerTemplate;

		public int TimeScale { get => this.timeScale; set => SetTimeScale(value); }

		public float PlayerSpeed { get => playerToken.Speed; set => playerToken.Speed = value; }

		public float PlayerMaxSpeed { get => playerToken.MaxSpeed; set => playerToken.MaxSpeed = value; }

		public float TokenSpeedMod => tokenSpeedMod;

		public SerializedDateTime Now => now;

		public bool IsLoading => loadingScreen.gameObject.activeSelf;

		/// <summary>
		/// Depends on playerShip, which Start assigns only after the encounter scene has loaded.
		/// The search also includes inactive children.
		/// </summary>
		public WarpcoilComponent? PlayerShipWarpCoil =>
			playerShip.GetComponentInChildren<WarpcoilComponent>(true);
		#endregion Properties

		#region Event Handlers
		/// <summary>
		/// Raised by SetTimeScale with the new value, even when it equals the old one.
		/// </summary>
		public event EventHandler<int>? RaiseTimeScaleChangedEvent;
		#endregion Event Handlers

		#region MonoBehaviour Methods
		/// <summary>
		/// Runs as a coroutine so it can wait for the additive encounter-scene load. StartCoroutine
		/// runs UpdateShipTokenList up to its first yield immediately, so shipTokens is filled
		/// before HandleReachingDestinations reads it.
		/// </summary>
		private IEnumerator Start()
		{
			starDetailsDialog.gameObject.SetActive(false);

			player = RootLogic.Player;

			stars = FindObjectsOfType<GalaxyStar>().ToList();
			StartCoroutine(this.UpdateShipTokenList());
			HandleReachingDestinations();

			// Remembers the star whose dialog was just closed, so ReachStar does not reopen it
			// while the player is still sitting on that star.
			starDetailsDialog.RaiseDialogClosedEvent += (object? sender, GalaxyStar closedStar) =>
			{
				this.recentlyClosedStar = closedStar;
			};

			// These two events bracket a reached waypoint, matching the before and after steps
			// that DeleteWaypoint performs for a manual delete.
			this.playerToken.RaiseWaypointReachedEvent += this.OnPlayerWaypointReached;
			this.playerToken.RaiseAfterWaypointReachedEvent += this.OnAfterPlayerWaypointReached;

			// The encounter scene is loaded next to this one unless it already is; First throws if
			// no root object of it carries a PlayerShip.
			if (!SceneManager.GetSceneByName(this.encounterSceneName).isLoaded)
			{
				yield return SceneManager.LoadSceneAsync(this.encounterSceneName, LoadSceneMode.Additive);
			}
			// The SpaceShip is taken from the same root object that carries PlayerShip.
			playerShip = SceneManager.GetSceneByName(this.encounterSceneName).GetRootGameObjects()
				.First(o => o.GetComponent<PlayerShip>() != null).GetComponent<SpaceShip>();
		}

		/// <summary>
		/// The clock advances every frame, even during scene transitions or with the star dialog
		/// open. Only the route and proximity reactions are paused.
		/// </summary>
		private void Update()
		{
			AdvanceTime();

			if (sceneTransitionRoutine != null || this.starDetailsDialog.gameObject.activeSelf)
			{
				return;
			}

			ReactToPlayerTokenMovement();
		}

		/// <summary>
		/// Refreshes the token list every 3 seconds, so a token spawned in between cannot be
		/// snapped to or encountered until the next refresh.
		/// </summary>
		private IEnumerator UpdateShipTokenList()
		{
			while (true)
			{
				this.shipTokens = FindObjectsOfType<ShipToken>().ToList();
				yield return new WaitForSeconds(3);
			}
		}

		/// <summary>
		/// Press, hold and release are checked independently. On the frame of a press,
		/// HandleLeftButtonDown runs and then HandleLeftButtonDrag acts on the waypoint it just
		/// set. Submit and the raw left mouse button are handled alike.
		/// </summary>
		private void LateUpdate()
		{
			if (sceneTransitionRoutine != null || this.starDetailsDialog.gameObject.activeSelf)
			{
				return;
			}

			if (player.GetButtonDown(ATWI.Action.Submit)
				|| Input.GetMouseButtonDown(0)) // Not detected by Rewired?
			{
				HandleLeftButtonDown();
			}

			if (player.GetButton(ATWI.Action.Submit)
				|| Input.GetMouseButton(0)) // Not detected by Rewired?
			{
				HandleLeftButtonDrag();
			}

			if (player.GetButtonUp(ATWI.Action.Submit)
				|| Input.GetMouseButtonUp(0)) // Not detected by Rewired?
			{
				HandleLeftButtonUp();
			}
		}
		#endregion MonoBehaviour Methods

		#region Button Handling
		/// <summary>
		/// The order sets priority: on-map buttons, then existing waypoint markers, then the bottom
		/// bar UI take the click before it can touch the route. Any click that gets past them drops
		/// warp back to normal speed.
		/// </summary>
		private void HandleLeftButtonDown()
		{
			var mousePosition = SnapToNearbyStarOrFleet(galaxyCamera.MousePositionInWorld);

			if (FindObjectsOfType<GalaxyViewButton>()
					.Any(b => b.HandleClickEvent(mousePosition)))
			{
				return;
			}

			if (playerToken.Waypoints.Select(w => w.GetComponent<WaypointMarker>())
					.Any(wm => wm.HandleClickEvent(mousePosition)))
			{
				return;
			}

			if (MouseIsOverBottomBarUI())
			{
				return;
			}

			if (this.timeScale != 1)
			{
				this.SetTimeScale(1);
			}

			// A star opens its dialog only if the player token is already within 0.3 of it and the
			// click also lands within 0.3 of that star. Clicking a distant star routes the ship to
			// it instead.
			var clickedStar = this.stars
					.Where(star => star.transform.DistanceTo(this.playerToken) <= TOUCH_DISTANCE)
					.Where(star => star.transform.DistanceTo(mousePosition) <= TOUCH_DISTANCE)
					.FirstOrDefault();
			if (clickedStar != null)
			{
				OpenStarDetailsDialog(clickedStar);
				return;
			}

			// With no route, or with Modifier1 held, a waypoint is appended. Otherwise the final
			// waypoint is moved, so a plain click redirects the trip. Example: waypoints [A, B]
			// plus a plain click at C gives [A, C].
			if (!playerToken.Waypoints.Any() || player.GetButton(ATWI.Action.Modifier1))
			{
				playerToken.AddWaypoint(mousePosition);
			}
			else
			{
				playerToken.Waypoints.Last().position = mousePosition; // Replaces the last recently added waypoint instead of appending a new one
			}

			// The token turns toward its first waypoint; later waypoints don't change its heading.
			if (playerToken.Waypoints.Count == 1)
			{
				playerToken.RotationTarget = Optional<Vector3>.Of(mousePosition);
			}

			// Marks the new or moved waypoint so that holding the button drags it.
			activeWaypointIndex = playerToken.Waypoints.Count - 1;
			UpdateWaypointLineRenderer();
		}

		/// <summary>
		/// Moves only the waypoint chosen at button down or by SetActiveWaypoint; -1 means no drag.
		/// Dragging waypoint 0 also retargets the token's rotation.
		/// </summary>
		private void HandleLeftButtonDrag()
		{
			if (activeWaypointIndex == -1)
			{
				return;
			}

			if (MouseIsOverBottomBarUI())
			{
				return;
			}

			var mousePosition = SnapToNearbyStarOrFleet(galaxyCamera.MousePositionInWorld);

			playerToken.Waypoints[activeWaypointIndex].position = mousePosition;

			if (activeWaypointIndex == 0)
			{
				playerToken.RotationTarget = Optional<Vector3>.Of(mousePosition);
			}

			this.UpdateWaypointLineRenderer();
		}

		private void HandleLeftButtonUp()
		{
			activeWaypointIndex = -1;
		}

		/// <summary>
		/// Keeps activeWaypointIndex pointing at the same waypoint when the reached one leaves the
		/// list.
		/// </summary>
		private void OnPlayerWaypointReached(object? sender, Transform waypoint)
		{
			this.OnBeforeWaypointDeleted(waypoint);
		}

		/// <summary>
		/// When the last waypoint is reached, warp ends, so arrival happens at normal speed.
		/// </summary>
		private void OnAfterPlayerWaypointReached(object? sender, EventArgs args)
		{
			this.OnAfterWaypointDeleted();

			if (!this.playerToken.HasWaypoints)
			{
				SetTimeScale(1);
			}
		}

		/// <summary>
		/// Ignored during scene transitions. The index fix-up must run before Remove, while IndexOf
		/// can still find the waypoint.
		/// </summary>
		public void DeleteWaypoint(Transform waypoint)
		{
			if (this.sceneTransitionRoutine != null)
			{
				return;
			}

			OnBeforeWaypointDeleted(waypoint);

			playerToken.Waypoints.Remove(waypoint);
			Destroy(waypoint.gameObject);

			this.OnAfterWaypointDeleted();
		}

		/// <summary>
		/// Example: while dragging index 3, deleting index 1 gives 2. Deleting the dragged waypoint
		/// itself ends the drag, and deleting a later one leaves the index unchanged.
		/// </summary>
		private void OnBeforeWaypointDeleted(Transform waypoint)
		{
			if (activeWaypointIndex == playerToken.Waypoints.IndexOf(waypoint))
			{
				activeWaypointIndex = -1;
			}
			else if (activeWaypointIndex > playerToken.Waypoints.IndexOf(waypoint))
			{
				activeWaypointIndex--;
			}
		}

		private void OnAfterWaypointDeleted()
		{
			UpdateWaypointLineRenderer();
		}

		/// <summary>
		/// Sets the time scale to 10000. At 60 frames per second that is about 167 in-game seconds
		/// per frame. It drops back to 1 when the route runs out, at an encounter, on arrival at a
		/// star with no waypoints left, or on the next map click.
		/// </summary>
		public void WarpToWaypoint(Transform waypoint)
		{
			if (sceneTransitionRoutine != null)
			{
				return;
			}

			SetTimeScale(10000);
		}

		/// <summary>
		/// Points the drag at an existing waypoint. For a transform not in the route, IndexOf
		/// yields -1, which means no drag.
		/// </summary>
		public void SetActiveWaypoint(Transform waypoint)
		{
			if (sceneTransitionRoutine != null)
			{
				return;
			}

			activeWaypointIndex = playerToken.Waypoints.IndexOf(waypoint);
		}
		#endregion Button Handling

		#region Waypoints
		/// <summary>
		/// Draws the path from the token's current position through every waypoint, so two
		/// waypoints give three points. The renderer is hidden when the route is empty.
		/// </summary>
		private void UpdateWaypointLineRenderer()
		{
			if (!playerToken.Waypoints.Any())
			{
				waypointRenderer.gameObject.SetActive(false);
				return;
			}

			waypointRenderer.gameObject.SetActive(true);

			var waypointPositions = playerToken.Waypoints.Select(t => t.position).ToList();
			waypointPositions.Insert(0, playerToken.transform.position); // Add origin

			waypointRenderer.SetPositions(waypointPositions.ToArray());
			waypointRenderer.positionCount = waypointPositions.Count;
		}

		/// <summary>
		/// Snaps to anything within 8 units on the XZ plane, checking stars before other ship
		/// tokens and taking the first match in list order; the result is flattened to Y 0.
		/// Example: a click at (5,3,0) near a star at (0,0,0) becomes (0,0,0). With no match, the
		/// position is returned unchanged, Y included.
		/// </summary>
		private Vector3 SnapToNearbyStarOrFleet(Vector3 position)
		{
			foreach (var star in stars)
			{
				// Use XZ distances instead of XYZ distances
				if (Vector2.Distance(position.WithoutY(), star.transform.position.WithoutY()) <= 8)
				{
					return star.transform.position.WithY(0);
				}
			}

			foreach (var token in shipTokens)
			{
				// Use XZ distances instead of XYZ distances
				if (token != playerToken && Vector2.Distance(position.WithoutY(), token.transform.position.WithoutY()) <= 8)
				{
					return token.transform.position.WithY(0);
				}
			}

			return position;
		}
		#endregion Waypoints

		#region Time
		private void SetTimeScale(int value)
		{
			timeScale = value;
			RaiseTimeScaleChangedEvent?.Invoke(this, value);
		}

		/// <summary>
		/// Redraws the route every frame because its first point follows the moving token.
		/// </summary>
		private void ReactToPlayerTokenMovement()
		{
			UpdateWaypointLineRenderer();
			HandleReachingDestinations();

			// Forget about the recently closed star if the ship is far enough away from it
			if (this.recentlyClosedStar != null
					&& this.recentlyClosedStar.transform.DistanceTo(this.playerToken) > RECENTLY_CLOSED_STAR_FORGET_DISTANCE)
			{
				this.recentlyClosedStar = null;
			}
		}
		#endregion Time

		#region Travel
		/// <summary>
		/// Preloading starts inside 50 units, but unloading happens only beyond 70. A star between
		/// 50 and 70 therefore keeps its current state and does not toggle as the ship hovers near
		/// a single threshold.
		/// </summary>
		private void HandleReachingDestinations()
		{
			stars.Where(s => !s.IsLoaded)
				.Where(s => s.transform.DistanceTo(this.playerToken) < STAR_PRELOAD_DISTANCE)
				.ForEach(s => s.PreloadScene());

			stars.Where(s => s.IsLoaded)
				.Where(s => s.transform.DistanceTo(this.playerToken) > STAR_UNLOAD_DISTANCE)
				.ForEach(s => s.UnloadScene());

			// Stars that are already the current scene are skipped. Reaching a star takes
			// precedence over ship encounters in the same frame.
			var reachedStar = this.stars
					.Where(s => !s.IsCurrentScene
					      && s.transform.DistanceTo(this.playerToken) <= TOUCH_DISTANCE)
					.FirstOrDefault();
			if (reachedStar != null)
			{
				ReachStar(reachedStar);
				return;
			}

			// No new encounter is checked while the encounter dialog is open, so its ship list is
			// not replaced.
			if (encounterDialog.gameObject.activeSelf)
			{
				return;
			}

			var touchedShips = shipTokens
					.Where(t => t != this.playerToken && !t.IsDestroyed
					      && t.transform.DistanceTo(this.playerToken) <= TOUCH_DISTANCE)
					.ToArray();
			if (touchedShips.Any())
			{
				EncounterShips(touchedShips);
			}
		}

		/// <summary>
		/// The first waypoint is consumed when it lies on this star. If waypoints remain, the ship
		/// is only passing through and no dialog opens; none opens for the star whose dialog was
		/// just closed either.
		/// </summary>
		private void ReachStar(GalaxyStar reachedStar)
		{
			if (!reachedStar.IsLoaded)
			{
				reachedStar.PreloadScene();
			}

			if (playerToken.Waypoints.Any() && playerToken.transform.DistanceTo(playerToken.Waypoints.First().position) <= TOUCH_DISTANCE)
			{
				playerToken.RemoveFirstWaypoint();
			}

			if (playerToken.Waypoints.Any() || this.recentlyClosedStar == reachedStar)
			{
				return;
			}

			SetTimeScale(1);
			OpenStarDetailsDialog(reachedStar);
		}

		/// <summary>
		/// Drops warp and hands the touched tokens to the dialog; EnterEncounterScene later reads
		/// them back.
		/// </summary>
		private void EncounterShips(ShipToken[] shipsToEncounter)
		{
			SetTimeScale(1);

			encounterDialog.gameObject.SetActive(true);
			encounterDialog.EncounteredShips = shipsToEncounter;
			encounterDialog.EngageButton.interactable = true;
		}

		private void OpenStarDetailsDialog(GalaxyStar starToOpen)
		{
			starDetailsDialog.gameObject.SetActive(true);
			starDetailsDialog.Star = starToOpen;
		}
		#endregion Travel

		#region Scene Handling
		/// <summary>
		/// Disabling the Engage button stops a second press from starting another transition.
		/// </summary>
		public void EnterEncounterScene()
		{
			var encounteredShips = this.encounterDialog.EncounteredShips;

			encounterDialog.EngageButton.interactable = false;

			this.sceneTransitionRoutine = StartCoroutine(DoEnterEncounterScene(encounteredShips));
		}

		private IEnumerator DoEnterEncounterScene(ShipToken[] encounteredShips)
		{
			// From the next frame on, so that sceneTransitionRoutine is already set when it is cleared below.
			yield return null;
			encounterScene = SceneManager.GetSceneByName(encounterSceneName);

			// The player ship is reset to the origin facing +Z, which is the frame used to place
			// the other ships.
			var playerObj = encounterScene.GetRootGameObjects().First(go => go.GetComponent<PlayerShip>() != null);
			playerObj.transform.position = Vector3.zero;
			playerObj.transform.LookAt(Vector3.forward, Vector3.up);

			var oldScene = SceneManager.GetActiveScene();

			SceneHelper.EnableScene(encounterScene);
			SceneManager.SetActiveScene(encounterScene);

			// Default lighting is too hard when directly facing a shaded side of the ship
			RenderSettings.ambientLight = new (.5f, .5f, .5f);
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;

			var encounterLogic = encounterScene.GetRootGameObjects().Select(go => go.GetComponent<EncounterGameLogic>()).First(x => x != null);

			foreach (var ship in encounteredShips)
			{
				// shipIndex restarts at 0 for each token, so RegisterForeignObject receives the
				// ship's position within that token's ContainedShips.
				int shipIndex = 0;
				foreach (var shipData in ship.ContainedShips)
				{
					// Each contained ship is placed 3000 units from the origin, in the direction
					// of its token as seen from the player token on the XZ plane, and faces the
					// origin. Example: a token due +X of the player gives (3000,0,0), facing -X.
					var shipNormalXYZ = ship.transform.position.WithoutY()
						   .ToPolarWithCenterAt(this.playerToken.transform.position.WithoutY())
						   .WithR(3000)
						   .ToCartesian()
						   .ToVector3XZ();
					var shipInstance = Instantiate(shipData.Prefab, shipNormalXYZ, Quaternion.LookRotation(-shipNormalXYZ, Vector3.up));

					encounterLogic.RegisterForeignObject(shipInstance, ship, shipIndex++);
				}
			}

			encounterLogic.BeginEncounter();

			// The old scene is disabled only after the encounter has begun and the transition flag
			// is cleared.
			loadingScreen.gameObject.SetActive(false);
			this.sceneTransitionRoutine = null;

			SceneHelper.DisableScene(oldScene);

			yield break;
		}

		/// <summary>
		/// A token is marked destroyed only when every contained ship is destroyed; a token with no
		/// contained ships also passes All. Hiding the dialog lets HandleReachingDestinations check
		/// for encounters again.
		/// </summary>
		public void OnEncounterEnd()
		{
			foreach (var ship in this.encounterDialog.EncounteredShips)
			{
				if (ship.ContainedShips.All(s => s.IsDestroyed))
				{
					ship.SetDestroyed();
				}
			}

			this.encounterDialog.gameObject.SetActive(false);
			this.encounterDialog.EncounteredShips = null;
		}

		/// <summary>
		/// Loads the encounter scene and waits until both it and the star's bodies are ready. It
		/// then places the player ship at radius EdgeDistance + 2000 around the star's XZ position,
		/// on the player token's side, facing the origin, and merges the bodies in. Example: an
		/// outermost body at 500 gives a radius of 2500.
		/// </summary>
		private IEnumerator DoTransitionScene(GalaxyStar reachedStar)
		{
			// Wait until both the star's bodies and the encounter scene have been loaded
			var encounterLoadOp = SceneManager.LoadSceneAsync(encounterSceneName, LoadSceneMode.Additive);
			while (!reachedStar.IsLoaded || !encounterLoadOp.isDone)
			{
				yield return new WaitForEndOfFrame();
			}

			encounterScene = SceneManager.GetSceneByName(encounterSceneName);
			var playerObj = encounterScene.GetRootGameObjects().First(go => go.GetComponent<PlayerShip>() != null);
			playerObj.transform.position = this.playerToken.transform.position.WithoutY()
				.ToPolarWithCenterAt(reachedStar.transform.position.WithoutY())
				.WithR(reachedStar.EdgeDistance + 2000)
				.ToCartesian()
				.ToVector3XZ();
			playerObj.transform.LookAt(Vector3.zero, Vector3.up);

			reachedStar.MergeBodiesInto(encounterScene);

			SceneHelper.EnableScene(encounterScene);

			loadingScreen.gameObject.SetActive(false);
			this.sceneTransitionRoutine = null;

			// The map scene is disabled before the encounter scene becomes active, so
			// GetActiveScene still returns the map scene at this point.
			SceneHelper.DisableScene(SceneManager.GetActiveScene());
			SceneManager.SetActiveScene(encounterScene);
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
		}

		#endregion Scene Handling

		#region Time Handling
		/// <summary>
		/// Example: a 0.02 s frame at time scale 10000 adds 200 in-game seconds to now.
		/// </summary>
		private void AdvanceTime()
		{
			now = this.now.ToDateTime.AddSeconds(Time.deltaTime * timeScale).Serialize();
		}
		#endregion Time Handling

		/// <summary>
		/// Example: with safeArea.yMin at 0, any pointer at y 200 or below counts as over the bar.
		/// </summary>
		private bool MouseIsOverBottomBarUI()
			=> RootLogic.MousePosition.y <= Screen.safeArea.yMin + UI_BOTTOM_BAR_HEIGHT;

		#region Consts
		/// <summary>
		/// Every touch test here uses this 0.3-unit distance: clicked stars, reached stars, reached
		/// waypoints and encounters.
		/// </summary>
		internal const float TOUCH_DISTANCE = 0.3f;

		/// <summary>
		/// How close to a star the ship has to approach to start preloading its scene.
		/// </summary>
		private const float STAR_PRELOAD_DISTANCE = 50;

		/// <summary>
		/// How far from a preloaded star the ship has to go to unload its scene.
		/// </summary>
		private const float STAR_UNLOAD_DISTANCE = 70;

		/// <summary>
		/// How far from a recently closed star star details dialog the ship has to travel before we allow opening said dialog again.
		/// </summary>
		private const float RECENTLY_CLOSED_STAR_FORGET_DISTANCE = 10;

		private const float UI_BOTTOM_BAR_HEIGHT = 200;
		#endregion Consts
	}
	#endregion GalaxyLogic
}
