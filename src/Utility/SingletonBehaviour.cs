using UnityEngine;
using LORVEVEX.Common;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// Singleton class that reports an error when more than one instance
    /// exists at the same time.
    /// </summary>
    /// <typeparam name="Self"></typeparam>
    public class SingletonBehaviour<Self> : MonoBehaviour where Self : MonoBehaviour
    {
        private static Self instance;
        public static Self Instance { get { return instance; } }

        private void Awake()
        {
            if (instance != null)
            {
                Debug.LogError("Only one instance of " + typeof(Self).Name + " may exist at the same time.");
            }
            // A later instance replaces the earlier one after the error is logged, and nothing
            // clears the reference when the instance is destroyed.
            instance = this as Self;
        }
    }
}
