/*
 * Holds a list of registered items and raises an event on each Register and Unregister. Subclasses
 * extend both and can override All and the Start coroutine hook. Once the application begins
 * quitting, registration changes are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class EntityManager<T>
    {
        protected readonly List<T> items = new List<T>();

        protected bool isQuitting = false;
        protected readonly DebugLogger log;

        
        public EntityManager()
        {
            // The logger name is the runtime type name, with the first generic argument appended
            // if there is one. A plain EntityManager<Bullet> is named EntityManager`1<Bullet>,
            // while BulletEntityManager has no generic argument and keeps its own name.
            log = new DebugLogger(
                GetType().Name
                + (GetType().GenericTypeArguments.Length == 0
                    ? ""
                    : "<" + GetType().GenericTypeArguments[0].Name + ">")
            );

            Application.quitting += () => isQuitting = true;
        }

        public event EventHandler<T> RaiseRegisterEvent;
        public event EventHandler<T> RaiseUnregisteredEvent;

        public virtual void Register(T item)
        {
            if (isQuitting)
            {
                return;
            }

            // Duplicates are allowed. Unregister removes only the first match and raises its event
            // even when nothing was removed.
            items.Add(item);
            RaiseRegisterEvent?.Invoke(this, item);
        }

        public virtual void Unregister(T item)
        {
            if (isQuitting)
            {
                return;
            }

            items.Remove(item);
            RaiseUnregisteredEvent?.Invoke(this, item);
        }

        public virtual List<T> All()
        {
            // Returns the internal list itself, not a copy.
            return items;
        }

        public virtual IEnumerator Start()
        {
            yield break;
        }

        private string itemDebugName(T item)
        {
            var name = item.GetType().GetProperties()
                .Where(p => p.Name == "DebugName")
                .Select(p => (string) p.GetValue(item))
                .SingleOrDefault();

            return name ?? item.ToString();
        }
    }
}
