/*
 * A clamped PID controller that keeps separate memory per slot: slot 0 holds horizontal error and
 * slot 1 vertical. Each Compute call stores the error in a 32-entry ring buffer for its slot. That
 * buffer supplies the previous error for the derivative and the sum for the integral, and Reset
 * drops all history. The serialized debug fields show recent errors, their averages and the peak
 * output of the last three seconds in the Inspector.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.AI {
  public class PIDController : MonoBehaviour {
    private static readonly int MEMORY_LENGTH = 32;

    [SerializeField] private float pTerm;

    [SerializeField] private float dTerm;

    [SerializeField] private float iTerm;

    [Header("Debug")]
    [SerializeField] private float error0ForInspector;
    [SerializeField] private float error1ForInspector;
    [SerializeField] private float avgError0ForInspector;
    [SerializeField] private float avgError1ForInspector;
    [SerializeField] private Vector2 maxOutputOver3Sec;

    private float lastMaxOutputResetTime;

    private readonly Dictionary<int, Accumulator> accumulators = new Dictionary<int, Accumulator>();

    public float Compute(float error, int slot) {
      if (!accumulators.ContainsKey(slot)) {
        accumulators[slot] = new Accumulator() {
          Index = -1,
          Values = new float[MEMORY_LENGTH]
        };
      }

      var accumulator = accumulators[slot];

      var flatP = pTerm * error;
      // The derivative uses the previous call's error. On a slot's first call Index is -1, so D is
      // 0.
      var flatD = accumulator.Index != -1
                    ? dTerm * (error - accumulator.Values[accumulator.Index])
                    : 0;
      // The integral sums the last 32 errors, with unfilled entries counting as 0, and is read
      // before the new error is stored. For example, with pTerm 0.5, a first error of 1.2 gives
      // 0.6.
      var flatI = iTerm * accumulator.Values.DefaultIfEmpty(0).Sum();

      var newIndex = (accumulator.Index + 1) % MEMORY_LENGTH;
      accumulator.Values[newIndex] = error;

      accumulator.Index = newIndex;
      // Accumulator is a struct, so the copy with the new Index must be written back to the
      // dictionary.
      accumulators[slot] = accumulator;

      // Index returns to 0 once every 32 calls, which is when the debug average is refreshed.
      if (accumulator.Index == 0) {
        if (slot == 0) {
          avgError0ForInspector = accumulator.Values.Average();
        } else if (slot == 1) {
          avgError1ForInspector = accumulator.Values.Average();
        }
      }

      var output = Mathf.Clamp(flatP + flatD + flatI, -1, 1);
      if (slot == 0) {
        error0ForInspector = error;
        if (Mathf.Abs(output) > maxOutputOver3Sec.x) {
          maxOutputOver3Sec = new Vector2(Mathf.Abs(output), maxOutputOver3Sec.y);
        }
      } else if (slot == 1) {
        error1ForInspector = error;
        if (Mathf.Abs(output) > maxOutputOver3Sec.y) {
          maxOutputOver3Sec = new Vector2(maxOutputOver3Sec.x, Mathf.Abs(output));
        }
      }
      // Clears the debug peak every three seconds of game time.
      if (lastMaxOutputResetTime + 3 <= Time.time) {
        maxOutputOver3Sec = Vector2.zero;
        lastMaxOutputResetTime = Time.time;
      }

      return output;
    }

    public float ComputeHorizontal(float error) {
      return Compute(error, 0);
    }

    public float ComputeVertical(float error) {
      return Compute(error, 1);
    }

    public void Reset() {
      accumulators.Clear();
    }

    private struct Accumulator {
      public float[] Values;
      public int Index;
    }
  }
}
