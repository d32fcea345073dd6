/*
 * A serializable value holding one flag, isBirdPurchased, for the first-pay special offer.
 */
using System;

namespace Garmerel.Server
{
    [Serializable]
    public struct FirstPaySpecialOffer
    {
        public bool isBirdPurchased;
    }
}
