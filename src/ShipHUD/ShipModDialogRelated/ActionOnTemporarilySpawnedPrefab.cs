/*
 * Instantiates the prefab, passes the copy to the callback, and destroys it in finally whether or
 * not the callback throws. Exceptions are logged but not rethrown.
 */
using System;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
  public static class ActionOnTemporarilySpawnedPrefab
  {
    public static void SpawnAndDo(
      Transform prefab,
      Action<Transform> action
    )
    {
      Transform inst = null;
      try
      {
        inst = UnityEngine.Object.Instantiate(prefab);
        action.Invoke(inst);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
      finally
      {
        if (inst != null)
        {
          UnityEngine.Object.Destroy(inst.gameObject);
        }
      }
    }
  }
}
