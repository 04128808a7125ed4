/*
 * A shared IDisposable whose Dispose does nothing, reachable only through its single Instance.
 */
using System;

namespace LORVEVEX.Utility
{
    public class EmptySubscription : IDisposable
    {
        private EmptySubscription()
        {
        }

        public static EmptySubscription Instance { get; } = new EmptySubscription();

        public void Dispose()
        {
        }
    }
}
