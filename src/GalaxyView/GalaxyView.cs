/*
 * Serializable discovery data: a struct with private economic, social and scientific values, and
 * an enum naming those three categories.
 */
using System;
using UnityEngine;

namespace LORVEVEX.GalaxyView
{
    [Serializable]
    public struct DiscoveryValue
    {
        [SerializeField] private int economic;
        [SerializeField] private int social;
        [SerializeField] private int scientific;
    }

    [Serializable]
    public enum DiscoveryType
    {
        Scientific,
        Economic,
        Social
    }
}
