/*
 * Runs an object from a queue of orders and a priority-sorted set of behaviors. Each Update drops
 * completed orders and behaviors. Every 0.1 to 0.3 seconds it tries to spawn one behavior for each
 * allowed type not yet present, then sorts by priority and runs only the top behavior. OnBegin
 * fires when an order becomes first in the queue, and OnComplete when it leaves the front.
 * Behavior types come from AvailableBehaviors plus assembly types named in
 * additionalBehaviorNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Orders;
using LORVEVEX.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace LORVEVEX.AI
{
    public class BehaviorDrivenAI : MonoBehaviour
    {
        /// <summary>
        /// Set each Update to the running behavior's name, or null when no behavior exists.
        /// </summary>
        [SerializeField] private string currentBehaviorName = "";
        private readonly List<Type> forbiddenBehaviors = new List<Type>();
        /// <summary>
        /// At most one behavior per type; sorted by descending priority each Update, so index 0 is
        /// the running behavior.
        /// </summary>
        private readonly List<KeyValuePair<Type, AIBehavior>> behaviors = new List<KeyValuePair<Type, AIBehavior>>();
        private readonly LinkedList<Order> orders = new LinkedList<Order>();

        [SerializeField]
        protected string[] additionalBehaviorNames;

        [SerializeField]
        private bool loggingEnabled;
        public DebugLogger log;
        private Type[] additionalBehaviorTypes;
        /// <summary>
        /// Starts at zero, so the first Update searches for behaviors immediately.
        /// </summary>
        private float findNewBehaviorsTime;
        private static readonly Type[] BASE_BEHAVIORS = {typeof (IdleBehavior)};

        public AIBehavior CurrentBehavior
        {
            get { return behaviors.Count == 0 ? null : behaviors[0].Value; }
        }

        public Order CurrentOrder
        {
            get { return !orders.Any() ? null : orders.First(); }
        }

        public IEnumerable<Order> Orders
        {
            get {return orders.AsEnumerable();}
        }

        public AttackOrder NextAttackOrder
        {
            get { return (AttackOrder) orders.FirstOrDefault(o => o is AttackOrder); }
        }

        protected virtual void Start()
        {
            log = new DebugLogger("BDAI (" + gameObject.name + ")", () => loggingEnabled);
        }

        protected virtual IEnumerable<Type> AvailableBehaviors()
        {
            return BASE_BEHAVIORS;
        }

        /// <summary>
        /// Resolves the names once by full type name in AIBehavior's assembly; an unknown name
        /// throws, and the array is reused afterwards.
        /// </summary>
        private IEnumerable<Type> GetAdditionalBehaviors()
        {
            if (additionalBehaviorTypes == null)
            {
                var assembly = Assembly.GetAssembly(typeof(AIBehavior));
                additionalBehaviorTypes = additionalBehaviorNames.Select(fullName => assembly.GetType(fullName, throwOnError: true)).ToArray();
            }
            return additionalBehaviorTypes;
        }

        private IEnumerable<Type> GetAllBehaviors()
        {
            return additionalBehaviorNames != null && additionalBehaviorNames.Any() ? AvailableBehaviors().Concat(GetAdditionalBehaviors()) : AvailableBehaviors();
        }

        public void trace(AIBehavior behavior, string message)
        {
        }

        public void trace(string componentName, string message)
        {
        }

        public void trace(Type behaviorType, string message)
        {
        }

        public void error(AIBehavior behavior, string message)
        {
        }


        /// <summary>
        /// Queues at the back; the order begins immediately only if the queue was empty.
        /// </summary>
        public void AddOrder(Order order)
        {
            orders.AddLast(order);
            if (orders.Count == 1)
            {
                order.OnBegin();
            }
            dumpOrders();
        }

        /// <summary>
        /// The queue must not be empty, since First throws on an empty sequence.
        /// </summary>
        public void ClearFirstOrder()
        {
            orders.First().OnComplete();
            orders.RemoveFirst();
            if (orders.Any())
            {
                orders.First().OnBegin();
            }
            dumpOrders();
        }

        /// <summary>
        /// The new order begins at once; the previous front order stays queued behind it without
        /// OnComplete.
        /// </summary>
        public void InsertOrderAsFirst(Order order)
        {
            orders.AddFirst(order);
            order.OnBegin();
            dumpOrders();
        }

        /// <summary>
        /// No order receives OnComplete.
        /// </summary>
        public void ClearOrders()
        {
            orders.Clear();
        }

        protected virtual void Update()
        {
            ClearCompleteOrders();
            ClearCompleteBehaviors();
            if (Time.time >= findNewBehaviorsTime)
            {
                FindNewBehaviors();
                findNewBehaviorsTime = Time.time + UnityEngine.Random.Range(0.1f, 0.3f);
            }
            SortBehaviors();
            DumpBehaviors();
            currentBehaviorName = behaviors.Any() ? behaviors[0].Value.Name : null;
            if (behaviors.Any())
            {
                // Runs before every behavior update as a per-frame hook for subclasses.
                ResetAgent();
                behaviors[0].Value.OnUpdate();
            }
        }

        private void OnDestroy()
        {
            OnDisable();
        }

        protected virtual void ResetAgent()
        {
        }

        /// <summary>
        /// Completes every behavior without destroying it and clears the list, so the next scan
        /// after re-enabling spawns behaviors anew.
        /// </summary>
        private void OnDisable()
        {
            behaviors.ForEach(e => { e.Value.OnComplete();});
            behaviors.Clear();
        }

        private void ClearCompleteOrders()
        {
            // Loops so that several orders finishing together are all removed in one frame, each
            // successor getting OnBegin.
            while (orders.Any() && orders.First().IsComplete())
            {
                orders.First().OnComplete();
                orders.RemoveFirst();
                if (orders.Any())
                {
                    orders.First().OnBegin();
                }
            }
            dumpOrders();
        }

        private void ClearCompleteBehaviors()
        {
            // Collected into a separate list first so that behaviors is not modified while it is
            // being enumerated.
            List<KeyValuePair<Type, AIBehavior>> complete = behaviors.Where(b => b.Value.IsComplete()).ToList();
            complete.ForEach(b =>
            {
                b.Value.OnComplete();
                Destroy(b.Value);
            });
            behaviors.RemoveAll(complete.Contains);
            DumpBehaviors();
        }

        private void SortBehaviors()
        {
            // Higher priority first; List.Sort is unstable, so equal priorities may swap between
            // frames.
            behaviors.Sort((a, b) => b.Value.Priority().CompareTo(a.Value.Priority()));
        }

        private void FindNewBehaviors()
        {
            foreach (Type behaviorType in GetAllBehaviors())
            {
                if (forbiddenBehaviors.Contains(behaviorType))
                {
                    continue;
                }
                if (behaviors.Any(b => b.Key == behaviorType))
                {
                    continue;
                }
                AIBehavior behavior = BehaviorSpawner.TrySpawn(behaviorType, this);
                // A null from TrySpawn leaves the type for the next scan to try again.
                if (behavior == null)
                {
                    continue;
                }
                behaviors.Add(new KeyValuePair<Type, AIBehavior>(behaviorType, behavior));
            }
        }

        private void dumpOrders()
        {
        }

        private void DumpBehaviors()
        {
        }

        /// <summary>
        /// Appends each item followed by ", ", trims the final separator, and wraps in brackets,
        /// giving "[ a, b ]"; an empty sequence gives "[]".
        /// </summary>
        private static string printList<T>(IEnumerable<T> list, Func<T, string> extractor)
        {
            if (!list.Any())
            {
                return "[]";
            }
            var builder = new StringBuilder("[ ");
            foreach (T element in list)
            {
                builder.Append(extractor(element));
                builder.Append(", ");
            }
            builder.Remove(builder.Length - 2, 2);
            builder.Append(" ]");
            return builder.ToString();
        }

        /// <summary>
        /// Forbidden types are only skipped when spawning; behaviors of those types that are
        /// already running stay in place.
        /// </summary>
        public void ForbidBehaviors(params Type[] behavior)
        {
            forbiddenBehaviors.AddRange(behavior);
        }
    }
}
