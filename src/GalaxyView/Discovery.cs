/*
 * Holds one discovery's difficulty, value, duration in days, achieved flag, title and description
 * as Unity-serialized fields. They are exposed only through read-only properties, so other code
 * can read them but cannot change them.
 */
using System;
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    [Serializable]
    public class Discovery {
        [SerializeField] private float difficulty;
        [SerializeField] private DiscoveryValue value;
        [SerializeField] private float durationInDays;
        [SerializeField] private bool achieved;
        [SerializeField] private string title;
        [SerializeField, TextArea()] private string description;

        public float Difficulty => difficulty;
        public DiscoveryValue Value => value;
        public float DurationInDays => durationInDays;
        public bool Achieved => achieved;
        public string Title => title;
        public string Description => description;
    }
}
