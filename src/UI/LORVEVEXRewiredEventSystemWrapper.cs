/*
 * Registers this Rewired event system with the EventSystemManager singleton on Start and
 * unregisters it on destruction.
 */
using Rewired.Integration.UnityUI;

namespace LORVEVEX.UI
{
	public class LORVEVEXRewiredEventSystemWrapper : RewiredEventSystem
	{
		protected override void Start()
		{
			EventSystemManager.Instance.Register(this);
			base.Start();
		}

		protected override void OnDestroy()
		{
			EventSystemManager.Instance.Unregister(this);
			base.OnDestroy();
		}
	}
}
