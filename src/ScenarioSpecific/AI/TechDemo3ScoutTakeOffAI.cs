/*
 * Runs a scripted takeoff for a scout. It removes the existing ShipAI and flies straight forward
 * for five seconds using AIGoForward. It then attaches a TechDemo3ScoutAI with a random pilot
 * skill between 0.3 and 0.6 and a random aggressiveness between 0 and 1, and finally removes
 * itself.
 */
using System.Collections;
using LORVEVEX.AI;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.AI
{
/// <summary>
/// Handles the Scout AI takeoff specific to Tech Demo 3.
/// </summary>
public class TechDemo3ScoutTakeOffAI : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(doStart());
    }

    IEnumerator doStart()
    {
        // The previous AI is removed first so it cannot steer against AIGoForward during the
        // takeoff.
        Destroy(gameObject.GetComponent<ShipAI>());
        var aigf = gameObject.AddComponent<AIGoForward>();
        yield return new WaitForSeconds(5);
        Destroy(aigf);
        var techdemo3scoutai = gameObject.AddComponent<TechDemo3ScoutAI>();
        techdemo3scoutai.PilotSkill01 = Random.Range(0.3f, 0.6f);
        techdemo3scoutai.Aggressiveness01 = Random.value;
        Destroy(this);
    }
}
}
