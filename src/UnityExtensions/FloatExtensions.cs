/*
 * Tests whether a float lies strictly within 0.001 of zero, or not: 0.0009 and -0.0009 count as
 * near zero, 0.001 does not.
 */
using System;
using UnityEngine;

namespace UnityExtensions
{
    public static class FloatExtensions
    {
        public static bool isNearZero(this float me)
        {
            return Math.Abs(me) < 0.001f;
        }

        public static bool isNotNearZero(this float me)
        {
            return !me.isNearZero();
        }
    }
}
