using UnityEngine;

namespace LORVEVEX.OuterSpace
{
	/// <summary>
	/// A planet is a large celestial body that has a gravity source and a sphere of influence
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(GravitySource))]
	[RequireComponent(typeof(SphereOfInfluence))]
	public class Planet : MonoBehaviour
	{

	}
}
