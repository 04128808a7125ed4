/*
 * Draws one fill bar for each group of same-named power storages, plus one fuel bar, for the
 * current player ship, and refreshes them on a fixed timer. Start subscribes to the player ship
 * stream. Each new ship, or null, swaps the PowerSystem change-event handler and calls
 * Reinitialize. Reinitialize stops the update coroutine, destroys the old bars, builds new ones
 * from the templates and restarts the coroutine only when at least one bar exists. The nested bar
 * classes own their instantiated GameObjects and work out their fill fractions in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Controllers;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace LORVEVEX.ShipHUD
{
    public class PowerMeterWidget : Widget
    {
        /// <summary>
        /// Seconds between bar refreshes. WaitForSeconds uses scaled time, so the bars stop
        /// refreshing while the game is paused at time scale zero.
        /// </summary>
        private static readonly float UPDATE_INTERVAL = 0.05f;
        [SerializeField] private Transform powerBarTemplate;
        [SerializeField] private Transform fuelBarTemplate;
        private List<IUpdateableStorageBar> storageBars = new List<IUpdateableStorageBar>();
        private PowerSystem powerSystem;
        private Steering steering;
        private Coroutine updateRoutine;
        private IDisposable playerShipSubscription;

        private void Start()
        {
            // The template stays in the hierarchy as the source for clones, so it is hidden here;
            // each bar activates its own clone.
            powerBarTemplate.gameObject.SetActive(false);
            addSelfToLayout();
            this.playerShipSubscription = EntityManagers.Instance.PlayerShipObservable.Subscribe(this.OnNextPlayerShip);
        }

        private void OnNextPlayerShip(PlayerShip nextPlayerShip)
        {
            // Detach from the previous ship's PowerSystem before the reference is replaced, or the
            // old system would keep rebuilding this widget's bars.
            if (this.powerSystem != null)
            {
                this.powerSystem.RaisePowerComponentsChangedEvent -= this.OnPowerComponentsChanged;
            }

            if (nextPlayerShip == null)
            {
                this.steering = null;
                this.powerSystem = null;
            }
            else
            {
                this.powerSystem = nextPlayerShip.GetComponent<PowerSystem>();
                this.steering = nextPlayerShip.GetComponent<Steering>();
            }

            this.Reinitialize();

            if (this.powerSystem != null)
            {
                this.powerSystem.RaisePowerComponentsChangedEvent += this.OnPowerComponentsChanged;
            }
        }

        private void OnPowerComponentsChanged(object sender, object arg)
        {
            Reinitialize();
        }

        private void OnDestroy()
        {
            if (this.updateRoutine != null)
            {
                this.StopCoroutine(this.updateRoutine);
            }
            this.playerShipSubscription.Dispose();
            if (this.powerSystem != null)
            {
                this.powerSystem.RaisePowerComponentsChangedEvent -= this.OnPowerComponentsChanged;
            }
        }

        private void Reinitialize()
        {
            if (updateRoutine != null)
            {
                StopCoroutine(updateRoutine);
                updateRoutine = null;
            }

            // Each bar destroys its own GameObject; the list is then emptied so that no stale bar
            // keeps being updated.
            storageBars.ForEach(sb => sb.Destroy());
            storageBars.Clear();
            storageBars = new List<IUpdateableStorageBar>();

            if (powerSystem != null)
            {
                // Storages that share a Name are merged into one bar. For example, two storages
                // with the same name show as a single bar with that label, filled to their
                // combined level over their combined capacity.
                storageBars.AddRange(powerSystem.Storages.GroupBy(ps => ps.Name)
                    .Select(group => new EnergyStorageBar(group.ToList(), powerBarTemplate, this.transform)));
            }

            if (this.steering != null)
            {
                this.storageBars.Add(new FuelStorageBar(this.steering, this.fuelBarTemplate, this.transform));
            }

            // With no ship, or with a ship that has neither storages nor Steering, no coroutine is
            // started.
            if (this.storageBars.Any())
            {
                this.updateRoutine = this.StartCoroutine(this.UpdateRoutine());
            }
        }

        private IEnumerator UpdateRoutine()
        {
            while (true)
            {
                this.storageBars.ForEach(sb => sb.Update());
                yield return new WaitForSeconds(UPDATE_INTERVAL);
            }
        }

        private interface IUpdateableStorageBar
        {
            void Update();

            void Destroy();
        }

        private abstract class BaseStorageBar : IUpdateableStorageBar
        {
            protected readonly Transform barTransform;
            protected readonly Image barImage;

            /// <summary>
            /// Clones the template under the container, activates the clone, sets the child label
            /// if there is one, and starts the fill at zero until the first Update.
            /// </summary>
            protected BaseStorageBar(Transform powerBarTemplate, Transform container, string label)
            {
                barTransform = Instantiate(powerBarTemplate, container);
                barTransform.gameObject.SetActive(true);
                Text text = barTransform.GetComponentInChildren<Text>();
                if(text != null)
                {
                    text.text = label;
                }
                barImage = barTransform.GetComponent<Image>();
                barImage.fillAmount = 0f;
            }

            public virtual void Destroy()
            {
                UnityEngine.Object.Destroy(this.barTransform.gameObject);
            }

            public abstract void Update();
        }
        
        private class FuelStorageBar : BaseStorageBar
        {
            private readonly Steering steering;

            public FuelStorageBar(Steering steering, Transform powerBarTemplate, Transform container) : base(powerBarTemplate, container, "Fuel")
            {
                this.steering = steering;
            }

            public override void Update()
            {
                // Fill is fuel left over capacity; for example, 30 of 120 gives 0.25.
                this.barImage.fillAmount = this.steering.FuelLeft / this.steering.FuelCapacity;
            }
        }

        private class EnergyStorageBar : BaseStorageBar
        {
            private readonly InstalledPowerStorage[] storages;

            /// <summary>
            /// The label is taken from the first storage, so the list must not be empty; GroupBy
            /// never yields an empty group.
            /// </summary>
            public EnergyStorageBar(List<InstalledPowerStorage> storages, Transform powerBarTemplate, Transform container) : base(powerBarTemplate, container, storages[0].Name)
            {
                this.storages = storages.ToArray();
            }

            public override void Update()
            {
                this.barImage.fillAmount = this.CalcFillAmount();
            }

            private float CalcFillAmount()
            {
                // A total capacity of zero gives 0 instead of a division. Otherwise, levels of 20
                // and 30 over capacities of 50 and 50 give 50 / 100 = 0.5.
                float totalCapacity = this.storages.Sum(s => s.Capacity);
                return totalCapacity == 0 ? 0 : this.storages.SumOrZero(s => s.CurrentLevel) / totalCapacity; 
            }
        }
    }
}
