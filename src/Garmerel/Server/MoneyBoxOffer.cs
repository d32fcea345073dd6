/*
 * A serializable value carrying a single crystal count for the money box offer.
 */
using System;

namespace Garmerel.Server
{
    [Serializable]
    public struct MoneyBoxOffer
    {
        public int crystal;
    }
}
