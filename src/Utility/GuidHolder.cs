/*
 * Gives a component a Guid, generating a new one in Start when the value is still Guid.Empty, and
 * finds a holder by that Guid by scanning all loaded GuidHolder objects.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityExtensions;
using Object = UnityEngine.Object;

namespace LORVEVEX.Utility {
public class GuidHolder : MonoBehaviour {

	[SerializeField]
	private Guid guid;

	public Guid Guid { get { return guid; } }

	protected virtual void Start() {
		if (guid == Guid.Empty) {
			guid = Guid.NewGuid();
		}
	}

	public static Optional<GuidHolder> FindByGuid(Guid guid) {
		return Object.FindObjectsOfType<GuidHolder>()
			.Where(holder => holder.guid == guid).SelectSingle();
	}
}
}
