using System;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// an entity manager that raises a change event
    /// whenever an instance is registered or unregistered.
    /// </summary>
    public class SingleEntityManager<T> : EntityManager<T>
    {

        public event EventHandler<T> RaiseChangeEvent;

        public override void Register(T item)
        {
            base.Register(item);

            // Register passes the new item; Unregister passes the item still registered, or
            // default(T), meaning no current instance.
            RaiseChangeEvent?.Invoke(this, item);
        }

        public override void Unregister(T item)
        {
            base.Unregister(item);
            
            // No event is raised during shutdown, so listeners are not called while the
            // application quits.
            if (!isQuitting)
            {
                RaiseChangeEvent?.Invoke(this, items.Count > 0 ? items[items.Count - 1] : default(T));
            }
        }
    }
}
