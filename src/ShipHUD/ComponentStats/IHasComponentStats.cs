/*
 * Contract for objects exposing printable component stats and a name, plus a generic cast through
 * As.
 */
using System.Collections.Generic;

namespace LORVEVEX.ShipHUD.ComponentStats
{
    public interface IHasComponentStats
    {
        List<ComponentToPrint> ComponentStats { get; }
        string StatComponentName { get; }
        T As<T>() where T : class, IHasComponentStats;
    }

}
