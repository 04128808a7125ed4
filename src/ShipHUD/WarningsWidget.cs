/*
 * Shows one blinking warning per alert ID for the current player ship. Start subscribes to
 * player-ship changes and to alert register and unregister events. A ship change clears all
 * warnings and replays that ship's existing alerts. A new alert clones a hidden template, and a
 * removal destroys the warning only when no alert with that ID remains for the ship. Update pushes
 * a shared timeToReact into every warning, and OnDestroy drops the subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Controllers;
using LORVEVEX.ShipHUD.Utility;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
  public class WarningsWidget : MonoBehaviour
  {
    #region Member variables
    /// <summary>
    /// Keyed by alert ID, so alerts that share an ID share one warning.
    /// </summary>
    readonly Dictionary<AlertID, BlinkWarning> warnings =
      new Dictionary<AlertID, BlinkWarning>();
    readonly CompositeDisposable disposables = new CompositeDisposable();
    Transform warningTemplate;
    PlayerShip playerShip;
    #endregion

    #region Event handlers
    void Start()
    {
      // This child is only cloned and stays inactive itself.
      warningTemplate = transform.Find("template");
      warningTemplate.gameObject.SetActive(false);
      disposables.Add(
        EntityManagers
          .Instance
          .PlayerShipObservable
          .Subscribe(OnNextPlayerShip)
      );

      EntityManagers.Instance.Alerts.RaiseRegisterEvent +=
        OnNewAlert;
      EntityManagers.Instance.Alerts.RaiseUnregisteredEvent +=
        OnRemoveAlert;
    }

    void Update()
    {
      warnings
        .Values
        .ToList()
        .ForEach(
          w =>
          {
            // Every warning gets the smallest timeToReact among the ship's alerts, or 0 if there
            // are none. For example, alerts at 3 and 5 give 3.
            w.TimeToReact = EntityManagers
              .Instance
              .Alerts
              .For(playerShip.transform)
              .Select(a => a.timeToReact)
              .DefaultIfEmpty(0)
              .Min();
          }
        );
    }

    /// <summary>
    /// Single-argument overload so the method can be passed to ForEach when existing alerts are
    /// replayed.
    /// </summary>
    void OnNewAlert(Alert e) => OnNewAlert(null, e);

    void OnNewAlert(object sender, Alert e)
    {
      // Ignores alerts that arrive before a ship is known, and alerts addressed to other
      // transforms.
      if (
        playerShip == null ||
        e.recipient !=
        playerShip.transform
      )
      {
        return;
      }

      if (warnings.ContainsKey(e.id))
      {
        return;
      }

      warnings.Add(e.id, SpawnWarning(e));
    }

    void OnRemoveAlert(object sender, Alert removedAlert)
    {
      if (
        playerShip == null ||
        removedAlert.recipient !=
        playerShip.transform
      )
      {
        return;
      }

      // If any alert with this ID is still listed for the ship, the warning is kept.
      var still_have_alerts = EntityManagers
        .Instance
        .Alerts
        .For(playerShip.transform)
        .Any(e => e.id == removedAlert.id);

      if (still_have_alerts)
      {
        return;
      }

      Destroy(warnings[removedAlert.id].gameObject);
      warnings.Remove(removedAlert.id);
    }

    void OnDestroy()
    {
      disposables.Dispose();
      // Unsubscribes only while the manager object still exists.
      if (EntityManagers.Instance)
      {
        EntityManagers
          .Instance
          .Alerts
          .RaiseRegisterEvent -= OnNewAlert;
        EntityManagers
          .Instance
          .Alerts
          .RaiseUnregisteredEvent -= OnRemoveAlert;
      }
    }

    void OnNextPlayerShip(PlayerShip nextPlayerShip)
    {
      // Clears the old ship's warnings first. playerShip is then assigned before the replay,
      // because OnNewAlert filters on it.
      StopAllAlerts();
      playerShip = nextPlayerShip;
      if (playerShip != null)
      {
        EntityManagers
          .Instance
          .Alerts
          .For(playerShip.transform)
          .ToList()
          .ForEach(OnNewAlert);
      }
    }
    #endregion

    #region Implementation
    void StopAllAlerts()
    {
      // Destroy is deferred, and Clear empties the map at once.
      warnings.Values
        .ToList()
        .Select(w => w.gameObject)
        .ToList()
        .ForEach(Destroy);
      warnings.Clear();
    }

    BlinkWarning SpawnWarning(Alert alert)
    {
      var inst = Instantiate(warningTemplate, transform);
      inst
        .Find("Text")
        .GetComponent<Text>()
        .text = LabelForAlert(alert);
      // The initial value comes from this alert. Update replaces it with the ship-wide minimum.
      inst
        .GetComponent<BlinkWarning>()
        .TimeToReact = alert.timeToReact;
      // The clone starts inactive like the template, so BlinkWarning.Start runs only now, with its
      // text and time already set.
      inst.gameObject.SetActive(true);
      return inst.GetComponent<BlinkWarning>();
    }

    string LabelForAlert(Alert alert)
    {
      // Only MISSILE has its own label.
      if (
        alert.id ==
        AlertID.MISSILE
      )
      {
        return "Missile";
      }

      return "Unknown alert";
    }
    #endregion
  }
}
