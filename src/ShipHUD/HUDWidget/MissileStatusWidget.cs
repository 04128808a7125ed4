using LORVEVEX.Controllers;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using LORVEVEX.ShipSystems.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace LORVEVEX.ShipHUD.HUDWidget {
  public class MissileStatusWidget : Widget {
    // read from the title of the child using Find method in case we ever edit the design
    Transform label;
    Transform rowTemplate;
    IDisposable playerShipSubscription;
    private readonly CompositeDisposable disposables = new CompositeDisposable();
    PlayerShip playerShip;
    Guns guns;
    // null or contents of the missile bay
    Dictionary<CargoBayItem, int> currentManifest;

    int decoyCount;
    Transform decoysRow;

    /// <summary>
    /// Label and row template are found by child name, so renaming them in the prefab breaks this
    /// widget.
    /// </summary>
    void Start() {
      label = transform.Find("Label");
      rowTemplate = transform.Find("row template");

      // before the player ship is initialized, don't show anything
      transform.SetParent(null, false);
      currentManifest = null;

      playerShipSubscription = EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip);
      
      disposables.Add(
        EntityManagers.Instance.DecoyLaunchSubject.Subscribe(launcher => {
          // only update our count if its our player ship
          if(playerShip != null && launcher.gameObject == playerShip.gameObject) {
            UpdateDecoysRow(launcher.DecoysLeft);
          }
        })
      );
    }
    void OnDestroy() {
      playerShipSubscription.Dispose();
      disposables.Dispose();
      if(playerShip != null) {
        playerShip.GetComponent<Steering>().RaiseDecoyCountChanged -= OnDecoyCountChanged;
      }
      if(guns != null) {
        guns.RaiseMissileSelectedEvent -= OnMissileSelect;
        if(guns.MissileBay != null) {
          guns.MissileBay.RaiseCargoChangeEvent -= OnCargoBayChange;
        }
      }
    }

    void Refresh() {
      if(playerShip == null) {
        Hide();
        return;
      }

      if(guns == null || guns.MissileBay == null) {
        Hide();
        return;
      }

      // before the player ship is initialized, don't show anything
      if (transform.parent == null) {
        addSelfToLayout();
      }

      Dictionary<CargoBayItem, int> newManifest = guns.MissileBay.ItemManifest;

      // return if the contents of the missile bay haven't changed
      if(currentManifest != null &&
        currentManifest.GetHashCode() == newManifest.GetHashCode() &&
        decoyCount == playerShip.GetComponent<Steering>().DecoysLeft)
      {
        return;
      }
      
      // store most recent
      currentManifest = newManifest;

      // List of  children we keep
      List<Transform> keepers = new List<Transform>();

      // Selected may be null when no missile is chosen; then no row gets the ">" marker.
      CargoBayItem selected = playerShip.GetComponent<Steering>().MyGuns.Select(g => g.MissileToFire).OrDefault;

      foreach(var missileAndCount in newManifest) {
        string missileName = missileAndCount.Key.ToString();

        // create if doesn't exist
        Transform row = transform.Find(missileName);
        if(row == null) {
          // The clone lands under this transform with local layout values; it is switched on
          // explicitly so it is visible even if the template is not.
          row = Instantiate<Transform>(rowTemplate, transform, false);
          row.name = missileName;
          row.gameObject.SetActive(true);
        }


        // check if this missile type is the selected one    
        string rowName = (selected != null && selected.Label == missileAndCount.Key.Label) ?
                      ">"+missileAndCount.Key.Label :
                      missileAndCount.Key.Label;

        row.Find("count").GetComponent<Text>().text = missileAndCount.Value.ToString("");
        row.Find("name").GetComponent<Text>().text = rowName;

        // remembe that we want to keep this row, but destroy the others
        keepers.Add(row);
      }


      // delete children we don't keep
      // this is a hack to find children that are "direct child" of the transform
      IEnumerable<Transform> directChildren = transform.GetComponentsInChildren<Transform>().Where(t => t.parent == transform);
      var notKept = directChildren.Except(keepers);
      // The label, the template and the decoy row are never destroyed, even though they are not
      // missile rows.
      var rowsToDestroy = notKept.Except(new Transform[]{label, rowTemplate, decoysRow});
      foreach(var throwAway in rowsToDestroy) {
        print(throwAway.name);
        Destroy(throwAway.gameObject);
      }

      // New rows are appended last, so the label is moved back to the top.
      label.SetAsFirstSibling();
    }

    void UpdateDecoysRow(int newCount) {
      // nothing to do
      if(newCount == decoyCount) {
        return;
      }

      decoyCount = newCount;

      // delete the decoys row
      if(decoyCount == 0 && decoysRow != null) {
        Destroy(decoysRow.gameObject);
      }

      // instantiate decoys row if it does not exist
      if(decoyCount > 0 && decoysRow == null) {
        decoysRow = Instantiate<Transform>(rowTemplate, transform, false);
        // Extra top padding sets the decoy row apart from the missile rows.
        decoysRow.GetComponent<HorizontalLayoutGroup>().padding.top = 20;
        decoysRow.name = "Decoys";
        decoysRow.Find("name").GetComponent<Text>().text = "Decoys";
        decoysRow.gameObject.SetActive(true);
      }

      // either way I should update the widget count
      if(decoyCount > 0) {
        // Reached only when the row exists, because it was created just above if missing.
        decoysRow.Find("count").GetComponent<Text>().text = decoyCount.ToString();
      }
    }
    void Hide() {
      if(gameObject != null) {
        transform.SetParent(null, false);
      }
    }

    // anytime ship changes, update the message
    void OnNextPlayerShip(PlayerShip nextPlayerShip) {

      // if we switching ships, unsubscribe
      if(playerShip != null) {
        // Handlers on the previous ship and bay are removed first, so their events no longer
        // refresh this widget.
        playerShip.GetComponent<Steering>().RaiseDecoyCountChanged -= OnDecoyCountChanged;
      }
      // if we are switching mags, unsubscribe
      if(guns != null && guns.MissileBay != null) {
        guns.MissileBay.RaiseCargoChangeEvent
          -= OnCargoBayChange;
        guns.RaiseMissileSelectedEvent -= OnMissileSelect;
      }
      // update member variable
      playerShip = nextPlayerShip;
      // start listening to new magazine and ship
      if(nextPlayerShip != null) {
        guns = nextPlayerShip.GetComponentInChildren<Guns>();
        if(guns != null && guns.MissileBay != null) {
          guns.MissileBay.RaiseCargoChangeEvent
            += OnCargoBayChange;
          guns.RaiseMissileSelectedEvent += OnMissileSelect;
        }
      }

      // might have switched mags
      Refresh();

      // update decoy information
      if(nextPlayerShip != null) {
        nextPlayerShip.GetComponent<Steering>().RaiseDecoyCountChanged += OnDecoyCountChanged;
        UpdateDecoysRow(nextPlayerShip.GetComponent<Steering>().DecoysLeft);
      }
    }

    void OnMissileSelect(object sender, BaseMissile e) {
        // might have switched mags
        Refresh();
    }

    void OnCargoBayChange(object sender, KeyValuePair<CargoBayItem, int> args) {
      Refresh();
    }

    void OnDecoyCountChanged(object sender, int newCount) {
      UpdateDecoysRow(newCount);
    }
  }
}
