using System;

/// <summary>
/// Which of the heavy level features (each with its own graphics) a level uses. The bot analytics
/// feed the flags to their win-rate models.
/// </summary>
public class GFXLazyLoadCheckList
{
    // Cell element ids (CellElementFactory).
    private const int ELEMENT_FLY = 6;
    private const int ELEMENT_SPIDER = 7;
    private const int ELEMENT_FOG = 10;
    private const int ELEMENT_LOCUST_GENERATOR = 20;
    private const int ELEMENT_CATERPILLAR_RECEIVER = 22;
    private const int ELEMENT_CAT = 25;
    private const int ELEMENT_WHALE = 27;
    private const int ELEMENT_CATERPILLAR_ROAD = 34;

    // Brick ids (BrickStateFactory).
    private const int GEM_LOCUST = 2;
    private const int GEM_TIMER_BOMB = 3;
    private const int GEM_CATERPILLAR = 6;

    public bool HasCat;
    public bool HasWhale;
    public bool HasLocust;
    public bool HasCaterpillar;
    public bool HasTimeBomb;
    public bool HasFly;
    public bool HasFog;
    public bool HasSpider;

    /// <summary>
    /// Reads the flags from the level's map elements, pre-placed bricks and special generators,
    /// then calls onDone, which may be null. The level item must be initialised (its generator
    /// list built).
    /// </summary>
    public void LoadLevelInfoSync(LevelLibItem libItem, Action onDone)
    {
        HasCat = HasWhale = HasLocust = HasCaterpillar = HasTimeBomb = HasFly = HasFog = HasSpider = false;

        if (libItem.map.element != null)
        {
            foreach (Map.Element element in libItem.map.element)
            {
                switch (element.props.id)
                {
                    case ELEMENT_FLY: HasFly = true; break;
                    case ELEMENT_SPIDER: HasSpider = true; break;
                    case ELEMENT_FOG: HasFog = true; break;
                    case ELEMENT_LOCUST_GENERATOR: HasLocust = true; break;
                    case ELEMENT_CATERPILLAR_RECEIVER:
                    case ELEMENT_CATERPILLAR_ROAD: HasCaterpillar = true; break;
                    case ELEMENT_CAT: HasCat = true; break;
                    case ELEMENT_WHALE: HasWhale = true; break;
                }
            }
        }

        if (libItem.map.gem != null)
        {
            foreach (Map.Gem gem in libItem.map.gem)
            {
                switch (gem.props.id)
                {
                    case GEM_LOCUST: HasLocust = true; break;
                    case GEM_TIMER_BOMB: HasTimeBomb = true; break;
                    case GEM_CATERPILLAR: HasCaterpillar = true; break;
                }
            }
        }

        HasLocust |= libItem.GetSpecialGeneratorById(SpecialGeneratorLibrary.ID_LOCUST) != null;
        HasTimeBomb |= libItem.GetSpecialGeneratorById(SpecialGeneratorLibrary.ID_TIME_BOMB) != null;
        HasFly |= libItem.GetSpecialGeneratorById(SpecialGeneratorLibrary.ID_FLY) != null;

        if (onDone != null)
            onDone();
    }
}
