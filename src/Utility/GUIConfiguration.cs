/*
 * Holds Inspector-assigned prefabs, sprites, a material, a sound and an animation curve for the
 * ship HUD and targeting visuals, and exposes them through read-only properties. Other code
 * reaches it through the static instance property, which searches the loaded scenes for a
 * GuiConfiguration on demand and caches the result. Nothing here creates, validates or changes
 * these assets, so an unassigned slot simply comes back as null.
 */
using System;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.Serialization;

namespace LORVEVEX.Utility {

	/// <summary>
	/// One instance is expected; if several exist, FindObjectOfType returns one of them in no
	/// guaranteed order.
	/// </summary>
	public class GuiConfiguration : MonoBehaviour {

		private static GuiConfiguration _instance;

		[SerializeField] private Transform shipModDialogPrefab;

		[SerializeField] private Transform throttleMeterPrefab;
		/// <summary>
		/// Length and order are fixed in the Inspector, and this class does not check either.
		/// </summary>
		[SerializeField] private Sprite[] throttleMeterSprites;
		[SerializeField] private Transform debugCubePrefab;
		[SerializeField] private Image anomalyImagePrefab;
		[SerializeField] private AudioSource anomalyDetectedSound;
		[SerializeField] private Transform missileWidgetPrefab;
		[SerializeField] private GameObject subsystemIconPrefab;
		[SerializeField] private GameObject vehicleImagePrefab;
		[SerializeField] private Sprite defaultVehicleImageSprite;
		[SerializeField] private Transform mouseCursorPrefab;
		[SerializeField] private Material wreckMaterial;
		[SerializeField] private ToastMessage toastMessagePrefab;

		/// <summary>
		/// FormerlySerializedAs keeps the reference saved under the old name tutorialOverlayPrefab,
		/// so existing scenes and prefabs keep their value after the rename.
		/// </summary>
		[FormerlySerializedAs("tutorialOverlayPrefab")] [SerializeField]
		private BlinkingOverlay blinkingOverlayPrefab;

		/// <summary>
		/// Header only adds a caption above the following fields in the Inspector and has no effect
		/// at runtime.
		/// </summary>
		[Header("Targeting")]
		[SerializeField]
		private GameObject targetingRectImagePrefab;

		[SerializeField] private GameObject targetingTrackerImagePrefab;
        [SerializeField] private Sprite targetingTrackerNormalSprite;
        [SerializeField] private Sprite targetingTrackerDontShootSprite;
		[SerializeField] private GameObject targetingArrowImagePrefab;
		[SerializeField] private Transform gunsLaserPointerDotPrefab;
		[SerializeField] private Transform missileLockIndicatorPrefab;
		[SerializeField] private Sprite targetingSubsystemVisibleSprite;
		[SerializeField] private Sprite targetingSubsystemObstructedSprite;
		[SerializeField] private Transform targetingSubsystemMarkerPrefab;

		[Header("Component stats")]
		[SerializeField]
		private AnimationCurve accuracyFromSpread;

		public static GuiConfiguration instance {
			get {
				// Unity's null check treats a destroyed instance as null, so a new search runs.
				// The search covers only active objects and yields null when none is loaded.
				if (_instance == null) {
					_instance = Object.FindObjectOfType<GuiConfiguration>();
				}

				return _instance;
			}
		}

		public Image AnomalyImagePrefab { get { return anomalyImagePrefab; } }
		public AudioSource AnomalyDetectedSound { get { return anomalyDetectedSound; } }
		public Transform GunsLaserPointerDotPrefab { get { return gunsLaserPointerDotPrefab; } }
		public Transform ShipModDialogPrefab { get { return shipModDialogPrefab; } }
		public Transform ThrottleMeterPrefab { get { return throttleMeterPrefab; } }

		/// <summary>
		/// Returns the array itself, so a caller that writes into it changes it for every other
		/// caller.
		/// </summary>
		public Sprite[] ThrottleMeterSprites { get { return throttleMeterSprites; } }
		public Transform DebugCubePrefab { get { return debugCubePrefab; } }
		public Transform MissileWidgetPrefab { get { return missileWidgetPrefab; } }
		public GameObject SubsystemIconPrefab { get { return subsystemIconPrefab; } }
		public GameObject VehicleImagePrefab { get { return vehicleImagePrefab; } }
		public Sprite DefaultVehicleImageSprite { get { return defaultVehicleImageSprite; } }

		public Transform MouseCursorPrefab {
			get { return mouseCursorPrefab; }
		}

		public GameObject TargetingRectImagePrefab {
			get { return targetingRectImagePrefab; }
		}

		public GameObject TargetingTrackerImagePrefab {
			get { return targetingTrackerImagePrefab; }
		}

		public GameObject TargetingArrowImagePrefab {
			get { return targetingArrowImagePrefab; }
		}

		public Transform MissileLockIndicatorPrefab {
			get { return missileLockIndicatorPrefab; }
		}

		public Material WreckMaterial { get { return wreckMaterial; } }
		public AnimationCurve AccuracyFromSpread { get { return accuracyFromSpread; } }
        public Sprite TargetingTrackerNormalSprite { get { return targetingTrackerNormalSprite; } }
        public Sprite TargetingTrackerDontShootSprite { get { return targetingTrackerDontShootSprite; } }
		public ToastMessage ToastMessagePrefab { get { return toastMessagePrefab; } }
		public BlinkingOverlay BlinkingOverlayPrefab { get { return blinkingOverlayPrefab; } }
		public Sprite TargetingSubsystemVisibleSprite { get { return targetingSubsystemVisibleSprite; } }
		public Sprite TargetingSubsystemObstructedSprite { get { return targetingSubsystemObstructedSprite; } }
		public Transform TargetingSubsystemMarkerPrefab { get { return targetingSubsystemMarkerPrefab; } }
	}
}
