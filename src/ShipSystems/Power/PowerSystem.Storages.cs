using LORVEVEX.ShipSystems.Equipment;

namespace LORVEVEX.ShipSystems.Power
{
    public partial class PowerSystem
    {
        /// <summary>
        /// Installs each storage the component holds; OnPowerComponentRemoved takes them out by
        /// their owner component.
        /// </summary>
        private void AddStoragesFromGridComponent(PowerStorageComponent storageComponent)
        {
            foreach (var powerStorage in storageComponent.PowerStorages())
            {
                storages.Add(new InstalledPowerStorage(powerStorage, storageComponent));
            }
        }
    }
}
