/*
 * Runs a ship's power network on a coroutine at about 30 ticks a second. Start subscribes to the
 * EquipmentGrids add and remove events so generator and storage components become installed
 * entries, while consumers register themselves. Each tick burns fuel for generation, builds a
 * PowerFlux of generated power plus storage drain capacity, optionally diverts power into warp
 * storage, serves consumers in priority order and stores the leftover generation. The
 * stockpilingForWarp flag, set and cleared by the warp methods, changes which storages are drained
 * and filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;
using UnityExtensions;
#pragma warning disable 67

namespace LORVEVEX.ShipSystems.Power
{
    public partial class PowerSystem : MonoBehaviour, SystemMessageWithDebouncePoster
    {
        public event EventHandler RaisePowerComponentsChangedEvent;

        private readonly List<InstalledPowerGenerator> generators = new List<InstalledPowerGenerator>();
        private readonly List<InstalledPowerStorage> storages = new List<InstalledPowerStorage>();
        private readonly List<PowerConsumer> consumers = new List<PowerConsumer>();
        
        public List<InstalledPowerStorage> Storages => storages;
        public List<InstalledPowerGenerator> Generators => generators;
        public List<PowerConsumer> Consumers => consumers;

        public float TotalCurrentGenerationRatePerTick => Generators.SumOrZero(g => g.CurrentGenerationRatePerTick);
        private float TotalGenerationRatePerTick => Generators.SumOrZero(g => g.GenerationRatePerTick);

        private bool stockpilingForWarp;

        private Steering steering;

        public const float POWER_LOOP_INTERVAL_SECONDS = 1.0f / 30.0f;

        private void Start()
        {
            EquipmentGrids grids = GetComponent<EquipmentGrids>();
            steering = GetComponent<Steering>();
            if (grids != null)
            {
                grids.RaiseComponentAddedEvent += OnPowerComponentAdded;
                grids.RaiseComponentRemovedEvent += OnPowerComponentRemoved;
                // Components installed before Start go through the same handler, so they count
                // exactly like later additions.
                grids.Components.ForEach(c => OnPowerComponentAdded(null, c));
            }
            StartCoroutine(PowerLoop());
        }

        private void OnPowerComponentAdded(object ignored, EquipmentGridComponent addedComponent)
        {
            PowerGeneratorComponent generatorComponent = addedComponent as PowerGeneratorComponent;
            PowerStorageComponent storageComponent = addedComponent as PowerStorageComponent;
            if (generatorComponent != null)
            {
                generators.Add(new InstalledPowerGenerator(generatorComponent));
            }

            if (storageComponent != null)
            {
                AddStoragesFromGridComponent(storageComponent);
            }

            if (generatorComponent != null || storageComponent != null)
            {
                RaisePowerComponentsChangedEvent?.Invoke(this, null);
            }
        }

        private void OnPowerComponentRemoved(object ignored, EquipmentGridComponent removedComponent)
        {
            PowerGeneratorComponent generatorComponent = removedComponent as PowerGeneratorComponent;
            PowerStorageComponent storageComponent = removedComponent as PowerStorageComponent;
            if (generatorComponent != null)
            {
                generators.RemoveAll(g => g.OwnerComponent == generatorComponent); 
            }

            if (storageComponent != null)
            {
                storages.RemoveAll(s => s.OwnerComponent == storageComponent);
                storages.ForEach(s => s.ResetLevel());
            }
            
            if (generatorComponent != null || storageComponent != null)
            {
                RaisePowerComponentsChangedEvent?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Ignores duplicates, so a consumer is served once per tick however often it registers.
        /// </summary>
        public void RegisterConsumer(PowerConsumer consumer)
        {
            if (!consumers.Contains(consumer))
            {
                consumers.Add(consumer);
            }
        }

        public void UnregisterConsumer(PowerConsumer consumer)
        {
            consumers.Remove(consumer);
        }

        /// <summary>
        /// Throws InvalidOperationException when no storage is a warp storage. Otherwise only the
        /// flag is set, and the loop does the filling.
        /// </summary>
        public void BeginStockpilingForWarp()
        {
            if (!storages.Any(s => s.IsWarp))
            {
                throw new InvalidOperationException("No energy storage for warp");
            }

            stockpilingForWarp = true;
        }

        public void EndStockpilingForWarp()
        {
            stockpilingForWarp = false;
        }

        public void EnterWarp()
        {
            EndStockpilingForWarp();
            // The flag is cleared first so that draining and storing treat the warp storage like
            // any other again, and then its whole charge is drained.
            WarpStorage.IfPresent(s => s.DrainAllIgnoringLimit());
        }

        /// <summary>
        /// False when no warp storage is found.
        /// </summary>
        public bool IsReadyForWarp() => WarpStorage.Select(s => s.IsFull).OrElse(false);

        private Optional<InstalledPowerStorage> WarpStorage =>
            storages.Where(s => s.IsWarp).SelectSingle();

        private float MainStorageRelativeEnergyLevel
        {
            get
            {
                // Averages the relative level of storages named "Main", and the loop cuts power
                // when this is 0.5 or below.
                return storages.Where(s => s.Name == "Main").AverageOrZero(s => s.RelativeCurrentPowerLevel());
            }
        }

        public IEnumerator PowerLoop()
        {
            while (true)
            {
                // While disabled the loop keeps running but only rechecks once a second.
                if (!enabled)
                {
                    yield return new WaitForSeconds(1.0f);
                }
                else
                {
                    // Fuel is burnt only when total free storage can absorb a full tick of nominal
                    // generation. Each generator's fuel use is bounded by what steering has left,
                    // and steering deducts it.
                    if (storages.SumOrZero(s => s.SpaceLeft) >= TotalGenerationRatePerTick)
                    {
                        generators.ForEach(g => steering.BurnFuel(g.ConsumeFuel(steering.FuelLeft)));
                    }
                    else
                    {
                        // if not enough space to store, burn no fuel to store energy
                        generators.ForEach(g => g.ConsumeFuel(0.0f));
                    }
                
                    PowerFlux powerSupply = FluxForThisTick();

                    // Power is cut when demand, including any warp stockpile, exceeds this tick's
                    // supply, or when main storage is at half or less. "Low power" is posted only
                    // if every active storage is also below 10%, with a 10-second debounce.
                    bool mustCutPower =
                        CurrentPowerRequirement() > powerSupply.PowerLeft() || MainStorageRelativeEnergyLevel <= 0.5f;
                    if (mustCutPower)
                    {
                        var allCellsEmpty = storages.All(s => !s.IsActive || s.RelativeCurrentPowerLevel() < 0.1f);
                        if (allCellsEmpty)
                        {
                            ((SystemMessageWithDebouncePoster) this).PostSystemMessage("Low power", false);
                        }
                    }

                    // Summed before the sort and used to scale each consumer's share when power is
                    // cut.
                    float sumOfPriorities = consumers.Select(c => c.GetPowerSystemPriority()).Sum();

                    if (stockpilingForWarp)
                    {
                        // At most 80% of the available power goes to the stockpile: with 100
                        // available and 50 of warp capacity it takes 50, and with 120 of capacity
                        // it takes 80.
                        var forWarpStockpile = Math.Min(MaxWarpStockpilePower(), powerSupply.PowerLeft() * 0.8f);
                        var drained = powerSupply.TakePower(forWarpStockpile);
                        DrainPowerFromStorage(drained.PowerThatNeedsToBeDrained);
                        StorePowerForWarp(drained.PowerGiven);
                    }

                    // Ascending sort, so lower priority values are served first and get first
                    // claim on the supply.
                    consumers.Sort((a,b) => a.GetPowerSystemPriority().CompareTo(b.GetPowerSystemPriority()));
                    foreach (PowerConsumer consumer in consumers)
                    {
                        float powerGranted;
                        // When cutting, each consumer asks for requirement × priority / sum, so
                        // priorities 1 and 3 (sum 4) get 25% and 75% of their requirements.
                        var relativeToPriority = mustCutPower ? (consumer.GetPowerSystemPriority() / sumOfPriorities) : 1.0f;
                        try
                        {
                            float powerRequirement = consumer.CurrentPowerRequirement(powerSupply.InitialTotalCapacity);
                            float takingPower = powerRequirement * relativeToPriority;
                            // The part the flux reports as needing drain is taken from storages,
                            // and power the consumer leaves unused is handed back to the flux for
                            // later consumers.
                            var drained = powerSupply.TakePower(takingPower);
                            DrainPowerFromStorage(drained.PowerThatNeedsToBeDrained);
                            powerGranted = consumer.ConsumePower(drained.PowerGiven, powerSupply.InitialTotalCapacity);
                            if (powerGranted < drained.PowerGiven)
                            {
                                var powerNotUsed = drained.PowerGiven - powerGranted;
                                powerSupply.ReturnUnusedPower(powerNotUsed);
                            }
                        }
                        catch (MissingReferenceException)
                        {
                            // A consumer whose Unity object was destroyed throws
                            // MissingReferenceException, gets nothing, and the loop goes on.
                            powerGranted = 0.0f;
                        }
                    }
                    // Leftover generated power is stored ignoring limits, so the tick's surplus is
                    // kept.
                    StorePowerInStorage(powerSupply.GeneratedPowerLeft(), true);
                    yield return new WaitForSeconds(POWER_LOOP_INTERVAL_SECONDS);
                }
            }
        }
        
        // power storage
        // ----------------------------------
        
        private PowerFlux FluxForThisTick()
        {
            var generation = TotalCurrentGenerationRatePerTick;
            var storageMaxPowerPerTick = MaxDrainAmount();
            return new PowerFlux(generation, storageMaxPowerPerTick);
        }

        private float StorePowerForWarp(float powerLeftToStore)
        {
            foreach (InstalledPowerStorage storeInto in ActiveNonFullWarpStorages())
            {
                powerLeftToStore = storeInto.Source(powerLeftToStore);
            }

            return powerLeftToStore;
        }

        /// <summary>
        /// Each storage's Drain returns what it could not supply, which is passed to the next
        /// storage. The result is the amount actually drained.
        /// </summary>
        private float DrainPowerFromStorage(float powerAmount)
        {
            if (powerAmount <= 0)
            {
                return 0f;
            }
            var powerLeftToDrain = powerAmount;
            foreach (InstalledPowerStorage drainAmount in storages)
            {
                // Warp storage is skipped while stockpiling so that the stockpile isn't spent on
                // consumers.
                if (drainAmount.IsWarp && stockpilingForWarp) continue;
                powerLeftToDrain = drainAmount.Drain(powerLeftToDrain);
            }
            return powerAmount - powerLeftToDrain;
        }

        private float StorePowerInStorage(float powerAmount, bool ignoreLimits = false)
        {
            var powerLeftToStore = powerAmount;
            // Fills storages in reverse installation order using a copy, which leaves the storages
            // list itself in order. Returns the amount stored.
            var reverseStorages = new List<InstalledPowerStorage>(storages);
            reverseStorages.Reverse();
            if (stockpilingForWarp)
            {
                // While stockpiling, the warp storage is offered power first, if one is still
                // installed.
                var warpStorage = reverseStorages.FirstOrDefault(s => s.IsWarp);
                if (warpStorage != null)
                {
                    // Offered within limits first, and the loop below offers the rest to all
                    // storages again, including this one.
                    powerLeftToStore = warpStorage.Source(powerLeftToStore);
                }
            }
            
            foreach (InstalledPowerStorage storeInto in reverseStorages)
            {
                powerLeftToStore = ignoreLimits ? storeInto.SourceIgnoreLimits(powerLeftToStore) : storeInto.Source(powerLeftToStore);
            }

            return powerAmount - powerLeftToStore;
        }

        // power storage usage calculation
        // ------------------------------
        
        private float MaxDrainAmount()
        {
            return storages.SumOrZero(s => s.MaxDrainAmount());
        }

        private float CurrentPowerRequirement()
        {
            float total = 0f;
            // Builds a fresh flux only to read the initial total capacity that consumers size
            // their demand by.
            float initialCapacity = FluxForThisTick().InitialTotalCapacity;
            foreach (PowerConsumer consumer in consumers)
            {
                total += consumer.CurrentPowerRequirement(initialCapacity);
            }

            if (stockpilingForWarp)
            {
                // While stockpiling, the warp storages' maximum intake counts as demand, which can
                // trigger power cutting.
                total += MaxWarpStockpilePower();
            }
            return total;
        }

        private float MaxWarpStockpilePower()
        {
            return ActiveNonFullWarpStorages().Sum(s => s.MaxSourceAmount());
        }
        
        private IEnumerable<InstalledPowerStorage> ActiveNonFullWarpStorages()
        {
            // Inactive or already full storages are excluded, so a full warp storage adds no
            // stockpile demand.
            return storages.Where(s => s.IsActive && s.IsWarp && !s.IsFull);
        }

        public void RechargeAllIgnoreLimits()
        {
            // Offers float.MaxValue to each storage, bypassing limits.
            storages.ForEach(s => s.SourceIgnoreLimits(float.MaxValue));
        }
        
        // boilerplate
        // --------------------------------------------------------

        GameObject SystemMessageWithDebouncePoster.gameObject => base.gameObject;
        public float SystemMessageDebounceTime => 10.0f;
        public float CurrentSystemMessageDebounceTime { get; set; }
    }
}
