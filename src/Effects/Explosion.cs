/*
 * Grows the child light's range at 20 units per second since Start, then destroys that light's
 * object once the range reaches 30, after about 1.5 seconds.
 */
using UnityEngine;

namespace LORVEVEX.Effects
{
public class Explosion : MonoBehaviour
{
    public float timeToLive;

    void Start() {
        startTime = Time.time;
    }

    void Update() {
        if (!end) {
            var range = GetComponentInChildren<Light>().range;
            if (range >= 30 || range < 0f) {
                Destroy(GetComponentInChildren<Light>().gameObject);
                // Keeps later frames from reaching for the destroyed light.
                end = true;
            }
            else GetComponentInChildren<Light>().range = (Time.time - startTime) * 20f;
        }
    }

    private float startTime;
    private bool end;
}
}
