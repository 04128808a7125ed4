/*
 * Scene-wide lookup of component prefabs by name. Instance finds the database object lazily and
 * caches it, and Start fills the name-to-prefab dictionary from the serialized list, also in edit
 * mode.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Equipment
{
    [ExecuteInEditMode]
    public class EquipmentGridComponentDatabase : MonoBehaviour
    {
        private static EquipmentGridComponentDatabase instance = null;

        public static EquipmentGridComponentDatabase Instance {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<EquipmentGridComponentDatabase>();
                }
                return instance;
            }
        }

        private readonly Dictionary<string, GameObject> prefabsByName = new Dictionary<string, GameObject>();
        
        [SerializeField] private bool doRegenerateDatabase;
        [SerializeField] private List<GameObject> componentPrefabs;

        private void Start()
        {
            prefabsByName.Clear();
            componentPrefabs.ForEach(c => prefabsByName.Add(c.name, c));
        }

        public GameObject GetPrefab(string name)
        {
            // Throws KeyNotFoundException for an unknown name, and for every name before Start has
            // run.
            return prefabsByName[name];
        }
    }
}
