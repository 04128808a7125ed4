/*
 * A HashSet that drops each item the given EntityManager unregisters; Dispose unsubscribes so the
 * manager no longer calls into the set.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.ShipSystems;

namespace LORVEVEX.Utility
{
	public class ManagedHashSet<T> : HashSet<T>, IDisposable 
	{
		private readonly EntityManager<T> manager;

		public ManagedHashSet(EntityManager<T> manager)
		{
			this.manager = manager;
			manager.RaiseUnregisteredEvent += OnUnregistered;
		}

		private void OnUnregistered(object sender, T e)
		{
			Remove(e);
		}

		public void Dispose()
		{
			if (manager != null) manager.RaiseUnregisteredEvent -= OnUnregistered;
		}
	}
}
