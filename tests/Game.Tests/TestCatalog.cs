using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Shared setup of the meta tests: a fresh engine, an empty persistent folder, the catalogue
/// loaded through LibraryData (the shipped Library_en.json when helper "start" has written it,
/// else the small one below) and a new player, as LoadScene's LoadUser leaves them.
/// </summary>
public static class TestCatalog
{
    public const int Paw = CurrencyHelper.Currency.paw, Crystal = CurrencyHelper.Currency.crystal, Key = CurrencyHelper.Currency.key;

    /// <summary>Starts a clean game with the catalogue loaded and a new player; returns the player.</summary>
    public static UserData StartPlayer(string catalogue = null)
    {
        EngineHost.EchoLog = false;
        EngineHost.Reset();
        EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "meta-tests-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.DeleteAll();
        foreach (var name in new[] { "_platform", "_id", "_language", "_appVer" })
            SetStatic(typeof(SettingsManager), name, string.Empty);
        Garmerel.Native.Crossplatform.DeviceInfo.Init();
        EngineHost.CreateSceneObject("AudioManager", null, true, go =>
        {
            foreach (var field in new[] { "musicSourceObject", "soundSourceObject", "specialSoundSourceObject" })
                EngineHost.SetField(go.GetComponent<AudioManager>(), field, new GameObject(field, typeof(AudioSource)));
        }, typeof(AudioManager));
        LoadCatalogue(catalogue ?? Catalogue());
        ActiveEventData.Instance.Clear();
        UserData.Instance = new UserData();
        UserData.Instance.Init();
        LogManager.Instance.Init();
        return UserData.Instance;
    }

    public static void LoadCatalogue(string json)
    {
        LibraryData.Clear();
        JsonUtility.FromJson<LibraryData>(json).Init();
    }

    /// <summary>Saves the player and starts again from the save, as the next boot does.</summary>
    public static UserData Reload()
    {
        UserData.Instance.Save();
        var json = PlayerPrefs.GetString(SettingsManager.GetPlatform() + "_" + SettingsManager.GetId());
        UserData.Instance = new UserData();
        UserData.Instance.LoadFromSave(json);
        return UserData.Instance;
    }

    public static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static object Get(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public static void Set(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    /// <summary>Raises a static event of the game as its owner does.</summary>
    public static void Raise(Type owner, string eventName, params object[] args)
    {
        ((Delegate)owner.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.DynamicInvoke(args);
    }

    public static int Now()
    {
        return ZalmeNex.PFExtension.GetTimestamp();
    }

    /// <summary>The shipped catalogue when present, else the small one.</summary>
    public static string Catalogue()
    {
        var shipped = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "src", "StreamingAssets", "Library_en.json");
        return File.Exists(shipped) && Environment.GetEnvironmentVariable("META_SMALL_CATALOGUE") == null ? File.ReadAllText(shipped) : Small;
    }

    private static string Drop(string data)
    {
        return "{'id':1,'data':{" + data + "}}";
    }

    private static string Cur(int currency, int count)
    {
        return Drop("'currency':[{'currency':" + currency + ",'count':" + count + "}]");
    }

    private static string Price(int currency, int count)
    {
        return "[{'_id':" + currency + ",'data':{'value':" + count + "}}]";
    }

    private static string Levels()
    {
        var s = "";
        for (var i = 1; i <= 6; i++)
            s += (i > 1 ? "," : "") + "{'id':" + i + ",'order':" + i + ",'type':'" + (i == 6 ? "super" : "simple") + "','points':{},'restriction':{'type':1,'count':20},'color':[1,2,3],'generator':[],'levelRules':[],'condition':[],'boost':[],'drop':[]}";
        return s;
    }

    private static string DailyBonus()
    {
        var s = "";
        for (var day = 1; day <= 10; day++)
            s += (day > 1 ? "," : "") + "{'id':" + day + ",'dayNum':" + day + ",'targeting':1,'items':[{'itemId':1,'weight':1,'guaranteed':" + (day % 2 == 1 ? "true" : "false") + "},{'itemId':2,'weight':1,'guaranteed':" + (day % 2 == 0 ? "true" : "false") + "}],'additionalItems':" + (day == 10 ? "[{'itemId':3,'weight':1,'guaranteed':true}]" : "[]") + "}";
        return s;
    }

    private static string Notifications()
    {
        var s = "";
        foreach (var id in new[] { 2, 3, 4, 5, 12 })
            s += (id > 2 ? "," : "") + "{'id':" + id + ",'interval':3600,'text':[{'uniqId':" + id + "1,'shortMessage':'s','title':'t','message':'m" + id + "'},{'uniqId':" + id + "2,'title':'t','message':'m'},{'uniqId':" + id + "3,'title':'t','message':'m'}]}";
        return s;
    }

    private static readonly string Platforms = "'platforms':[{'platform':'and','active':true}]";

    /// <summary>
    /// The small catalogue: six levels (the sixth a super level), three quests in two global quests,
    /// two pets with skins and a skin chest, a decor with styles, the daily bonus, achievements,
    /// events, news, special-offer bank items, notifications and a phrase trigger.
    /// </summary>
    public static readonly string Small = ("{"
        + "'control':{'client':{'botMLParamsSimple':'0','botMLParams':'0','health':{'max':5,'respawnTime':600,'pointPrice':[]},"
        + "'rate':{'level':2,'closeInterval':1000,'lowRatingInterval':5000},'petSilentDelay':0,'petPhraseDelay':1,"
        + "'dayDuration':86400,'InteractionHardPerDay':2,'interactionKeysPerDay':1,'InteractionDropCooldown':60,'newsInterval':3600,"
        + "'superEventMaxLevel':3,'autoGeneratedEvent':{'lifetime':86400,'cooldown':3600},'autoEventLowerLevelBound':[1],'autoEventUpperLevelBound':[5],'skins':{'levelEnabled':1},"
        + "'specialOffer':{'duration':3600,'cooldownFail':600,'cooldownSuccess':1200},"
        + "'failSpecialOffer':{'duration':3600,'cooldownFail':600,'cooldownSuccess':1200,'streak':2},"
        + "'moneyBoxOffer':{'duration':3600,'cooldownFail':600,'cooldownSuccess':1200,'multipiler':3},"
        + "'birdSpecialOffer':{'activeTime':3600,'inactiveTime':600,'presentCooldown':60,'cooldownSuccess':1200,'birdTapCount':[1],'birdReward':[" + Cur(2, 3) + "]},"
        + "'newSpecialOffers':{'isOn':true,'specialOfferStartItemID':20,'failCountForShow':2},"
        + "'tutorialEnabled':true,'lastLevel':6,'levelDropPawCurrency':1,'questCompatibilityVersion':'',"
        + "'dropOnStart':[" + Cur(2, 50) + "]}},"
        + "'level':[" + Levels() + "],'generator':[],'gem':[],'element':[],'boost':[],'color':[],"
        + "'currency':[{'id':1},{'id':2},{'id':3}],"
        + "'targeting':[{'id':1,'properties':[]}],"
        + "'quest':[{'id':1,'price':" + Price(1, 1) + ",'drop':[" + Cur(2, 1) + "]},{'id':2,'price':" + Price(1, 2) + ",'drop':[]},{'id':3,'price':" + Price(1, 1) + ",'drop':[]}],"
        + "'globalQuest':[{'id':1,'order':1,'locationId':1,'quests':[1,2],'drop':[" + Cur(2, 10) + "," + Cur(3, 1) + "]},{'id':2,'order':2,'locationId':1,'quests':[3],'drop':[]}],"
        + "'achievements':[{'id':1,'title':'a','value':{'completeQuest':2,'decor':[],'achiveId':[{'platform':'and','data':'ach1'}],'previewId':'1','drop':[" + Cur(2, 5) + "]}},"
        + "{'id':2,'title':'b','value':{'completeQuest':0,'decor':[{'id':10,'count':2}],'achiveId':[{'platform':'and','data':'ach2'}],'previewId':'2','drop':[]}}],"
        + "'decor':[{'id':10,'location':[1],'decorSelect':true,'examples':[1,2,3],'price':" + Price(2, 5) + ",'drop':[],'isLocal':true}],"
        + "'pets':[{'id':1,'defaultName':'Cat','location':[1],'isLocal':true},{'id':2,'defaultName':'Dog','location':[1],'isLocal':true}],"
        + "'petSkin':[{'id':101,'pet':1,'rarity':1,'isDefault':true,'isLocal':true},{'id':102,'pet':1,'rarity':2,'isLocal':true},{'id':103,'pet':1,'rarity':2,'isLocal':true},{'id':201,'pet':2,'rarity':1,'isDefault':true,'isLocal':true}],"
        + "'rarity':[],"
        + "'chest':[{'id':1,'type':2,'drop':[" + Drop("'skin':[{'id':102,'weight':1,'innerWeight':1},{'id':103,'weight':1,'innerWeight':1}]") + "]}],"
        + "'market':[{'id':1,'price':" + Price(3, 2) + ",'drop':[" + Drop("'skinChest':[{'id':1}]") + "]}],"
        + "'dailyBonus':[" + DailyBonus() + "],"
        + "'dailyItem':[{'id':1,'targeting':1,'drop':[" + Cur(2, 5) + "]},{'id':2,'targeting':1,'drop':[" + Cur(3, 1) + "]},{'id':3,'targeting':1,'drop':[" + Drop("'smallpet':2") + "]}],"
        + "'bank':[{'id':20,'type':4,'targeting':1,'price':2,'drop':[" + Cur(2, 100) + "],'productIdAnd':'offer20'},"
        + "{'id':21,'type':2,'targeting':1,'price':1,'drop':[" + Cur(2, 40) + "],'productIdAnd':'fail21'},"
        + "{'id':22,'type':5,'targeting':1,'price':3,'pig':1,'drop':[" + Cur(2, 0) + "],'productIdAnd':'pig22'}],"
        + "'pig':[{'id':1,'multiplier':3,'max':300}],"
        + "'events':[{'id':1,'type':'usual','targeting':1,'start':0,'end':2000000000,'iteration':1," + Platforms + ",'eventAdditionalDrop':[],'levels':[{'level':1,'drop':[" + Cur(2, 2) + "]},{'level':2,'drop':[" + Drop("'key':1") + "]}]}],"
        + "'news':[{'id':1,'type':'simple','targeting':1,'dateStart':'2000-01-01','dateEnd':'2100-01-01'," + Platforms + ",'drop':[" + Cur(2, 7) + "]}],"
        + "'notificationMobile':[" + Notifications() + "],"
        + "'phraseTrigger':[{'id':1,'levelComplete':true},{'id':2,'completedQuestId':[1]}],"
        + "'phrases':[{'id':1,'pet':1,'petPhrases':[{'phraseTrigger':1,'texts':['Yay']}]}],"
        + "'feed':[],'skin':[],'luck':[],'animation':[],'locale':{},'canvas':{}"
        + "}").Replace('\'', '"');
}
