/*
 * Holds a credit balance and tallies every change made through Credits into running spent and
 * earned totals.
 */
using UnityEngine;

namespace LORVEVEX.Common {
    public class CreditsHolder : MonoBehaviour {
        [SerializeField] private int credits;
        private int totalSpent;
        private int totalEarned;
        
        public int Credits {
            get => credits;
            set {
                // Example: credits 100, set to 40 adds 60 to spent; then set to -20 adds 60 more,
                // but the balance is clamped to 0.
                if (value < credits) {
                    totalSpent += credits - value;
                } else {
                    totalEarned += value - credits;
                }
                credits = Mathf.FloorToInt(Mathf.Max(0, value));
            }
        }
        
        public int TotalSpent => totalSpent;
        public int TotalEarned => totalEarned;
    }
}
