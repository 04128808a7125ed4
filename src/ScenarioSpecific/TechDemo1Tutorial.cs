/*
 * Runs the scripted tutorial for the td1 scene. It waits for the player ship, pauses the scene
 * logic, then runs flight, combat and rearm lessons in turn. Each lesson shows a toast and polls
 * game state every frame until the player does what it asks. Start pumps each lesson's enumerator
 * inline, so all of them live inside one coroutine. MonitorPlayerShip runs beside them and keeps
 * the ship fuelled. The blinkingOverlay field holds the highlight currently tracked.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ScenarioSpecific.AI.Behaviors;
using LORVEVEX.ScenarioSpecific.Tutorial;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityExtensions;
using Random = UnityEngine.Random;

namespace LORVEVEX.ScenarioSpecific
{
	public class TechDemo1Tutorial : MonoBehaviour
	{
		[SerializeField]
		private Canvas canvas;

		[SerializeField]
		private ControlsOverlay controlsOverlay;

		[Header("Flight school"),SerializeField]
		private Transform hoopsContainer;

		[SerializeField]
		private TutorialHoop stepOnItHoop;

		[SerializeField]
		private TutorialHoop finishHoop;

		[Header("Targeting & guns"), SerializeField]
		private Sprite targetLeadSprite;

		[SerializeField]
		private Transform targetDronePrefab;

		[SerializeField]
		private BaseMissile missileToLoad;

		/// <summary>
		/// Stays zero until FlightSchoolRoutine sets it; Update treats zero as "not set yet" and
		/// otherwise pins the hoops at this offset from the station.
		/// </summary>
		private Vector3 hoopsStationOffset;

		private TechDemo1GameLogic gameLogic;

		private PlayerShip playerShip;

		private BlinkingOverlay blinkingOverlay;

		/// <summary>
		/// Polls at each end of frame until EntityManagers exists and reports a player ship,
		/// because every later step dereferences that ship.
		/// </summary>
		private IEnumerator Start()
		{
			while ((EntityManagers.Instance == null) || (!EntityManagers.Instance.PlayerShipPresent))
			{
				yield return new WaitForEndOfFrame();
			}

			gameLogic = EntityManagers.Instance.SceneLogic as TechDemo1GameLogic;
			gameLogic.PauseForTutorial();

			playerShip = EntityManagers.Instance.PlayerShip.GetComponent<PlayerShip>();

			// The bay starts empty so the missile lessons control exactly what is loaded;
			// CombatSchoolRoutine later tops it up with missileToLoad.
			EmptyMissileBay();

			StartCoroutine(MonitorPlayerShip());

			// Yielding each sub-routine's Current from Start keeps them in this one coroutine:
			// waits like WaitForSeconds still apply, and StopAllCoroutines halts whichever lesson
			// is running.
			var currentRoutine = FlightSchoolRoutine();
			while (currentRoutine.MoveNext()) yield return currentRoutine.Current;

			currentRoutine = CombatSchoolRoutine();
			while (currentRoutine.MoveNext()) yield return currentRoutine.Current;

			currentRoutine = RearmSchoolRoutine();
			while (currentRoutine.MoveNext()) yield return currentRoutine.Current;

			gameLogic.ResumeAfterTutorial();
		}

		private IEnumerator MonitorPlayerShip()
		{
			while (true)
			{
				// A destroyed ship compares equal to null in Unity; the tutorial scene is then
				// unloaded, and StopAllCoroutines ends Start and this loop too.
				if (playerShip == null)
				{
					SceneManager.UnloadSceneAsync("td1 tutorial");
					StopAllCoroutines();
					yield break;
				}
				// Refills whenever relative fuel drops below 0.1 (e.g. 0.09), so the engines never
				// stall during the lessons.
				if (playerShip.Components.Steering.RelativeFuelLeft < 0.1f)
				{
					playerShip.Components.Steering.Refuel();
				}
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Stops every tutorial coroutine, clears the player's target, removes the tracked
		/// highlight and toast, and hands control back to the game logic.
		/// </summary>
		public void AbortTutorial()
		{
			StopAllCoroutines();
			playerShip.GetComponent<ShipSystems.Targeting>().Target = null;
			DestroyBlinkingOverlay();
			ToastMessage.DismissCurrentlyDisplayed();
			gameLogic.ResumeAfterTutorial();
			// Each hoop is flagged destroyed for radar and hidden; any exception from this loop is
			// swallowed, after the resume above has already run.
			try
			{
				hoopsContainer.Children().ForEach(c =>
				{
					c.GetComponent<RadarTarget>().IsDestroyed = true;
					c.gameObject.SetActive(false);
				});
			}
			catch (Exception)
			{
			}
		}

		private IEnumerator FlightSchoolRoutine()
		{
			var firstHoop = hoopsContainer.GetChild(0);
			// The ship is put 90 units behind the first hoop and turned toward a point 2000 units
			// further back, so it faces away from the hoop and must turn round.
			playerShip.transform.position = firstHoop.transform.position - 90f * firstHoop.transform.forward;
			playerShip.transform.LookAt(firstHoop.transform.position - 2000f * firstHoop.transform.forward, Vector3.up);

			yield return new WaitForEndOfFrame();

			// Taken one frame after the move; from here on Update keeps the hoops at this offset
			// from the station.
			hoopsStationOffset = hoopsContainer.transform.position - gameLogic.StationPosition;

			var originalRotation = playerShip.transform.rotation;
			// A 1e10 s delay keeps the toast up until it is dismissed by hand; the numbers are
			// control ids for controlsOverlay.
			ShowTutorialMessage("Welcome!", "Try looking around.", 5, 4).WithDelay(1e10f);
			// Ends once the ship has turned at least 40 degrees from its starting rotation.
			while (Quaternion.Angle(originalRotation, playerShip.transform.rotation) < 40f)
			{
				yield return new WaitForEndOfFrame();
			}

			ToastMessage.DismissCurrentlyDisplayed();

			SpawnBlinkingOverlay(GameObject.Find("Target Arrow(Clone)").transform);

			ShowTutorialMessage("Look where the arrow is pointing.", "It always shows the direction to your target.").WithDelay(1e10f);
			// Local z is the ship's forward axis, so this waits until the hoop lies roughly ahead.
			while (playerShip.transform.LocalTowards(firstHoop).z < .9f)
			{
				// If the tracked overlay is gone, for example destroyed along with its parent
				// arrow, it is attached to whichever arrow exists now.
				if ((blinkingOverlay == null) && (GameObject.Find("Target Arrow(Clone)") != null))
				{
					SpawnBlinkingOverlay(GameObject.Find("Target Arrow(Clone)").transform);
				}
				yield return new WaitForEndOfFrame();
			}

			ToastMessage.DismissCurrentlyDisplayed();

			ShowTutorialMessage("Let's get moving!", "Fly through the hoops.", 6).WithDelay(1e10f);
			while (!firstHoop.GetComponent<TutorialHoop>().IsCleared)
			{
				yield return new WaitForEndOfFrame();
			}

			ToastMessage.DismissCurrentlyDisplayed();

			// Both hints are queued with the default 15 s delay and not awaited; the routine goes
			// straight on to wait for the afterburner hoop.
			ShowTutorialMessage("Change the camera.", 26);
			ShowTutorialMessage("Roll your ship.", 7);

			while (!stepOnItHoop.IsActive)
			{
				yield return new WaitForEndOfFrame();
			}

			ShowTutorialMessage("Step on it!", "Use the afterburner to fly faster.", 9);

			while (!finishHoop.IsCleared)
			{
				yield return new WaitForEndOfFrame();
			}

			ShowTutorialMessage("Great!", "Now you know how to fly.");
			yield return new WaitForSeconds(3f);
		}

		private IEnumerator CombatSchoolRoutine()
		{
			var target = Instantiate(targetDronePrefab);
			// This first drone has its AI removed; the later "moving hostile" keeps its AI.
			Destroy(target.GetComponent<ShipAI>());
			// The drones spawn at random points on spheres of growing radius around the ship: 100,
			// 100, 500, then 1000 units.
			target.transform.position = playerShip.transform.position + 100f * Random.onUnitSphere;
			var subRoutine = TellPlayerToTarget(target, "hostile");
			while (subRoutine.MoveNext()) yield return subRoutine.Current;

			ToastMessage.DismissCurrentlyDisplayed();
			ShowTutorialMessage("Destroy the hostile.", 8);

			while (!target.GetComponent<RadarTarget>().IsDestroyed)
			{
				yield return new WaitForEndOfFrame();
			}

			ToastMessage.DismissCurrentlyDisplayed();
			ShowTutorialMessage("Change gun firing mode.", "Try out different modes", 12);
			// Blocks until the firing-mode toast has run its 15 s default and the queue is empty.
			while (!ToastMessage.IsQueueEmpty)
			{
				yield return new WaitForEndOfFrame();
			}

			target = Instantiate(targetDronePrefab);
			target.transform.position = playerShip.transform.position + 100f * Random.onUnitSphere;
			subRoutine = TellPlayerToTarget(target, "moving hostile");
			while (subRoutine.MoveNext()) yield return subRoutine.Current;

			ShowTutorialMessage("Destroy the moving hostile", "Aim for the lead indicator").WithImage(targetLeadSprite);
			while (!target.GetComponent<RadarTarget>().IsDestroyed)
			{
				yield return new WaitForEndOfFrame();
			}
			ToastMessage.DismissCurrentlyDisplayed();

			target = Instantiate(targetDronePrefab);
			target.transform.position = playerShip.transform.position + 500f * Random.onUnitSphere;
			subRoutine = TellPlayerToTarget(target, "other hostile");
			while (subRoutine.MoveNext()) yield return subRoutine.Current;

			ShowTutorialMessage("Launch missile", "Wait for lock-on before launching", 10);
			while (!target.GetComponent<RadarTarget>().IsDestroyed)
			{
				// If the count is 1 it becomes 2, and from 0 it climbs back over two frames, so
				// missiles never run out while this target lives.
				if (playerShip.Components.Guns.MissileBay.Count(missileToLoad) <= 1)
				{
					playerShip.Components.Guns.MissileBay.Put(missileToLoad, 1);
				}
				yield return new WaitForEndOfFrame();
			}

			ToastMessage.DismissCurrentlyDisplayed();

			target = Instantiate(targetDronePrefab);
			target.transform.position = playerShip.transform.position + 1000f * Random.onUnitSphere;
			var targetShipAi = target.GetComponent<ShipAI>();
			// The final drone has two behaviors forbidden and no hostile races, so it holds fire
			// until Race.PLAYER is added five seconds after the duel toast.
			targetShipAi.ForbidBehaviors(typeof(MoveBackAndForthBehavior), typeof(WithdrawBehavior));
			targetShipAi.HostileRaces.Clear();

			playerShip.Components.Guns.MissileBay.Put(missileToLoad, 5);
			subRoutine = TellPlayerToTarget(target, "final hostile");
			while (subRoutine.MoveNext()) yield return subRoutine.Current;

			ShowTutorialMessage("Duel!", "Launch decoys to evade missiles.", 11);

			yield return new WaitForSeconds(5);
			targetShipAi.HostileRaces.Add(Race.PLAYER);
			while (!target.GetComponent<RadarTarget>().IsDestroyed)
			{
				// At 5 hp or less the drone loses its AI and ceases fire, so the duel cannot kill
				// the player; the loop still waits for the player's kill.
				if (playerShip.Components.Damage.hp <= 5)
				{
					if (target.GetComponent<ShipAI>() != null)
					{
						Destroy(target.GetComponent<ShipAI>());
					}

					target.GetComponentInChildren<Guns>().CeaseFire(true);
				}

				yield return new WaitForEndOfFrame();
			}

			ShowTutorialMessage("Well done!", "Now you know how to fight.");
			yield return new WaitForSeconds(5f);
		}

		/// <summary>
		/// Shows an open-ended toast, then polls until the player's selected target resolves to the
		/// same RadarTarget as the given transform.
		/// </summary>
		private IEnumerator TellPlayerToTarget(Transform target, string targetName)
		{
			ToastMessage.DismissCurrentlyDisplayed();
			var toast = ShowTutorialMessage("Target the " + targetName + ".", 23).WithDelay(1e10f);
			while ((playerShip.Components.Targeting.Target == null) || (playerShip.Components.Targeting.Target.RadarTarget != target.GetComponent<RadarTarget>()))
			{
				yield return new WaitForEndOfFrame();
			}
			// This toast itself: with the target already chosen, the one displayed is still the
			// previous toast, fading out, and this one would stay up for good.
			toast.Dismiss();
		}

		private IEnumerator RearmSchoolRoutine()
		{
			yield return new WaitForSeconds(5f);

			hoopsContainer.gameObject.SetActive(false);

			// Within 4000 units (distance minus 1000 at most 3000) the ship is pushed out to 3100
			// units along its current bearing; e.g. 2500 becomes 3100, while 4500 is left alone.
			var distanceToStation = playerShip.transform.DistanceTo(gameLogic.StationPosition);
			if (distanceToStation - 1000f <= 3000f)
			{
				playerShip.transform.position = gameLogic.StationPosition + (playerShip.transform.position - gameLogic.StationPosition).normalized * 3100f;
			}

			var subRoutine = TellPlayerToTarget(gameLogic.Station.transform, "space station");
			while (subRoutine.MoveNext()) yield return subRoutine.Current;

			ShowTutorialMessage("Fly to the space station.").WithDelay(5);
			while (!ToastMessage.IsQueueEmpty)
			{
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(3);
			ShowTutorialMessage("Watch your fuel", "If you run out, engines will stop.").WithDelay(10);
			// The fuel bar stays highlighted for as long as the 10 s fuel toast keeps the queue
			// non-empty.
			SpawnBlinkingOverlay(GameObject.Find("Power Meter Fuel Bar Template(Clone)").transform);
			while (!ToastMessage.IsQueueEmpty)
			{
				yield return new WaitForEndOfFrame();
			}
			DestroyBlinkingOverlay();

			yield return new WaitForSeconds(3);
			ShowTutorialMessage("Continue flying to the space station.").WithDelay(7);
			ShowTutorialMessage("Toggle selected missile.", 44);
			while (playerShip.transform.DistanceTo(gameLogic.StationPosition) > 1000f)
			{
				yield return new WaitForEndOfFrame();
			}

			// With nothing to refill, 100 fuel is burned so the refuel step below has something to
			// wait for.
			if (playerShip.GetComponent<Steering>().FuelToRefill.isNearZero())
			{
				playerShip.GetComponent<Steering>().BurnFuel(100f);
			}

			ShowTutorialMessage("Open the ship dialog", 21);
			while (EntityManagers.Instance.ShipModDialog == null || !EntityManagers.Instance.ShipModDialog.gameObject.activeInHierarchy)
			{
				yield return new WaitForEndOfFrame();
			}

			// Keeps the dialog open through the guided steps; closing is allowed again just before
			// the final button.
			EntityManagers.Instance.ShipModDialog.ProhibitModalClose = true;
			ToastMessage.DismissCurrentlyDisplayed();

			var smd = EntityManagers.Instance.ShipModDialog;
			SpawnBlinkingOverlay(smd.transform.Find("Actions/Repair All Button"));
			ShowTutorialMessage("Repair and refuel your ship");
			while (playerShip.GetComponent<Steering>().FuelToRefill.isNotNearZero())
			{
				yield return new WaitForEndOfFrame();
			}
			ToastMessage.DismissCurrentlyDisplayed();
			DestroyBlinkingOverlay();

			ShowTutorialMessage("Upgrade the reactor in your ship", "Drag it from the component list to ship's grid").WithDelay(30);
			SpawnBlinkingOverlay(smd.transform.Find("Components view/Scroll View/Viewport/Content/Corvette reactor"));
			// Any drag starting counts here; the next loop checks for the reactor by its GuiName.
			while (smd.DraggedObject == null)
			{
				yield return new WaitForEndOfFrame();
			}
			ToastMessage.DismissCurrentlyDisplayed();
			DestroyBlinkingOverlay();

			SpawnBlinkingOverlay(smd.transform.Find("Components view/Ship Image/Reactor"));
			while (!playerShip.GetComponent<EquipmentGrids>().Components.Any(c => c.GuiName == "Corvette reactor"))
			{
				yield return new WaitForEndOfFrame();
			}
			ToastMessage.DismissCurrentlyDisplayed();

			ShowTutorialMessage("Restock missiles");
			SpawnBlinkingOverlay(smd.transform.Find("Tab panel/Ammunition"));
			// The Ammunition view becoming active means the player has switched to that tab.
			while (!smd.transform.Find("Ammunition view").gameObject.activeInHierarchy)
			{
				yield return new WaitForEndOfFrame();
			}
			DestroyBlinkingOverlay();

			SpawnBlinkingOverlay(smd.transform.Find("Ammunition view/vendor list/Viewport/Content/Viper VT"));
			while (smd.DraggedObject == null)
			{
				yield return new WaitForEndOfFrame();
			}
			DestroyBlinkingOverlay();

			SpawnBlinkingOverlay(smd.transform.Find("Ammunition view/ship list/Viewport"));
			// Free volume is sampled once; the loop ends once it has changed, i.e. the bay's
			// contents changed.
			var volumeFree = playerShip.GetComponent<SpaceShip>().Guns.MissileBay.VolumeFree;
			while ((playerShip.GetComponent<SpaceShip>().Guns.MissileBay.VolumeFree - volumeFree).isNearZero())
			{
				yield return new WaitForEndOfFrame();
			}
			DestroyBlinkingOverlay();

			ToastMessage.DismissCurrentlyDisplayed();

			// Remembered (under the key MelvoVexSettings reads) once the last step is reached, not
			// at the end of Start: pressing "Start wave 1" aborts the tutorial (see
			// TechDemo1GameLogic.StartNextWave), so that end is never reached.
			PlayerPrefs.SetInt("td1SkipTutorial", 1);
			ShowTutorialMessage("Start the mission!");
			SpawnBlinkingOverlay(smd.transform.Find("Actions/Start wave 1"));
			EntityManagers.Instance.ShipModDialog.ProhibitModalClose = false;
			// Ends once the "Start wave 1" button is no longer found under the dialog.
			while (smd.transform.Find("Actions/Start wave 1") != null)
			{
				yield return new WaitForEndOfFrame();
			}
			ToastMessage.DismissCurrentlyDisplayed();
		}

		/// <summary>
		/// Moves the hoops with the station each frame once the offset is set.
		/// </summary>
		private void Update()
		{
			if (hoopsStationOffset != Vector3.zero)
			{
				hoopsContainer.transform.position = gameLogic.StationPosition + hoopsStationOffset;
			}
		}

		private void EmptyMissileBay()
		{
			BaseMissile missile;
			// Takes one missile per pass until FindAnyMissile returns null.
			do
			{
				missile = playerShip.Components.Guns.MissileBay.FindAnyMissile();
				if (missile != null)
				{
					playerShip.Components.Guns.MissileBay.Take(missile, 1);
				}
			} while (missile != null);
		}

		/// <summary>
		/// Base toast: 15 s delay, top-aligned; the other overloads build on it.
		/// </summary>
		private ToastMessage ShowTutorialMessage(string title, string subtitle = null)
		{
			return ToastMessage
				.Show(title, subtitle, canvas)
				.WithDelay(15)
				.WithAlignTop();
		}

		/// <summary>
		/// The controls overlay shows the given action ids while the toast is up and hides when it
		/// is dismissed.
		/// </summary>
		private ToastMessage ShowTutorialMessage(string title, string subtitle, params int[] actions)
		{
			return ShowTutorialMessage(title, subtitle)
				.WithShowAction(() => controlsOverlay.Show(actions))
				.WithDismissAction(() => controlsOverlay.Hide());
		}

		/// <summary>
		/// An int second argument binds here rather than to the subtitle overload, e.g. ("Roll your
		/// ship.", 7).
		/// </summary>
		private ToastMessage ShowTutorialMessage(string title, params int[] actions)
		{
			return ShowTutorialMessage(title, null, actions);
		}

		private void SpawnBlinkingOverlay(Transform parent)
		{
			// Only the newest overlay is tracked; DestroyBlinkingOverlay removes just that one.
			blinkingOverlay = Instantiate(GuiConfiguration.instance.BlinkingOverlayPrefab, parent);
		}

		private void DestroyBlinkingOverlay()
		{
			// Unity's null check also covers an overlay destroyed together with its parent.
			if (blinkingOverlay != null)
			{
				Destroy(blinkingOverlay.gameObject);
			}
		}
	}
}
