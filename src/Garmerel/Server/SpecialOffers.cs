/*
 * A serializable bundle of the simple, first-pay and money box offer states, nested inside sync
 * requests.
 */
using System;

namespace Garmerel.Server
{
    [Serializable]
    public struct SpecialOffers
    {
        public SimpleSpecialOffer simple;
        public FirstPaySpecialOffer firstPay;
        public MoneyBoxOffer moneyBox;
    }
}
