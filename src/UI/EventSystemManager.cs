/*
 * Keeps a stack of registered Rewired event systems in which only the latest one stays active.
 * Registering deactivates all earlier systems and selects the new one's first selected object;
 * unregistering the top system reactivates and reselects the one below it. Each LateUpdate
 * restores the top system's first selected object whenever its selection becomes null.
 */
using System.Linq;
using Castle.Components.DictionaryAdapter;
using Rewired.Integration.UnityUI;
using UnityEngine;

namespace LORVEVEX.UI
{
	public class EventSystemManager : MonoBehaviour
	{
		/// <summary>
		/// Set by the latest Awake; the event system wrappers reach the manager through it when
		/// they start and when they are destroyed.
		/// </summary>
		private static EventSystemManager instance;
		public static EventSystemManager Instance
		{
			get { return instance; }
		}
		
		private EditableList<RewiredEventSystem> eventSystems = new EditableList<RewiredEventSystem>();

		void Awake()
		{
			instance = this;
		}

		void LateUpdate()
		{
			if (!eventSystems.Any())
				return;
			
			var master = eventSystems.Last();
			if (master.currentSelectedGameObject == null)
			{
				master.SetSelectedGameObject(master.firstSelectedGameObject);
			}
		}

		public void Register(RewiredEventSystem eventSystem)
		{
			eventSystems.ForEach(s =>
			{
				s.gameObject.SetActive(false);
			});
			eventSystems.Add(eventSystem);
			eventSystem.SetSelectedGameObject(eventSystem.firstSelectedGameObject);
		}

		public void Unregister(RewiredEventSystem eventSystem)
		{
			var index = eventSystems.IndexOf(eventSystem);
			if (index == -1)
				return;
			
			// Only removing the top entry hands control back to the one below; removing a lower
			// entry simply drops it.
			if (eventSystems.Count > 1 && index == eventSystems.Count - 1)
			{
				var previous = eventSystems[index - 1];
				previous.gameObject.SetActive(true);
				previous.SetSelectedGameObject(previous.firstSelectedGameObject);
			}
			
			eventSystems.RemoveAt(index);
		}
	}
}
