/*
 * Acts as a per-scene hub. Each scene's instance registers itself by scene name in Start and then
 * exposes shared entity registries, lazily found scene objects and reactive streams for the player
 * ship and the center of the universe. Start also uses reflection to launch, as coroutines on this
 * component, the IEnumerator-returning Start method of each field's type, so those registries
 * begin running right after registration. Player ship changes flow from PlayerShipEm's change
 * event into a BehaviorSubject, and center-of-universe starts flow into a one-item replay subject,
 * so late subscribers still receive the latest value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipHUD.ContextualHelp;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Comms;
using SpaceGraphicsToolkit;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace LORVEVEX.Utility {
public class EntityManagers : MonoBehaviour {

	/// <summary>
	/// Keyed by scene name, so two loaded scenes with the same name share one slot and the later
	/// Start replaces the earlier entry.
	/// </summary>
	private static Dictionary<string, EntityManagers> instanceByScene =
		new Dictionary<string, EntityManagers>();

	private static EntityManagers instance;

	public static EntityManagers Instance {
		get {
			// Resolves by the active scene's name, so this is null while no instance for the
			// active scene has run its Start.
			return InstanceForScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}

	[SerializeField]
	private bool specialConditionsDisabled;

	[SerializeField]

	public StarshipCameraControl starshipCameraControl;

	[SerializeField]
	private SgtStarfield starfield;

	/// <summary>
	/// Returns the instance registered under sceneName, or null when none is registered.
	/// </summary>
	public static EntityManagers InstanceForScene(string sceneName) {
		if (instanceByScene.ContainsKey(sceneName)) {
			return instanceByScene[sceneName];
		}

		if (LORVEVEX.Common.RootLogic.IsRootActiveScene || !instanceByScene.ContainsKey(sceneName)) {
			return null;
		}
		
		return instanceByScene[sceneName];
	}

	private void OnApplicationQuit() {
		DebugLogger.OnApplicationQuit();
	}

	/// <summary>
	/// Builds a bare instance on a new GameObject; it is not entered in instanceByScene until Unity
	/// calls its Start, so Instance may not find it before then.
	/// </summary>
	public static EntityManagers CreateInstanceForTesting() {
		instance = new GameObject().AddComponent<EntityManagers>();

		return instance;
	}

	private void Start() {
		instance = this;

		// An earlier entry for this scene name is removed first because Dictionary.Add throws on a
		// duplicate key.
		if (instanceByScene.ContainsKey(gameObject.scene.name)) {
			instanceByScene.Remove(gameObject.scene.name);
		}
		
		instanceByScene.Add(gameObject.scene.name, this);

		// GetRuntimeFields also returns non-public fields, including those holding the
		// auto-property values below, so every manager whose type has a public Start returning
		// IEnumerator is started here, after this instance is registered.
		foreach (var field in GetType().GetRuntimeFields()) {
			MethodInfo startMethod = field.FieldType.GetMethod("Start",
				BindingFlags.Public | BindingFlags.Instance);

			// Fields whose type has no public Start, or whose Start returns something else such as
			// void, are skipped.
			if (startMethod == null || startMethod.ReturnType != typeof(IEnumerator)) {
				continue;
			}

			StartCoroutine(StartEntityManager(field.GetValue(this), startMethod));
		}
	}

	/// <summary>
	/// Invokes the manager's Start with no arguments and re-yields each step, so Unity drives it as
	/// a coroutine owned by this component; deactivating or destroying this GameObject stops all of
	/// them.
	/// </summary>
	private IEnumerator StartEntityManager(object manager, MethodInfo startMethod) {
		var enumerator = (IEnumerator) startMethod.Invoke(manager, new object[] {});

		while (enumerator.MoveNext()) {
			yield return enumerator.Current;
		}
	}

	public EntityManager<RadarTarget> radarTargets { get; } = new EntityManager<RadarTarget>();
	public SpecialConditionsEntityManager SpecialConditions { get; }
		= new SpecialConditionsEntityManager();

	public EntityManager<GravityDrain> gravityDrains { get; } = new EntityManager<GravityDrain>();

	public EntityManager<GravitySource> gravitySources { get; } =
		new EntityManager<GravitySource>();

	public EntityManager<SphereOfInfluence> spheresOfInfluence { get; } =
		new EntityManager<SphereOfInfluence>();

	public EntityManager<TurretAI> turretsUnderPlayerControl { get; } =
		new EntityManager<TurretAI>();

	public EntityManager<BaseCommsComponent> commsComponents { get; } =
		new EntityManager<BaseCommsComponent>();

	public EntityManager<EquipmentVendor> vendors { get; } = new EntityManager<EquipmentVendor>();
	public EntityManager<NebulaShape> nebulaShapes { get; } = new EntityManager<NebulaShape>();
	public EntityManager<SpaceShip> spaceShips { get; } = new EntityManager<SpaceShip>();

	public AlertEntityManager Alerts { get; } = new AlertEntityManager();
	public BulletEntityManager bullets { get; } = new BulletEntityManager();
	public KnownObjectEntityManager KnownObjectEntityManager { get; } = new KnownObjectEntityManager();

	/// <summary>
	/// A plain Subject keeps no history, so only observers subscribed when OnNext is called see a
	/// decoy launch.
	/// </summary>
	public readonly UniRx.Subject<Steering> DecoyLaunchSubject = new UniRx.Subject<Steering>();

	public SingleEntityManager<PlayerShip> PlayerShipEm { get; } = new SingleEntityManager<PlayerShip>();
	/// <summary>
	/// Starts with null, so a new subscriber immediately receives null if no player ship has been
	/// reported yet, and then each later ship.
	/// </summary>
	private readonly UniRx.BehaviorSubject<PlayerShip> playerShipSubject =
		new UniRx.BehaviorSubject<PlayerShip>(null);

	private void OnEnable() {
		// Forwards each PlayerShipEm change into playerShipSubject, which is how
		// PlayerShipObservable learns of the ship.
		PlayerShipEm.RaiseChangeEvent += (sender, ship) => { playerShipSubject.OnNext(ship); };
	}

	public SgtStarfield Starfield {
		get { return starfield; }
	}

	private UnityEngine.Canvas canvas;

	public event EventHandler<RadarTarget> RaiseRadarTargetDestroyedEvent;

	public UnityEngine.Canvas Canvas {
		get {
			// Cached after the first successful lookup; Unity's overloaded null check treats a
			// destroyed canvas as null, which triggers a new search.
			if (canvas != null) {
				return canvas;
			}

			// Scenes are scanned from the last loaded backwards. The first one with a root object
			// carrying BaseGameSceneLogic is used even if it has no root named Canvas, and then
			// null is returned. SingleOrDefault throws if that scene has two roots named Canvas.
			for (var i = SceneManager.sceneCount - 1; i >= 0; i--) {
				var scene = SceneManager.GetSceneAt(i);

				if (scene.GetRootGameObjects().FirstOrDefault((o => {
					return o.GetComponent<LORVEVEX.Common.BaseGameSceneLogic>() != null;
				})) == null) {
					continue;
				}

				canvas = scene.GetRootGameObjects().Where((o => {
					return o.name == "Canvas";
				})).Select((o => {
					return o.GetComponent<Canvas>();
				})).SingleOrDefault();

				return canvas;
			}

			// Reached only when no loaded scene has a root object with BaseGameSceneLogic.
			throw new InvalidOperationException("Unable to find Canvas :(");
		}
	}

	private GameObject consoleContainer;

	public GameObject ConsoleContainer {
		get {
			if (consoleContainer != null)
				return consoleContainer;

			// GameObject.Find only finds active objects, so an inactive or missing Console gives
			// null and the search repeats on the next call.
			var console = GameObject.Find("Console");

			if (console != null) {
				consoleContainer = console.transform.Find("UIContainer").gameObject;
			}

			return consoleContainer;
		}
	}

	public bool PlayerShipPresent {
		get { return PlayerShipEm.All().Any(); }
	}

	public Optional<GameObject> PlayerShipInstant {
		get {
			if (!PlayerShipPresent) {
				return Optional<GameObject>.Empty;
			}

			return InstantOptional<GameObject>.Of(PlayerShip);
		}
	}

	public GameObject PlayerShip {
		get {
			// First throws InvalidOperationException when no player ship is registered;
			// PlayerShipInstant and PlayerIsUsingStarshipControls check PlayerShipPresent before
			// calling this.
			return PlayerShipEm.All().First().gameObject;
		}
	}

	public IObservable<PlayerShip> PlayerShipObservable {
		get { return playerShipSubject.AsObservable(); }
	}

	private LORVEVEX.Common.BaseGameSceneLogic sceneLogic;

	public LORVEVEX.Common.BaseGameSceneLogic SceneLogic {
		get {
			// Found once by scanning loaded objects and then cached; stays null if no scene logic
			// exists.
			if (sceneLogic == null) {
				sceneLogic = Object.FindObjectOfType<LORVEVEX.Common.BaseGameSceneLogic>();
			}

			return sceneLogic;
		}
	}

	public ContextualTip DisplayedContextualTip { get; set; }

	public PlayerMessageModal PlayerMessageModal { get; set; }
	public bool SpecialConditionsDisabled { get { return specialConditionsDisabled; } }
	public CommsNetwork CommsNetwork { get; set; }

	public IObservable<CenterOfTheUniverse> CenterOfTheUniverseObservable {
		get { return centerOfTheUniverseSubject.AsObservable(); }
	}

	public ShipModDialog ShipModDialog { get; set; }

	public bool PlayerIsUsingStarshipControls {
		get {
			return PlayerShipPresent && PlayerShip.GetComponent<Steering>().isStarship;
		}
	}

	public void OnRadarTargetDestroyed(RadarTarget radarTarget) {
		// The null check skips raising the event when nothing is subscribed.
		if (RaiseRadarTargetDestroyedEvent != null) {
			RaiseRadarTargetDestroyedEvent(this, radarTarget);
		}
	}

	/// <summary>
	/// Replays the single latest value, so subscribers that arrive after the center of the universe
	/// started still receive it.
	/// </summary>
	private readonly UniRx.ReplaySubject<CenterOfTheUniverse>
		centerOfTheUniverseSubject = new UniRx.ReplaySubject<CenterOfTheUniverse>(1);

	public void OnCenterOfTheUniverseStarted(CenterOfTheUniverse centerOfTheUniverse) {
		centerOfTheUniverseSubject.OnNext(centerOfTheUniverse);
	}
  }
}
