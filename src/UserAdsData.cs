/*
 * Decides whether an ad may be shown and keeps the count and time of shows that the decision rests
 * on. UpdateAdsData records each show, CanShowAds checks the settings switch, the level gate and
 * the daily cap against that record, and CreateSave and LoadFromSave carry the three counters
 * through AdsSaveData.
 */
using ZalmeNex;

public class UserAdsData
{
    public enum Status
    {
        start_watch,
        end_watch,
        end_watch_skipped,
        end_watch_failed,
        closed
    }
    
    public int LastShowTime { get; private set; }
    public int ShowsCounter { get; private set; }
    public int WindowOpensCounter { get; set; }
    
    /// <summary>
    /// Read from settings once, at construction.
    /// </summary>
    private int _maxShowsDaily;
    
    public UserAdsData()
    {
        _maxShowsDaily = SettingsLibrary.Instance.client.unityAds.maxAdsDaily;
    }
    
    public bool CanShowAds
    {
        get
        {
            if (SettingsLibrary.Instance.client.unityAds.adsEnabled && SettingsLibrary.Instance.client.unityAds.levelEnabled <= UserData.Instance.levelProgress.GetCurrentLevelOrder())
            {
                // With no show counted ads are allowed; after a show the date decides, and on the
                // same day the daily cap.
                if (ShowsCounter > 0)
                {
                    // Reading this property can change state: when a new day is seen, the counter
                    // is reset before returning.
                    var lastShow = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(new System.DateTime(), LastShowTime);
                    var currentDate = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(new System.DateTime(), PFExtension.GetTimestampSimple());
                    
                    if (lastShow.Day < currentDate.Day || lastShow.Month < currentDate.Month || lastShow.Year < currentDate.Year)
                    {
                        ShowsCounter = 0;
                        return true;
                    }
                    
                    // With a cap of 3, counts 0 to 2 allow a show and 3 blocks it until the date
                    // moves on.
                    return ShowsCounter < _maxShowsDaily;
                }
                return true;
            }
            return false;
        }
        
    }

    public void UpdateAdsData()
    {
        ShowsCounter++;
        // Stamps the time that CanShowAds compares against.
        LastShowTime = PFExtension.GetTimestampSimple();
    }
    
    public AdsSaveData CreateSave()
    {
        return new AdsSaveData()
        {
            lastShowTime = LastShowTime,
            showsCounter = ShowsCounter,
            windowOpensCounter = WindowOpensCounter
        };
    }
    
    public void LoadFromSave(AdsSaveData data)
    {
        LastShowTime = data.lastShowTime;
        ShowsCounter = data.showsCounter;
        WindowOpensCounter = data.windowOpensCounter;
    }
}
