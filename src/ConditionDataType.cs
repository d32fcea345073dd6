/// <summary>
/// Integer ids for condition kinds, compared with BaseConditionData.Type and also passed as event
/// ids to CountByType. SPIDER_PARTIAL and CATERPILLAR_PARTIAL are sent to CountByType to count
/// partial progress on spider and caterpillar conditions.
/// </summary>
public class ConditionDataType
{
    public const int NONE = -1;
    public const int SCORE = 0;
    public const int GUIDE_VERT = 1;
    public const int GUIDE_HOR = 2;
    public const int SHELL = 3;
    public const int MARK = 4;
    public const int FOUR_BRICK_COMBO = 5;
    public const int FIVE_BRICK_COMBO = 6;
    public const int CRAWLING_UP = 7;
    public const int TREASURE = 8;
    public const int SPIDER = 9;
    public const int COLOR = 10;
    public const int CAT = 11;
    public const int SPIDER_COUNTABLE = 12;
    public const int SPRAWLER = 13;
    public const int WHALE = 14;
    public const int FOUNTAIN = 15;
    public const int TIMER_BOMB = 16;
    public const int FLOWER_POT = 18;
    public const int CRYSTAL = 19;

    public const int SPIDER_PARTIAL = 1000;
    public const int CATERPILLAR_PARTIAL = 1001;

    public const int BELKA = 10000;
}
