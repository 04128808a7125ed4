/*
 * Keeps a list of items in step with each item's link to a host. Add and Remove update the list,
 * then set or clear the item's host through the supplied setter, run the subscribe or unsubscribe
 * callback and raise an event. OnPropertyChange applies a host change reported for an item and
 * does not call the setter. Contains checks make duplicates and absent items no-ops on every path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Utility.Collections {
    [Serializable]
    public class BiDirectionalList<T, HOST> : IEnumerable<T> where HOST : class {
        
        [SerializeField]
        private readonly HOST parent;
        
        [SerializeField]
        private readonly List<T> items = new List<T>();
        
        [SerializeField]
        private readonly Action<T, HOST> SetFieldInTFunc;
        
        [SerializeField]
        private readonly Action<T> fieldSubscribeAction;
        
        [SerializeField]
        private readonly Action<T> fieldUnsubscribeAction;
        
        public event EventHandler<T> RaiseAddEvent;
        public event EventHandler<T> RaiseRemoveEvent;

        public BiDirectionalList(HOST parent, Action<T, HOST> setFieldInTFunc, Action<T> fieldSubscribeAction, Action<T> fieldUnsubscribeAction) {
            this.parent = parent;
            this.SetFieldInTFunc = setFieldInTFunc;
            this.fieldSubscribeAction = fieldSubscribeAction;
            this.fieldUnsubscribeAction = fieldUnsubscribeAction;
        }

        public void Add(T item) {
            // The item is in the list before the setter runs, so if setting the host leads back
            // into OnPropertyChange, its Contains check finds the item and does nothing.
            if (!items.Contains(item)) {
                items.Add(item);
                SetFieldInTFunc(item, parent);
                fieldSubscribeAction(item);
                RaiseAddEvent?.Invoke(this, item);
            }
        }

        public void Remove(T item) {
            if (items.Contains(item)) {
                // The item is removed before its host is cleared, so a re-entrant OnPropertyChange
                // with a null host finds nothing to remove.
                items.Remove(item);
                SetFieldInTFunc(item, null);
                fieldUnsubscribeAction(item);
                RaiseRemoveEvent?.Invoke(this, item);
            }
        }

        public void OnPropertyChange(object sender, HOST newHost) {
            T item = (T) sender;
            // This is a reference comparison, since HOST is only constrained to class; any other
            // host, null included, counts as leaving.
            if (newHost == parent) {
                if (!items.Contains(item)) {
                    items.Add(item);
                    fieldSubscribeAction(item);
                    RaiseAddEvent?.Invoke(this, item);
                }
            } else {
                if (items.Contains(item)) {
                    items.Remove(item);
                    fieldUnsubscribeAction(item);
                    RaiseRemoveEvent?.Invoke(this, item);
                }
            }
        }

        public T this[int index] => items[index];

        public T First => !items.Any() ? default : items[0];

        public T Last => !items.Any() ? default : items[items.Count - 1];

        public int Count => items.Count;

        /// <summary>
        /// This is the live list for the Linq helpers; changing it directly skips the setter, the
        /// callbacks and the events.
        /// </summary>
        internal List<T> InnerList => items;
        
        public IEnumerator<T> GetEnumerator() {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return items.GetEnumerator();
        }
    }
}
