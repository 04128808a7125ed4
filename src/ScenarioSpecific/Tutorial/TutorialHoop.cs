/*
 * Runs a chain of tutorial hoops that the player flies through in order. Each hoop links to the
 * next one, which is taken from the next sibling when none is assigned. Only the active hoop is
 * made the player's target and flashes. When the player ship passes through it, the hoop activates
 * the next one, marks itself cleared and removes itself from radar. After the last hoop, the
 * player's target is cleared.
 */
using System.Collections;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LORVEVEX.ScenarioSpecific.Tutorial
{
public class TutorialHoop : MonoBehaviour
{
    [SerializeField]
    bool isActive;
    [SerializeField]
    TutorialHoop nextHoop;
    [SerializeField]
    AudioClip passSound;

    bool isCleared;
    MeshRenderer meshRenderer;

    public bool IsActive => isActive;
    public bool IsCleared => isCleared;
    
    /// <summary>
    /// Inactive hoops poll every 0.1 seconds until an earlier hoop activates them and a player ship
    /// exists. The hoop then forces the player's sensor to detect it, makes it the target and
    /// starts flashing.
    /// </summary>
    IEnumerator Start()
    {
        if (nextHoop != null)
            transform.LookAt(nextHoop.transform, Vector3.up);

        while (!isActive || !EntityManagers.Instance.PlayerShipPresent)
            yield return new WaitForSeconds(0.1f);
        
        if (EntityManagers.Instance.PlayerShipPresent)
        {
            var playerShip = EntityManagers.Instance.PlayerShip;
            var targeting = playerShip.GetComponent<Targeting>();
            var sensor = playerShip.GetComponent<Sensor>();
            targeting.Target = sensor.ForceDetectObject(GetComponent<RadarTarget>());
        }

        meshRenderer = transform.Find("Geometry").GetComponent<MeshRenderer>();
        StartCoroutine(Flash());
    }
    
    void OnTriggerEnter(Collider other)
    {
        // Only the active hoop reacts, and only to colliders belonging to a player ship, so flying
        // through a cleared hoop again does nothing.
        if (!isActive || other.transform.GetYoungestComponentInParents<PlayerShip>() == null)
            return;
        
        if (nextHoop != null)
            nextHoop.isActive = true;
        isCleared = true;
        isActive = false;
        if (GetComponent<AudioSource>() != null)
            GetComponent<AudioSource>().Play();
        // Marking the radar target destroyed removes the hoop from the player's radar.
        GetComponent<RadarTarget>().IsDestroyed = true;
        
        // Only the last hoop clears the player's target, since every other hoop has a successor
        // that targets itself once it starts.
        if (nextHoop == null && EntityManagers.Instance.PlayerShipPresent)
            EntityManagers.Instance.PlayerShip.GetComponent<Targeting>().Target = null;
    }

    /// <summary>
    /// While active, the colour swings between the original colour and white, a full sweep taking
    /// about 1/6 second at a rate of 6 per second. After the hoop is cleared, it fades from its
    /// current colour to black over about 1/6 second.
    /// </summary>
    IEnumerator Flash()
    {
        var originalColor = meshRenderer.material.color;
        var otherColor = Color.white;
        var progress = 0f;
        var direction = 1f;
        while (isActive)
        {
            meshRenderer.material.color = Color.Lerp(originalColor, otherColor, progress);
            progress = Mathf.Clamp01(progress + 6f * direction * Time.deltaTime);
            if (progress >= 1f || progress <= 0f)
                direction *= -1f;
            yield return new WaitForEndOfFrame();
        }

        originalColor = meshRenderer.material.color;
        progress = 0f;
        while (progress < 1f)
        {
            meshRenderer.material.color = Color.Lerp(originalColor, Color.black, progress);
            progress = Mathf.Clamp01(progress + 6f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Draws an editor line to the next hoop with a 5-unit arrowhead at its end.
    /// </summary>
    void OnDrawGizmos()
    {
        FindNextHoop();
        if (nextHoop == null)
            return;
        var tpos = nextHoop.transform.position;
        var tdir = (tpos - transform.position).normalized;
        var tdir2 = Quaternion.AngleAxis(90f, Vector3.up) * tdir;
        Debug.DrawLine(transform.position, tpos, Color.white);
        Debug.DrawLine(tpos + 5f * tdir2 - 5f * tdir, tpos, Color.white);
        Debug.DrawLine(tpos - 5f * tdir2 - 5f * tdir, tpos, Color.white);
    }

    void Update()
    {
        FindNextHoop();
    }

    /// <summary>
    /// An unset link is filled from the next sibling under the same parent, so hoop order follows
    /// hierarchy order; this requires the hoop to have a parent. Once linked, the hoop keeps
    /// turning to face the next hoop.
    /// </summary>
    void FindNextHoop()
    {
        if (nextHoop == null)
        {
            if (transform.parent.childCount > transform.GetSiblingIndex() + 1)
            {
                var nextHoopObject = transform.parent.GetChild(transform.GetSiblingIndex() + 1);
                nextHoop = nextHoopObject.GetComponent<TutorialHoop>();
            }
        }
        else
        {
            transform.LookAt(nextHoop.transform);
        }
    }
}
}
