/*
 * Two serializable data records: a store receipt whose private Payload JSON is turned into an
 * AmazonPayload by the payload property, and an animation entry that wraps its serialized need
 * array in a Needs object during Init and reports its first boost id.
 */
using System;
[Serializable]
public class AmazonReceipt
{
    public string Store;
    public string TransactionID;
    public AmazonPayload payload
    {
        get
        {
            // Parses Payload with JsonUtility on every read, so each access yields a new object.
            return UnityEngine.JsonUtility.FromJson<AmazonPayload>(Payload);
        }
    }
    [UnityEngine.SerializeField] private string Payload;

    [Serializable]
    public class AmazonPayload
    {
        public string receiptId;
        public string userId;
        public bool isSandbox;
    }
}
[Serializable]
public class AnimationLibItem : BaseLibItem
{
    public string description;
    public string actionDescription;
    public int pet;
    public int animationLoops;

    [UnityEngine.SerializeField] private NeedData[] need;
    [UnityEngine.SerializeField] public BoostData[] boosts;
    
    private Needs _needs;
    public Needs Needs { get { return _needs; } }

    public const int CAT_BUTTERFLY = 1;

    public override void Init()
    {
        // Needs returns null until Init has run.
        _needs = new Needs(need);
    }
    public int GetBoostId()
    {
        // No boosts gives 0; otherwise only the first entry counts.
        if (boosts == null || boosts.Length == 0)
        {
            return 0;
        }
        var id = boosts[0].id;
        return id;
    }
}
