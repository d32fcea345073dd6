/*
 * Quest entry deserialized with its placement, removal and camera-focus data. Its Init turns the
 * raw price and drop arrays into Price and Drops objects, and the garden and house checks are
 * answered by the global quest that contains this quest's id.
 */
using System;
using UnityEngine;

[System.Serializable]
public class QuestLibItem : BaseLibItem
{
    [Serializable]
    public class Place
    {
        public int animation;
        public int[] decor;
        public int[] pets;
        public int[] skins;
    }

    [Serializable]
    public class Remove
    {
        public int[] decor;
        public int[] pets;
        public int[] skins;
    }

    [Serializable]
    public class Focus
    {
        public string type;
        public int value;
    }

    [Serializable]
    public class Perform
    {
        public Focus cam_focus;
    }
    
    public string caption;
    public Place place;
    public Remove remove;
    public Perform perform;
    public string pictureId;

    [UnityEngine.SerializeField]
    private PriceData[] price;
    private Price _price;

    [UnityEngine.SerializeField]
    private DropData[] drop;
    private Drops _drop;

	/// <summary>
	/// Must run before Price or Drop is read, since both stay null until then.
	/// </summary>
	public override void Init() {
		_price = new Price(price);
        _drop = new Drops(drop);
	}

    public bool IsGarden() {
        return GlobalQuestLibrary.Instance.GetItemByQuest(id).IsGarden();
    }

    public bool IsHouse()
    {
        return GlobalQuestLibrary.Instance.GetItemByQuest(id).IsHouse();
    }

    public Price Price {
		get { return _price; }
	}

    public Drops Drop {
        get { return _drop; }
    }

    /// <summary>
    /// Neither property is set in this class, so they start as null and false.
    /// </summary>
    public GlobalQuestLibItem GlobalQuest { get; set; }
    public bool IsLastForGlobal { get; set; }
}
