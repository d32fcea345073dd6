/*
 * Builds and runs one match-three board of 8 rows by 10 columns. Init creates the cells, links
 * each cell to its neighbours and creates one of each gameplay manager, all holding this field.
 * Load then reads the level map in a fixed order: disabled cells, portals, cell elements,
 * pregenerated bricks, random bricks for every free cell, then brick elements. After that it
 * rearranges the board until it has no matches and at least one move. Update drives falls, swaps,
 * portals, matches and effects one stage at a time. The blow and remove methods keep the brick
 * list, the cells, the score and the managers in step.
 */
using System;
using System.Collections.Generic;
using ZalmeNex;
using UnityEngine;

/*
 * Класс позиционирования и загрузки фишек и ячеек
 */

public sealed class FieldData
{
    /// <summary>
    /// Upper bound on passes of the rearrange loop in FillEmptyCells; when it is reached, loading
    /// goes on with whatever layout the last pass left.
    /// </summary>
    public const int MAX_REARRANGE_COUNT = 1000;
    /// <summary>
    /// Number of back-to-back reshuffles (each one found no match and no move) that FillEmptyCells
    /// allows before it recolors every colorable brick and starts counting again.
    /// </summary>
    public const int MAX_SHUFFLES_WITHOUT_RECOLORS = 30;

    /// <summary>
    /// Running total fed only by AddCrystalsCollected; Init and Clear reset it to zero.
    /// </summary>
    public int CrystalsCollected { get; private set; }

    public delegate void BlowBrickDelegate(BrickData brick);
    /// <summary>
    /// Invoked by BailerBlowBrick and SimpleBlowBrick after scoring and condition counting, while
    /// the brick is still fixed to its cell; SimpleRemoveBrick does not invoke it.
    /// </summary>
    public BlowBrickDelegate onBlowBrick;

    // уровень
    public LevelData level;

    // инициализированные ячейки поля
    public CellData[] cells;
    /// <summary>
    /// The same CellData objects as in cells, indexed [row][col]. cellCols is indexed [col][row].
    /// </summary>
    public CellData[][] cellRows;
    public CellData[][] cellCols;

    // фишки, расположенные в том или ином порядке
    public LinkedList<BrickData> brickList;

    /// LISTENERS
    public IFieldDataListener listener;

    /// <summary>
    /// When set, ShowHint only logs and returns, and it no longer falls through to ending the turn.
    /// </summary>
    public bool disableHints;

    /// MANAGERS
    // менеджеры, отвечающие за различную гравитацию фишек
    public FallManager fallManager;

    // менеджер свапов
    public SwapManager swapManager;

    // менеджер матчей
    public MatchManager matchManager;

    // менеджер новых фишек
    public GenerationManager generationManager;

    // менеджер эффектов
    public EffectsManager effectsManager;

    // менеджер актеров
    public ActorManager actorManager;

    // менеджер отложенных эффектов
    public ActorManager delayedEffectManager;

    // менеджер комбо
    public ComboManager comboManager;

    // менеджер тумана
    public FogManager fogManager;

    // менеджер саранчи
    public LocustManager locustManager;

    // менеджер мух
    public FlyManager flyManager;

    // менеджер звезд
    public StarManager starManager;
    public CatManager catManager;
    public WhaleManager whaleManager;
    public RuneBrickGenerator runeManager;
    public FishBrickGenerator fishManager;
    public BailerBrickGenerator bailerManager;
    public TimerBombBrickGenerator timerBombManager;
    public AdditionalTimeGenerator additionalTimeManager;
    /// <summary>
    /// Init does not create this one; Clear and LoadFromObject set it to null.
    /// </summary>
    public BelkaCED belkaManager;

    /// <summary>
    /// Bounding box of enabled cells. The minimums start at the highest index and the maximums at
    /// zero, so the first enabled cell CalculateLimits sees narrows both.
    /// </summary>
    private int _minCellCol = 9;
    private int _maxCellCol = 0;
    private int _minCellRow = 7;
    private int _maxCellRow = 0;
    private int _colCount;
    private int _rowCount;

    /// <summary>
    /// Cells where the map places a brick with id 6. PlaceAdditionalElements walks forward from
    /// each of them; the list stays null on levels that have none.
    /// </summary>
    private List<CellData> _caterpillars;
    /// <summary>
    /// Set by CheckForUnavoidableMatches. While it is true, FillEmptyCells skips its whole
    /// rearrange loop, so matches that come straight from the map are not broken up.
    /// </summary>
    private bool _hasUnavoidableMatches;

    /// <summary>
    /// Lets Update close open portals at most once per stable pass. Reopening portals clears it,
    /// and the match branch, the stable branch or a turn without a user swap set it again.
    /// </summary>
    private bool _canClosePortals = true;
    /// <summary>
    /// Set when closing the portals started new falls, so the portals are reopened once those falls
    /// come to rest.
    /// </summary>
    private bool _needOpenPortalsAfterFall = false;

    private bool _allCrystalsCollected = false;
    /// <summary>
    /// Three counters indexed by crystal level minus one (level 1 goes to index 0).
    /// LoadCellElements fills this one and OnCrystalCollected fills collectedCrystals.
    /// </summary>
    public int[] pregeneratedCtystals;
    public int[] collectedCrystals;

    /// <summary>
    /// Must run before Load. Every manager is created here and given this field, and cells and
    /// their links exist before any manager's Init runs. Calling Init again replaces the brick
    /// list, the cells and every manager.
    /// </summary>
    public void Init(LevelData levelData)
    {
        level = levelData;
        brickList = new LinkedList<BrickData>();

        CreateCells();
        InitCellsLinks();

        fallManager = new FallManager();
        fallManager.Init(this);

        swapManager = new SwapManager();
        swapManager.Init(this);

        matchManager = new MatchManager();
        matchManager.Init(this);

        runeManager = new RuneBrickGenerator();
        runeManager.Init(this);

        fishManager = new FishBrickGenerator();
        fishManager.Init(this);

        bailerManager = new BailerBrickGenerator();
        bailerManager.Init(this);

        timerBombManager = new TimerBombBrickGenerator();
        timerBombManager.Init(this);

        additionalTimeManager = new AdditionalTimeGenerator();
        additionalTimeManager.Init(this);

        generationManager = new GenerationManager();
        generationManager.Init(this);

        effectsManager = new EffectsManager();
        effectsManager.Init(this);

        actorManager = new ActorManager();
        actorManager.Init(this);

        delayedEffectManager = new ActorManager();
        delayedEffectManager.Init(this);

        comboManager = new ComboManager();
        comboManager.Init(this);

        fogManager = new FogManager();
        fogManager.Init(this);

        locustManager = new LocustManager();
        locustManager.Init(this);

        flyManager = new FlyManager();
        flyManager.Init(this);

        starManager = new StarManager();
        starManager.Init(this);

        catManager = new CatManager();
        catManager.Init(this);

        whaleManager = new WhaleManager();
        whaleManager.Init(this);

        // Resets the limits and crystal state so a reused instance does not keep the previous
        // level's bounds or counts.
        _minCellCol = 9;
        _minCellRow = 7;
        _maxCellCol = 0;
        _maxCellRow = 0;
        CrystalsCollected = 0;
        _allCrystalsCollected = false;

        // Sized for crystal levels 1 to 3; a crystal level outside that range would index past the
        // end.
        pregeneratedCtystals = new int[3];
        collectedCrystals = new int[3];
    }

    // инициализирует ячейки и связи между ними
    private void CreateCells()
    {
        // The flat index is row * 10 + col, so row 2, column 3 is cells[23]. All three arrays
        // share the same CellData objects.
        cells = new CellData[80];
        cellRows = new CellData[8][];
        cellCols = new CellData[10][];

        int cellNum = 0;
        for (int i = 0; i < 8; i++)
        {
            CellData[] cellRow = new CellData[10];
            cellRows[i] = cellRow;

            for (int j = 0; j < 10; j++)
            {
                // CellData gets the field and its own row and column. Every cell exists, even one
                // the map later disables.
                CellData cell = new CellData(this, i, j);
                cellRow[j] = cell;
                cells[cellNum] = cell;

                CellData[] cellCol;
                // The column arrays are created on the first row pass and filled in as later rows
                // reach them.
                if (i == 0)
                {
                    cellCol = new CellData[10];
                    cellCols[j] = cellCol;
                }
                else
                    cellCol = cellCols[j];

                cellCol[i] = cell;

                cellNum++;
            }
        }
    }

    // связывает смежные ячейки поля
    private void InitCellsLinks()
    {
        // предыдущий ряд
        CellData[] previousRow = null;

        // текущий ряд
        CellData[] currentRow = cellRows[0];

        // ряд снизу
        CellData[] nextRow;

        // Row 0 is the top row. Neighbours past a board edge stay null, so cell (0,0) gets only
        // right, bottom and bottom-right links. Disabled cells are linked too.
        for (int row = 0; row < 8; row++)
        {
            // The last row, row 7, has no row below it.
            nextRow = row < 7 ? cellRows[row + 1] : null;

            for (int col = 0; col < 10; col++)
            {
                CellData cellData = currentRow[col];

                if (col > 0)
                {
                    cellData.leftCell = currentRow[col - 1];
                    cellData.topLeftCell = previousRow != null ? previousRow[col - 1] : null;
                    cellData.bottomLeftCell = nextRow != null ? nextRow[col - 1] : null;
                }
                if (col < 9)
                {
                    cellData.rightCell = currentRow[col + 1];
                    cellData.topRightCell = previousRow != null ? previousRow[col + 1] : null;
                    cellData.bottomRightCell = nextRow != null ? nextRow[col + 1] : null;
                }

                if (previousRow != null)
                    cellData.topCell = previousRow[col];

                if (nextRow != null)
                    cellData.bottomCell = nextRow[col];
            }

            // Shifts the window down one row, so the row just finished becomes the "top" neighbour
            // row for the next pass.
            previousRow = currentRow;
            currentRow = nextRow;
        }
    }

    /** Загрузка фишек на поле */
    public void Load()
    {
        // Прогружаем данные
        fogManager.Load();
        // The managers load first, so their data is ready before the map loads and FillEmptyCells
        // place bricks on the board.
        locustManager.Load();
        flyManager.Load();
        starManager.Load();
        runeManager.Load();
        fishManager.Load();
        bailerManager.Load();
        timerBombManager.Load();

        // Загружаем из либки
        if (!level.LibItem.MapIsNull())
        {
            // Прогружается все, что относится к координатам
            LoadCells();
            // Portals are registered with fallManager after the disabled cells are known and
            // before any brick is placed.
            LoadPortals();
            LoadCellElements();
            LoadBricks();

            // Runs before FillEmptyCells, so only the map's own bricks are checked for matches.
            CheckForUnavoidableMatches();
        }

        // Runs whether or not the level has a map, so every enabled, open cell ends up with a
        // brick.
        FillEmptyCells();

        // Это всегда должно быть после FillEmptyCells(), потому что сюда входит требование пройти проверку на матчи (перемешаем все, как и при обычном перемешивание)
        if (!level.LibItem.MapIsNull())
        {
            LoadBrickElements();
        }

        // Догруз данных
        PlaceAdditionalElements();

        // fallManager and generationManager load only after the final brick layout exists.
        fallManager.Load();
        generationManager.Load();
        fogManager.RegisterFogExistence();
    }

    /** Загружаем доступные ячейки из либки */
    private void LoadCells()
    {
        // Every cell is enabled first, and map.cell then lists the cells to turn off. If the list
        // is missing, the whole 8 by 10 board is used and its limits are set directly.
        int cellLength = cells.Length;
        for (int i = 0; i < cellLength; i++)
            cells[i].isEnabled = true;

        // The full-board counts are 10 columns and 8 rows, which match the 0..9 and 0..7 ranges
        // set here.
        if (level.LibItem.map.cell == null)
        {
            _maxCellCol = 9;
            _maxCellRow = 7;
            _minCellCol = _minCellRow = 0;
            _colCount = 10;
            _rowCount = 8;
            return;
        }

        Map.Cell[] mapCell = level.LibItem.map.cell;
        int mapCellLength = mapCell.Length;

        // Map coordinates are y for the row and x for the column. The same mapping is used for
        // every map entry in this class.
        for (int i = 0; i < mapCellLength; i++)
            GetCell(mapCell[i].y, mapCell[i].x).isEnabled = false;

        CalculateLimits();
    }

    /// <summary>
    /// Only adds; a negative count would lower the total.
    /// </summary>
    public void AddCrystalsCollected(int crystalCount)
    {
        CrystalsCollected += crystalCount;
    }

    /** Подсчитываем координаты границ поля */
    private void CalculateLimits()
    {
        // Finds the smallest rectangle that holds every enabled cell. For example, enabled columns
        // 2 to 7 give _colCount = 7 - 2 + 1 = 6.
        foreach (CellData cell in cells)
        {
            if (!cell.isEnabled)
                continue;

            _maxCellRow = Mathf.Max(cell.row, _maxCellRow);
            _maxCellCol = Mathf.Max(cell.col, _maxCellCol);

            _minCellRow = Mathf.Min(cell.row, _minCellRow);
            _minCellCol = Mathf.Min(cell.col, _minCellCol);
        }

        _colCount = _maxCellCol - _minCellCol + 1;
        _rowCount = _maxCellRow - _minCellRow + 1;
    }

    /** Загрузка портальчиков на поле */
    private void LoadPortals()
    {
        // Pairs portal entries with exits using two id pairs: 14 with 15, and 16 with 17. Any
        // mismatch throws, which aborts Load.
        if (level.LibItem.map.element == null)
            return;

        Map.Element[] elements = level.LibItem.map.element;

        // Returns, in map order, every element whose props.id equals targetId.
        Func<Map.Element[], int, Map.Element[]> extractPortal = (arr, targetId) =>
        {
            List<Map.Element> portals = new List<Map.Element>();

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].props.id == targetId)
                    portals.Add(arr[i]);
            }

            return portals.ToArray();
        };

        Map.Element[] mapPortalIn = extractPortal(elements, 14);
        Map.Element[] mapPortalOut = extractPortal(elements, 15);
        Map.Element[] upPortalIn = extractPortal(elements, 16);
        Map.Element[] upPortalOut = extractPortal(elements, 17);

        // A quick count check before the per-id pairing. For example, two entries and one exit
        // fail here.
        if (mapPortalIn.Length != mapPortalOut.Length || upPortalIn.Length != upPortalOut.Length)
        {
            throw new Exception("Portals on this level are not connected.");
        }

        // Проверка, что вход и выход сопряжены друг с другом: в in и out есть элементы с одинаковым portalID
        Action<Map.Element[], Map.Element[]> validatePortalIds = (ins, outs) =>
        {
            // Each entry's portalID may appear only once. Each entry is paired with the first exit
            // carrying the same portalID, so entries with ids [1,2] and exits with ids [2,1]
            // register entry 1 to exit index 1 and entry 2 to exit index 0.
            List<int> checked_ids = new List<int>();

            for (int i = 0; i < ins.Length; i++)
            {
                // Если один и тот же идентификатор несколько раз, значит где-то отсутствует обратная связь
                if (checked_ids.IndexOf(ins[i].props.portalID) != -1)
                    throw new Exception("Portals on this level are not connected.");

                checked_ids.Add(ins[i].props.portalID);

                // Проверяем есть ли в выходах такой идентификатор
                int j = 0;
                for (; j < outs.Length; j++)
                {
                    if (ins[i].props.portalID == outs[j].props.portalID)
                    {
                        // Добавление пары IN OUT к порталам в обоих направлениях точка входа -> точка выхода
                        // Обратные пары создадутся отдельно вторым вызовом этой же функции
                        fallManager.AddPortal(GetCell(ins[i].y, ins[i].x), GetCell(outs[j].y, outs[j].x));
                        break;
                    }
                }

                // Если в outs не нашли идентификатор из ins[i]
                if (j == outs.Length)
                {
                    // Reached only when the inner loop ran to the end without a break, meaning no
                    // exit has this portalID.
                    throw new Exception("Portals on this level are not connected.");
                }
            }
        };

        // Проверка обработки входов и выходов для порталов включателей выключателей
        validatePortalIds(mapPortalIn, mapPortalOut);

        // Проверка обработки входов и выходов для порталов подъемников
        validatePortalIds(upPortalIn, upPortalOut);
    }
    
    /// <summary>
    /// Passes false to every cell's TryToTakeCrystal, enabled or not.
    /// </summary>
    public void TryToCollectCrystals()
    {
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i].TryToTakeCrystal(false);
        }
    }
    /** Загрузка элементов ячеек поля */
    private void LoadCellElements()
    {
        // Works in three passes over the same element array. All elements with id 19 spawn first,
        // then those with id 34, then everything else. This gives the first two ids their cell
        // state before any later element is placed on that cell.
        if (level.LibItem.map.element == null)
            return;

        Map.Element[] elements = level.LibItem.map.element;
        int numElements = elements.Length;

        //cage
        for (int i = 0; i < numElements; i++)
        {
            // Only id 19 is handled here. This pass copies predefinedColors but not the ordering
            // fields used by the next pass.
            Map.Element element = elements[i];
            if (element.props.id != 19)
                continue;

            CellData cell = GetCell(elements[i].y, elements[i].x);

            SpawnCellElement(cell, new CEDParamStruct()
            {
                id = element.props.id,
                color = element.props.color,
                level = element.props.level,
                delay = element.props.delay,
                period = element.props.period,
                generatesRunes = element.props.generatesRunes,
                count = element.props.count,
                conditionCount = element.props.conditionCount,
                predefinedColors = element.props.predefinedColors
            });
        }

        //road
        for (int i = 0; i < numElements; i++)
        {
            Map.Element element = elements[i];
            if (element.props.id != 34)
                continue;

            CellData cell = GetCell(elements[i].y, elements[i].x);

            SpawnCellElement(cell, new CEDParamStruct()
            {
                id = element.props.id,
                color = element.props.color,
                level = element.props.level,
                delay = element.props.delay,
                period = element.props.period,
                generatesRunes = element.props.generatesRunes,
                count = element.props.count,
                conditionCount = element.props.conditionCount,
                Exit = element.props.Exit,
                Order = element.props.Order,
                RoadId = element.props.RoadId
            });
        }

        // остальное
        for (int i = 0; i < numElements; i++)
        {
            Map.Element element = elements[i];
            // Skips brick elements, which LoadBrickElements attaches after bricks exist, and skips
            // the two ids the earlier passes already spawned.
            if (BrickElementFactory.IsBrickElement(element.props.id) || element.props.id == 19 || element.props.id == 34)
                continue;

            if (element.props.id == 37)
            {
                // Counts id 37 elements by their level before the trash check. An id 37 element
                // always spawns as its own cell element, even on a trash cell.
                pregeneratedCtystals[element.props.level - 1] += 1;
            }

            CellData cell = GetCell(elements[i].y, elements[i].x);

            // Any other element on a trash cell is stored as a drop inside the trash instead of
            // being spawned, and it gets the same parameters minus predefinedColors.
            if (cell.hasTrash && element.props.id != 37)
            {
                ((TrashCED) cell.GetElementData(typeof(TrashCED))).AddDrop(new CEDParamStruct
                {
                    id = element.props.id,
                    color = element.props.color,
                    level = element.props.level,
                    delay = element.props.delay,
                    period = element.props.period,
                    generatesRunes = element.props.generatesRunes,
                    count = element.props.count,
                    conditionCount = element.props.conditionCount
                }, false);
                continue;
            }

            SpawnCellElement(cell, new CEDParamStruct
            {
                id = element.props.id,
                color = element.props.color,
                level = element.props.level,
                delay = element.props.delay,
                period = element.props.period,
                generatesRunes = element.props.generatesRunes,
                count = element.props.count,
                conditionCount = element.props.conditionCount,
                predefinedColors = element.props.predefinedColors,
                isPregenerated = true
            });
        }

        // Runs after all cell elements exist, because nut placement reads the trash and shell
        // state they create.
        GenerateNuts();
    }

    /// <summary>
    /// Has no effect unless the level type is "super". The condition with type 19 is counted, and
    /// the flag set, on each call that finds no cell still holding a crystal.
    /// </summary>
    public void OnCrystalCollected(int crystalLevel)
    {
        if (level.LibItem.Type != "super")
            return;

        collectedCrystals[crystalLevel - 1] += 1;

        // Stops at the first cell that still holds a crystal, so the collected count goes up but
        // the completion condition is not counted.
        for (var i = 0; i < this.cells.Length; i++)
        {
            if (this.cells[i].hasCrystal)
                return;
        }

        level.conditionManager.CountByType(19);
        _allCrystalsCollected = true;
    }


    /// <summary>
    /// Tops up nuts to the totalCount set by special generator 14. Nuts the map already placed,
    /// whether inside trash or on a shell leaf, are subtracted first. The remainder is spread over
    /// the candidate cells.
    /// </summary>
    public void GenerateNuts()
    {
        LevelGeneratorStruct nutGen = level.LibItem.GetSpecialGeneratorById(14);
        if (nutGen == null)
            return;

        int totalCount = nutGen.Props.totalCount;
        List<CellData> nutableCells = new List<CellData>();

        // Trash cells already holding drop 31 count as placed nuts, and trash cells holding drop
        // 28 become candidates. Shell leaf cells are placed if they have a nut and candidates if
        // they do not.
        for (int i = 0; i < cells.Length; i++)
        {
            if (cells[i].hasTrash)
            {
                TrashCED trash = cells[i].GetElementData(typeof(TrashCED)) as TrashCED;

                if (trash.HasDrop(31, false))
                {
                    totalCount--;
                }
                else if (trash.HasDrop(28, false))
                {
                    nutableCells.Add(cells[i]);
                }
            }
            else if (cells[i].hasShellLeaf)
            {
                if (cells[i].hasNut)
                    totalCount--;
                else
                    nutableCells.Add(cells[i]);
            }
        }

        // Each round samples up to 5 candidates at random and keeps the one with the fewest
        // nut-holding orthogonal neighbours. For example, sampled scores [2,0,1,0] pick the first
        // 0, at index 1. The chosen cell then leaves the candidate list.
        if (totalCount > 0)
        {
            for (int i = 0; i < totalCount; i++)
            {
                // Выбираем 5 самых оптимальных ячеек по позиции относительно сопутствующих орудий и выбираем из них случайную ячейку
                List<CellData> optimal = new List<CellData>();
                List<int> optimalScore = new List<int>();

                CellData optimalCell = null;

                // Sampling may pick the same cell more than once, because candidates are only
                // removed after a round.
                for (int k = 0; k < 5 && k < nutableCells.Count; k++)
                {
                    optimalCell = nutableCells.GetRandomElement();
                    optimal.Add(optimalCell);

                    int score = 0;
                    score += HasNutIn(optimalCell.leftCell) ? 1 : 0;
                    score += HasNutIn(optimalCell.topCell) ? 1 : 0;
                    score += HasNutIn(optimalCell.rightCell) ? 1 : 0;
                    score += HasNutIn(optimalCell.bottomCell) ? 1 : 0;

                    optimalScore.Add(score);
                }

                // The strict less-than keeps the earliest sample when scores tie.
                int bestScore = int.MaxValue;
                for (int k = 0; k < optimal.Count; k++)
                {
                    if (optimalScore[k] < bestScore)
                    {
                        bestScore = optimalScore[k];
                        optimalCell = optimal[k];
                    }
                }

                // A shell leaf cell gets a nut directly. Otherwise the candidate was a trash cell,
                // and a drop with id 31 is added to it.
                ShellLeafCED shell = optimalCell.GetElementData(typeof(ShellLeafCED)) as ShellLeafCED;
                if (shell != null)
                {
                    shell.AddNut();
                }
                else
                {
                    TrashCED trash = optimalCell.GetElementData(typeof(TrashCED)) as TrashCED;
                    trash.AddDrop(new CEDParamStruct
                    {
                        id = 31
                    }, false);
                }

                nutableCells.Remove(optimalCell);
            }
        }
    }

    /// <summary>
    /// True if a neighbour cell exists and holds a nut in any of three forms: pregenerated, placed,
    /// or as a drop with id 31 inside trash. Null edge neighbours count as no nut.
    /// </summary>
    bool HasNutIn(CellData cell)
    {
        return (cell != null) &&
               (cell.hasPregeneratedNut ||
                cell.hasNut ||
                cell.hasTrash && ((cell.GetElementData(typeof(TrashCED)) as TrashCED).HasDrop(31, false)));
    }

    /** Добавление элемента ячейке */
    public BaseCellElementData SpawnCellElement(CellData cell, CEDParamStruct param)
    {
        // Returns null without touching the cell when the parameters are null or the factory has
        // no element for the id.
        if (param == null)
            return null;

        BaseCellElementData cellElementData = CellElementFactory.GetElement(param.id);

        if (cellElementData == null)
            return null;

        // Init runs before AddElement, so the element is fully set up by the time the cell holds
        // it.
        cellElementData.Init(cell, this, param);
        cell.AddElement(cellElementData);

        return cellElementData;
    }

    /** Загрузчик кирпичей на поле */
    private void LoadBricks()
    {
        // Spawns the map's pregenerated bricks. On a trash cell the gem is stored as a drop, with
        // true as the second argument, instead of being placed.
        if (level.LibItem.map.gem == null)
            return;

        Map.Gem[] gems = level.LibItem.map.gem;
        for (int i = 0, j = gems.Length; i < j; i++)
        {
            CellData cell = GetCell(gems[i].y, gems[i].x);

            // The cell is recorded before the trash check, so a gem with id 6 hidden in trash is
            // still a starting point for PlaceAdditionalElements.
            if (gems[i].props.id == 6)
            {
                if (_caterpillars == null) _caterpillars = new List<CellData>();
                _caterpillars.Add(cell);
            }

            if (cell.hasTrash)
            {
                ((TrashCED)cell.GetElementData(typeof(TrashCED))).AddDrop(new CEDParamStruct
                {
                    color = gems[i].props.color,
                    id = gems[i].props.id,
                    count = gems[i].props.count
                }, true);
                continue;
            }

            SpawnBrick(cell, new BrickParams
            {
                color = gems[i].props.color,
                id = gems[i].props.id,
                count = gems[i].props.count,
                isPregenerated = true,
                isVertical = gems[i].props.isVertical
            });
        }
    }

    /*
     * Спавн кирпича в ячейке поля
     * Метод спавнит кирпич, создавая объект и привязывая его к ячейке
     * Кирпич добавляется в лист кирпичей поля
     */

    public BrickData SpawnBrick(CellData cell, BrickParams source)
    {
        // Creates a brick, fixes it to the cell and registers it with the cell, brickList and the
        // listener. This order matters for every caller: the cell link exists before Load reads
        // the parameters.
        BrickData brick = new BrickData();
        brick.FixToCell(cell); // привязываем кирпич к ячейке, чтобы знать, откуда он упадет

        brick.Load(source, this);
        // The cell and brick now point at each other; the old fixedBrick, if any, is overwritten
        // without being removed.
        cell.fixedBrick = brick;
        AddBrick(brick);

        // Called only after the brick is in the cell and in brickList, so the state sees a fully
        // registered brick.
        brick.State.OnCellChanged();

        if (brick.State == null)
        {
            Debug.Log("newBrick.State == null");
        }

        return brick;
    }

    /* Предрасчет матчей после создания на поле */
    private void CheckForUnavoidableMatches()
    {
        // A match is unavoidable when none of its cells holds a randomly colored brick, because
        // nothing could be recolored to break it. The first such match sets the flag and returns.
        List<BaseMatchData> matches = matchManager.GetMatchList();

        for (int i = 0; i < matches.Count; i++)
        {
            bool contains = false;

            for (int j = 0; j < matches[i].cells.Count; j++)
            {
                if (matches[i].cells[j].fixedBrick.isRandomlyColored)
                {
                    contains = true;
                    break;
                }
            }

            // For example, a match of three map-fixed colors has no random brick, so it counts as
            // unavoidable.
            if (!contains)
            {
                _hasUnavoidableMatches = true;
                return;
            }
        }

        _hasUnavoidableMatches = false;
    }


    /** Заполняем пустоты на поле */
    private void FillEmptyCells()
    {
        // Fills every free, enabled, non-blocked, non-empty cell with a plain brick of id 1 in a
        // random color. It then places start boosts and loops until the board has no matches and
        // at least one move. shufflableCells and bricks stay index-aligned so Reshuffle can
        // rebuild the layout.
        List<CellData> shufflableCells = new List<CellData>();
        List<CellData> colorableCells = new List<CellData>();
        List<BrickData> bricks = new List<BrickData>();

        // Recolors, for each match, the first of its cells that is in colorableCells. A match with
        // no colorable cell is left as it is.
        Action<List<BaseMatchData>> BustMatch = delegate (List<BaseMatchData> mList)
        {
            // Находим одну из клеток из матча, которую можно перекрасить для избежания/разрыва матча
            for (int i = 0; i < mList.Count; i++)
            {
                BrickData matchedBrick = null;

                for (int j = 0; j < mList[i].cells.Count; j++)
                {
                    if (colorableCells.Contains(mList[i].cells[j]))
                    {
                        matchedBrick = mList[i].cells[j].fixedBrick;
                        break;
                    }
                }

                // The brick's current color is passed to GetRandomColor together with the recolor
                // request.
                if (matchedBrick != null)
                {
                    matchedBrick.ChangeColor(level.GetRandomColor(matchedBrick.color ));
                }
            }
        };

        /// Отдельный метод перекрасок для повторений без свапов
        Action RecolorAll = delegate
        {
            // Перекрашиваем все клетки с перекрашиваемыми цветами
            for (int i = 0; i < colorableCells.Count; i++)
            {
                BrickData tBrick = colorableCells[i].fixedBrick;
                if (tBrick != null && tBrick.isColored)
                {
                    tBrick.ChangeColor(level.GetRandomColor(tBrick.color));
                }
            }
        };

        // Permutes only the newly spawned bricks among the cells they were spawned in. Map-placed
        // bricks keep their positions.
        Action Reshuffle = delegate
        {
            // Перемешиваем все фишки
            bricks.Shuffle();

            // Размещаем фишки в клетках в соответствии с новым порядком
            for (int i = 0, j = shufflableCells.Count; i < j; ++i)
            {
                shufflableCells[i].fixedBrick = bricks[i];
                bricks[i].FixToCell(shufflableCells[i]);
            }
        };

        // Спавним кирпичи в каждой не занятой ячейке согласно требования а-ля ур хардкора, не закрытые блоком ячейки
        int cellLength = cells.Length;

        // Each newly filled cell joins both lists, and its brick is added to bricks at the same
        // index.
        for (int i = 0; i < cellLength; i++)
        {
            if (cells[i].fixedBrick == null && !cells[i].blocksBricks && cells[i].isEnabled && !cells[i].isEmpty)
            {
                shufflableCells.Add(cells[i]);
                colorableCells.Add(cells[i]);
                bricks.Add(SpawnBrick(cells[i], new BrickParams
                {
                    color = level.GetRandomColor().id,
                    id = 1
                }));
            }
        }

        // Для наполнения colorableCells остальными перекрашиваемыми блоками
        for (int i = 0; i < cellLength; i++)
        {
            // Adds map bricks that are colored and marked randomly colored, so BustMatch and
            // RecolorAll may repaint them even though Reshuffle never moves them. A newly spawned
            // brick that also meets this test is added again.
            if (cells[i].fixedBrick != null && cells[i].fixedBrick.isColored && cells[i].fixedBrick.isRandomlyColored)
            {
                colorableCells.Add(cells[i]);
            }
        }

        List<int> ids = GetStartBoostsInitializationObjects();

        // Boosts are skipped with a warning only when there are boosts but no free cell for them.
        if (shufflableCells.Count == 0 && ids.Count > 0)
        {
            Debug.LogWarning("This level doesn't have space for starting boosts. Either leave some cells empty or remove the starting boosts");
        }
        else
        {
            // Сначала разрешаем специальные случаи - если для ячейки передали занчение col и row, то ставим ровно в эту клетку, иначе выбираем случайную
            List<int> splitted = new List<int>();

            for (int i = 0; i < ids.Count; i++)
            {
                if (splitted.Count > i)
                {
                    int col = splitted[i * 2];
                    int row = splitted[i * 2 + 1];

                    int j = 0;
                    for (; j < cells.Length; j++)
                    {
                        if (cells[j].col == col && cells[j].row == row)
                            break;
                    }

                    ReplaceBrick(cells[j], new BrickParams
                    {
                        id = ids[i]
                    });
                }
                else
                {
                    // Starts at a random free cell and steps forward with wraparound until it
                    // finds one whose brick is in the simple state and whose cell does not cover
                    // bricks. With 5 cells it gives up after 6 probes, and that boost is not
                    // placed.
                    int randomID = UnityEngine.Random.Range(0, shufflableCells.Count);
                    int errorsCount = 0;

                    // Cells that already took a boost no longer hold a simple brick, so two boosts
                    // do not land on the same cell.
                    while (!(shufflableCells[randomID].fixedBrick.State is SimpleBrickState) || shufflableCells[randomID].coversBricks)
                    {
                        randomID = (randomID + 1) % shufflableCells.Count;
                        if (++errorsCount > shufflableCells.Count)
                        {
                            randomID = -1;
                            break;
                        }
                    }

                    if (randomID >= 0)
                    {
                        ReplaceBrick(shufflableCells[randomID], new BrickParams
                        {
                            id = ids[i]
                        });
                        // Keeps the bricks list pointing at the replacement brick. Otherwise
                        // Reshuffle would put the removed brick back on the board.
                        bricks[randomID] = shufflableCells[randomID].fixedBrick;
                    }
                }
            }
        }

        /* Цикл проверок поля на наличие матча */
        int rearrangeCounter = 0;
        // Moves are computed once before the loop; the no-match branch refreshes them again before
        // checking.
        swapManager.swapSearchManager.RefreshMoves();
        int reshuffleCounter = 0;

        // Each pass either breaks matches (BustMatch) or, when there are none, stops once a move
        // exists and reshuffles otherwise. BustMatch does not check for moves, so the loop needs
        // another pass to confirm the result.
        while (!_hasUnavoidableMatches && rearrangeCounter < MAX_REARRANGE_COUNT)
        {
            // получаем матчи
            List<BaseMatchData> matches = matchManager.GetMatchList();

            // если матчей нет, проверяем доступные ходы
            if (matches.Count == 0)
            {
                swapManager.swapSearchManager.RefreshMoves();

                // Если есть доступные ходы, прекращаем крутиться
                if (swapManager.swapSearchManager.HasAvailableMoves())
                    break;

                // The counter is checked before it goes up, so recoloring happens on the 32nd
                // back-to-back no-match pass.
                if (reshuffleCounter > MAX_SHUFFLES_WITHOUT_RECOLORS)
                {
                    reshuffleCounter = 0;
                    RecolorAll();
                }

                // Если все им неподсудно, делаем перетасовку
                Reshuffle();
                ++reshuffleCounter;
            }
            else
            {
                // A pass that found matches breaks the run of reshuffles, so the recolor countdown
                // starts over.
                reshuffleCounter = 0;
                BustMatch(matches);
            }

            ++rearrangeCounter;
        }

        // Equal to the limit only when the loop ran out of passes instead of breaking on a found
        // move.
        if (rearrangeCounter == MAX_REARRANGE_COUNT)
        {
            Debug.Log("3: This field was extremely hard to arrange");
        }

        if (rearrangeCounter > 10)
        {
            Debug.Log((rearrangeCounter > 100 ? "3:" : "") + " Rearranged field " + rearrangeCounter + " times.");
        }
    }

    // Загружаем начальные бусты в простые фишки
    private List<int> GetStartBoostsInitializationObjects()
    {
        // Keeps StartBoostList order. Boosts that are not brick start boosts are dropped, so the
        // result can be shorter than the boost list.
        List<int> outIDs = new List<int>();

        // трансформация бустов в id фишек
        foreach (BoostLibItem item in level.StartBoostList)
        {
            if (BoostLibrary.BrickStartBoosts.IndexOf(item.id) != -1)
            {
                outIDs.Add(BoostLibrary.BrickIdByBoostId(item.id));
            }
        }

        return outIDs;
    }

    /** Спавн объекта на фишке, если он есть в либке */
    private void LoadBrickElements()
    {
        // Runs after FillEmptyCells so the target cells already have bricks. An element on a trash
        // cell becomes a drop with its level, color and id.
        Map.Element[] elements = level.LibItem.map.element;
        if (elements == null)
            return;

        for (int i = 0, j = elements.Length; i < j; i++)
        {
            if (!BrickElementFactory.IsBrickElement(elements[i].props.id)) continue;

            CellData cell = GetCell(elements[i].y, elements[i].x);
            // SpawnBrickElement returns null without effect when the cell has no fixed brick.
            if (cell.hasTrash)
            {
                ((TrashCED)cell.GetElementData(typeof(TrashCED))).AddDrop(new CEDParamStruct
                {
                    level = elements[i].props.level,
                    color = elements[i].props.color,
                    id = elements[i].props.id
                }, false);
            }
            else
                SpawnBrickElement(cell.fixedBrick, new BrickParams { id = elements[i].props.id });
        }
    }

    // Добавление бонуса в кирпич
    public IBrickElement SpawnBrickElement(BrickData brick, BrickParams source)
    {
        // The element is initialized against the brick before the brick adds it.
        if (brick == null) return null;

        IBrickElement element = BrickElementFactory.GetElementByID(source.id);
        element.Init(brick, this, source);

        brick.AddBrickElement(element);

        return element;
    }

    /** Действия после загрузки всех фишек и бонусов на поле */
    private void PlaceAdditionalElements()
    {
        // Adds up, for each starting cell, the length of its NextCaterpillarCell chain, not
        // counting the start and stopping at the first missing or disabled cell. For example,
        // chains of 3 and 2 cells give max = 5. That total is passed to the horizontal guidable
        // condition when the level has one.
        if (_caterpillars != null)
        {
            int max = 0;

            for (int i = 0; i < _caterpillars.Count; i++)
            {
                CellData cell = _caterpillars[i].NextCaterpillarCell;

                while (cell != null && cell.isEnabled)
                {
                    max++;
                    cell = cell.NextCaterpillarCell;
                }
            }

            if (level.conditionManager.GuidableHorizontal != null)
                level.conditionManager.GuidableHorizontal.SetTotalPartialCount(max);
        }
    }

    /** Возвращает ячейку по ряду и ставбцу */
    public CellData GetCell(int row, int col, bool checkLimits = false)
    {
        // Takes the row first and the column second. Limit checking is optional: with checkLimits
        // on, coordinates outside 8 by 10 return null, and without it they throw an index
        // exception.
        if (checkLimits)
        {
            if (row < 0 || col < 0 || row >= 8 || col >= 10)
                return null;
        }

        return cellRows[row][col];
    }

    /// <summary>
    /// Starts fallManager only; the other managers are driven through Update.
    /// </summary>
    public void Start()
    {
        fallManager.Start();
    }

    /// <summary>
    /// Advances at most one stage per tick, in priority order: moving falls or swaps, a pending
    /// portal reopen, closing portals after a user swap, pending matches, delayed effects, actors.
    /// When all of these are done, the listener's OnStable is called.
    /// </summary>
    public void Update(int timePassed)
    {
        // Without a user swap this turn, portal closing is allowed again.
        if (!level.endTurnManager.userMadeSwap)
            _canClosePortals = true;

        // Only unstable managers tick here, so a finished fall does not get more time while a swap
        // is still animating.
        if (!this.fallManager.IsStable || !this.swapManager.IsStable) // пока фишки меняются
        {
            // Тики обновляем только когда идет перемещение,
            // иначе могут всякие дурацкие эффекты возникать
            if (!this.fallManager.IsStable)
                this.fallManager.Update(timePassed);

            if (!this.swapManager.IsStable)
                this.swapManager.Update(timePassed);
        }
        else if (_needOpenPortalsAfterFall)
        {
            // Runs on the first tick after the falls started by closing the portals come to rest.
            _needOpenPortalsAfterFall = false;
            fallManager.OpenPortals();

            // Blocks the closing branch for the next tick, so that tick reaches matches or the
            // stable branch instead of closing the portals again.
            _canClosePortals = false;
        }
        else if (fallManager.HasOpenedPortals() && level.endTurnManager.userMadeSwap && _canClosePortals)
        {
            // If closing the portals started falls, the first branch handles them next, and the
            // reopen branch runs after they land.
            fallManager.ClosePortalsAndUpdateFalls();
            _needOpenPortalsAfterFall = !fallManager.IsStable;
        }
        else if (!matchManager.IsStable) // пока есть матчи
        {
            // Matches are handled only while falls, swaps and portal changes are at rest.
            _canClosePortals = true;
            matchManager.Update(timePassed);
        }
        else
        {
            _canClosePortals = true;

            // OnTempStable fires on every tick that reaches this branch, even while delayed
            // effects or actors are still running.
            if (listener != null)
                listener.OnTempStable();

            if (!delayedEffectManager.IsStable)
                delayedEffectManager.Update(timePassed);
            else if (level.endTurnManager.userMadeSwap && !actorManager.IsStable)
                actorManager.Update(timePassed);
            else
            {
                if (listener != null)
                {
                    listener.OnStable();
                }
            }
        }
    }
    
    /** Очистить поле */
    public void Clear()
    {
        // Empties the cells, brick list and most managers for reuse. The cell arrays and manager
        // objects stay, so Load can run again after Clear.
        foreach (CellData cell in cells)
            cell.Clear();

        brickList.Clear();

        fallManager.Clear();
        generationManager.Clear();
        fogManager.Clear();
        flyManager.Clear();
        starManager.Clear();
        locustManager.Clear();
        actorManager.Clear();
        catManager.Clear();
        // No Clear method is called on belkaManager; the reference is dropped instead.
        belkaManager = null;
        whaleManager.Clear();
        delayedEffectManager.Clear();
        swapManager.Clear();
        timerBombManager.Clear();
        matchManager.Clear();
        runeManager.Clear();
        fishManager.Clear();
        bailerManager.Clear();

        _caterpillars = null;

        // The row count is not reset here; LoadCells or CalculateLimits set it again.
        _maxCellRow = 0;
        _maxCellCol = 0;
        _minCellRow = 8;
        _minCellCol = 10;
        _colCount = 0;
        CrystalsCollected = 0;

        _hasUnavoidableMatches = false;
    }

    /** Дополнительная зачистка полей перед рестартом уровня */
    public void Cleanup()
    {
        // After this the field has no cells and no fallManager, so Update, Load and the brick
        // methods cannot be used until Init builds them again.
        cells = null;
        cellRows = null;
        cellCols = null;
        listener = null;

        fallManager.Cleanup();
        fallManager = null;
    }

    /** Стабилен ли этот FieldData */
    public bool IsStable
    {
        get
        {
            // Matches the waiting stages of Update: actors only count after a user swap. Portal
            // state and OnTempStable play no part here.
            return fallManager.IsStable
                   && swapManager.IsStable
                   && matchManager.IsStable
                   && delayedEffectManager.IsStable
                   && (!level.endTurnManager.userMadeSwap || actorManager.IsStable);
        }
    }

    /** Добавление кирпича */
    public void AddBrick(BrickData brick)
    {
        // Appends to the end of brickList, so saving lists bricks in the order they were added.
        brickList.AddLast(brick);

        if (listener != null)
            listener.OnFieldBrickAdded(brick);
    }

    /// <summary>
    /// These four return the enabled-cell bounds computed by LoadCells. Their values depend on
    /// whether Init, Clear or Load ran last.
    /// </summary>
    public int MinCellCol
    {
        get { return _minCellCol; }
    }

    public int MaxCellCol
    {
        get { return _maxCellCol; }
    }

    public int MinCellRow
    {
        get { return _minCellRow; }
    }

    public int MaxCellRow
    {
        get { return _maxCellRow; }
    }

    /// <summary>
    /// Does the same work as SimpleBlowBrick, plus advancing the flower pot stage and the bailer
    /// count, and without the sound. The brick must still be fixed to a cell, or land there through
    /// ForceLandBrick, since that cell is emptied afterwards.
    /// </summary>
    public void BailerBlowBrick(BrickData brick, bool isForcedSimple = false)
    {
        if (brick == null) return;

        // A brick that is still falling is first landed, so FixedCell is set before it is scored
        // and removed.
        if (brick.FixedCell == null)
        {
            fallManager.ForceLandBrick(brick);
        }

        level.ChangeScore(brick.libItem.points);

        if (listener != null)
            listener.OnBrickBlow(brick);

        brick.OnBlow();

        // The flower pot condition is used without a null check, so levels that blow bricks this
        // way must have one.
        FlowerPotConditionData flower = level.conditionManager.FlowerPot;
        flower.IncreaseFlowerStage();

        level.conditionManager.CountByBrickBlow(brick);
		bailerManager.IncrementCollectedCount();

        CellData cell = brick.FixedCell;

        // Tallies blows per color id; the first blow of a color adds the entry with 1, and the
        // next raises it to 2.
        if (brick.color != null) //счетчик
        {
            if (level.brickBlows.ContainsKey(brick.color.id))
                level.brickBlows[brick.color.id]++;
            else level.brickBlows.Add(brick.color.id, 1);
        }

        if (onBlowBrick != null)
            onBlowBrick(brick);

        // OnRemove and clearing the cell come before TriggerManagers, so the managers see an empty
        // cell while the brick's data is still intact.
        brick.OnRemove(isForcedSimple);
        cell.fixedBrick = null;

        // RemoveBrick and brick.Clear run after the managers have reacted to this brick.
        TriggerManagers(brick);

        RemoveBrick(brick);
        brick.Clear();

        // Random.Range with int bounds excludes the upper bound, so the lock lasts 150 to 169.
        fallManager.SetCellLockTimeout(cell, UnityEngine.Random.Range(150, 170));

        // Marks the freed cell for a waiting caterpillar that accepts it. The caterpillar also
        // moves its interest on to the next cell in its path, which then checks its own
        // reservation.
        if (cell.interestedCaterpillar != null && cell.interestedCaterpillar.TestIsValidForMovement(cell, true))
        {
            cell.isReservedForCaterpillar = true;

            if (cell.NextCaterpillarCell != null)
            {
                cell.NextCaterpillarCell.interestedCaterpillar = cell.interestedCaterpillar;
                cell.NextCaterpillarCell.CheckCaterpillarReservation();
            }
        }

    }

    /// <summary>
    /// Picks a sound from the brick's state; later checks override earlier ones, and states not
    /// listed play nothing. It then scores the brick, counts it for conditions and colors, and
    /// removes it the same way BailerBlowBrick does.
    /// </summary>
    public void SimpleBlowBrick(BrickData brick, bool isForcedSimple = false)
    {
        if (brick == null)
            return;

        string soundName = string.Empty;

        // The volume argument is fixed at 0.05 for every blow sound.
        if (brick.State != null)
        {
            if (brick.State is LineBrickState) soundName = "lineExp";
            if (brick.State is BombBrickState) soundName = "bankExp";
            if (brick.State is ColorBombBrickState) soundName = "bankExp";

            if (brick.State is GarbageBrickState) soundName = "woodBreak";
            if (brick.State is AntilineBrickState) soundName = "metalBreak";
        }

        // The empty default means no sound call for other states.
        if (!string.IsNullOrEmpty(soundName))
            AudioManager.Instance.PlaySound(soundName, false, 0.05f);

        if (brick.FixedCell == null)
        {
            fallManager.ForceLandBrick(brick);
        }

        level.ChangeScore(brick.libItem.points);

        if (listener != null)
            listener.OnBrickBlow(brick);

        brick.OnBlow();

        level.conditionManager.CountByBrickBlow(brick);

        if (brick.color != null) //счетчик
        {
            if (level.brickBlows.ContainsKey(brick.color.id))
                level.brickBlows[brick.color.id]++;
            else level.brickBlows.Add(brick.color.id, 1);
        }

        if (onBlowBrick != null)
            onBlowBrick(brick);

        // The cell is read after onBlowBrick runs, so handlers see the brick still fixed to its
        // cell.
        CellData cell = brick.FixedCell;

        brick.OnRemove(isForcedSimple);
        cell.fixedBrick = null;

        TriggerManagers(brick);

        RemoveBrick(brick);
        brick.Clear();

        fallManager.SetCellLockTimeout(cell, UnityEngine.Random.Range(150, 170));

        if (cell.interestedCaterpillar != null && cell.interestedCaterpillar.TestIsValidForMovement(cell, true))
        {
            cell.isReservedForCaterpillar = true;

            if (cell.NextCaterpillarCell != null)
            {
                cell.NextCaterpillarCell.interestedCaterpillar = cell.interestedCaterpillar;
                cell.NextCaterpillarCell.CheckCaterpillarReservation();
            }
        }
    }

    /*
     * Удаление кирпича
     * Метод удаляет кирпич, убирая его объект со сцены и освобождая ссылки
     */
    public void SimpleRemoveBrick(BrickData brick, bool isForcedSimple = false)
    {
        // Removes a brick with no score, sound, listener blow event or condition counting. It
        // still triggers the managers, locks the cell and reserves it for a waiting caterpillar.
        if (brick == null) return;

        if (brick.FixedCell == null)
        {
            fallManager.ForceLandBrick(brick);
        }

        CellData cell = brick.FixedCell;
        brick.OnRemove(isForcedSimple);
        cell.fixedBrick = null;

        TriggerManagers(brick);
        RemoveBrick(brick);
        brick.Clear();

        fallManager.SetCellLockTimeout(cell, UnityEngine.Random.Range(150, 170));

        // Unlike the blow methods, this skips the caterpillar's movement test and does not pass
        // the caterpillar on to the next cell.
        if (cell.interestedCaterpillar != null)
        {
            cell.isReservedForCaterpillar = true;

            if (cell.NextCaterpillarCell != null)
            {
                cell.NextCaterpillarCell.CheckCaterpillarReservation();
            }
        }
    }

    /// <summary>
    /// The single place where removal notifies the match, locust, rune, timer bomb and cat
    /// managers, called by all three remove paths. SimpleClearBrick does not call it.
    /// </summary>
    private void TriggerManagers(BrickData brick)
    {
        matchManager.Trigger(brick);
        locustManager.Trigger(brick);
        runeManager.Trigger(brick);
        timerBombManager.Trigger(brick);
        catManager.Trigger(brick);
    }

    /** Удаление кирпичика */
    public void RemoveBrick(BrickData brick)
    {
        // LinkedList.Remove finds the brick by a linear search and returns false if it is not
        // listed. The listener is notified in either case.
        brickList.Remove(brick);

        if (listener != null)
            listener.OnFieldBrickRemoved(brick);
    }

    /// <summary>
    /// Width and height of the enabled-cell bounding box from CalculateLimits.
    /// </summary>
    public int ColCount
    {
        get { return _colCount; }
    }

    public int RowCount
    {
        get { return _rowCount; }
    }

    /// <summary>
    /// Set only by OnCrystalCollected, and only on "super" levels.
    /// </summary>
    public bool AllCrystalsCollected
    {
        get { return _allCrystalsCollected; }
    }

    /** Заменяет кирпич выбранной ячеки на новый */
    public void ReplaceBrick(CellData cell, BrickParams param)
    {
        // Places a new brick in the cell, first removing any brick already there.
        bool cellLockEnabled = false;

        if (cell.fixedBrick != null)
        {
            // The fall lock covers the time between removing the old brick and placing the new
            // one, and it is lifted only if this call set it.
            fallManager.AddCellFallLock(cell);

            SimpleRemoveBrick(cell.fixedBrick, true);

            cellLockEnabled = true;
        }

        BrickData brick = new BrickData();
        brick.FixToCell(cell); // привязываем кирпич к ячейке, чтобы знать, откуда он упадет

        brick.Load(param, this);
        cell.fixedBrick = brick;
        AddBrick(brick);

        brick.State.OnCellChanged();

        // When the cell was empty, no lock was added, so none is removed.
        if (cellLockEnabled)
        {
            fallManager.RemoveCellFallLock(cell);
        }
    }

    /// <summary>
    /// Shows one of the best-ranked moves picked at random. With no moves left, it asks the turn
    /// manager to end the turn instead.
    /// </summary>
    public void ShowHint()
    {
        if (disableHints)
        {
            Debug.Log("Hints are disabled");
            return;
        }

        // Reads the cached move list, which RefreshMoves last computed, without searching again.
        List<MoveData> moves = swapManager.swapSearchManager.AvailableMoves;
        if (moves != null && moves.Count > 0)
        {
            MoveData move = ChooseRandomBestMove(moves);

            if (move != null)
            {
                move.ShowHint();
            }
        }
        else level.endTurnManager.TryToEndTurn();
    }

    /// <summary>
    /// Keeps every move tied with the best rank seen so far and returns one of them at random. For
    /// example, ranks [2,1,1] keep the second and third moves.
    /// </summary>
    private MoveData ChooseRandomBestMove(List<MoveData> moves)
    {
        List<MoveData> possibleMoves = new List<MoveData>();

        foreach (MoveData move in moves)
        {
            if (possibleMoves.Count == 0)
            {
                possibleMoves.Add(move);
                continue;
            }

            // A negative result means the new move ranks better, so the tie list restarts with it.
            int diff = MoveData.CompareByRank(move, possibleMoves[0]);
            if (diff < 0)
            {
                possibleMoves.Clear();
                possibleMoves.Add(move);
            }
            else if (diff == 0)
            {
                possibleMoves.Add(move);
            }
        }

        return possibleMoves.GetRandomElement();
    }

    /// <summary>
    /// The lightest removal: no fall landing, manager triggers, cell lock or caterpillar handling.
    /// The brick may have no cell, and then only the list and the brick are cleared.
    /// </summary>
    public void SimpleClearBrick(BrickData brick)
    {
        CellData cell = brick.FixedCell;
        brick.OnRemove(true);

        if (cell != null)
        {
            cell.fixedBrick = null;
        }

        RemoveBrick(brick);
        brick.Clear();
    }

    #region Save & Load

    /// <summary>
    /// Saves the bricks and cell elements as parallel lists, where entry i of each position list is
    /// the (row, col) of entry i of its data list. A cell with several elements repeats its
    /// coordinates. The managers' state is saved alongside.
    /// </summary>
    public FieldSaveData SaveToObject()
    {
        List<BrickParams> bricks = new List<BrickParams>();
        List<Vector2> brickCells = new List<Vector2>();

        for (LinkedListNode<BrickData> node = brickList.First; node != null; node = node.Next)
        {
            // Throws when any listed brick is not fixed to a cell, so saving must happen while no
            // brick is falling.
            if (node.Value.FixedCell == null)
            {
                throw new Exception();
            }
            brickCells.Add(new Vector2(node.Value.FixedCell.row, node.Value.FixedCell.col));
            bricks.Add(node.Value.SaveToObject());
        }

        List<CEDParamStruct> elements = new List<CEDParamStruct>();
        List<Vector2> elementCells = new List<Vector2>();

        // Cells are walked in flat index order, so elements are saved row by row.
        for (int i = 0; i < this.cells.Length; i++)
        {
            for (int j = 0; j < cells[i].elements.Count; j++)
            {
                elementCells.Add(new Vector2(cells[i].row, cells[i].col));
                elements.Add(cells[i].elements[j].SaveToObject());
            }
        }

        return new FieldSaveData
        {
            bricks = bricks,
            brickCells = brickCells,
            elements = elements,
            elementCells = elementCells,
            fog = this.fogManager.SaveToObject(),
            locust = this.locustManager.SaveToObject(),
            fly = this.flyManager.SaveToObject(),
            star = this.starManager.SaveToObject(),
            fish = fishManager.SaveToObject(),
            bailer = bailerManager.SaveToObject(),
            additionalTime = this.additionalTimeManager.SaveToObject(),
            rune = runeManager.SaveToObject(),
            timerBombs = timerBombManager.SaveToObject()
        };
    }

    /// <summary>
    /// Rebuilds the board from a save. It clears bricks, cell elements and some managers with falls
    /// suppressed. Then it spawns the saved elements, re-enables falls, spawns the saved bricks and
    /// relinks falls before the managers reload their own state.
    /// </summary>
    public void LoadFromObject(FieldSaveData file)
    {
        // Запрещаем триггерить падения
        fallManager.dontTriggerFalls = true;

        // удаляем все фишки
        List<BrickData> removables = new List<BrickData>();
        // Copies the list first, because SimpleClearBrick removes each brick from brickList and a
        // removed node's Next is null, which would end the walk early.
        for (LinkedListNode<BrickData> node = brickList.First; node != null; node = node.Next)
        {
            removables.Add(node.Value);
        }
        for (int i = 0; i < removables.Count; i++)
        {
            this.SimpleClearBrick(removables[i]);
        }

        //Для пущей памяти
        timerBombManager.Clear();

        // сбрасываем все элементы доски
        for (int i = 0; i < this.cells.Length; i++)
        {
            cells[i].interestedCaterpillar = null;

            // Always removes the first element until none are left, so removal during the loop
            // cannot skip entries.
            while (cells[i].elements.Count > 0)
            {
                cells[i].RemoveElement(cells[i].elements[0]);
            }
        }

        // Для пустоты
        this.catManager.Clear();
        this.belkaManager = null;
        this.whaleManager.Clear();

        // создаем, расставляем элементы доски согласно файлу
        for (int i = 0; i < file.elements.Count; i++)
        {
            // Vector2.x holds the row and y holds the column, matching how SaveToObject wrote
            // them.
            SpawnCellElement(this.GetCell((int)file.elementCells[i].x, (int)file.elementCells[i].y), file.elements[i]);
        }

        // Дарим разрешение на триггернуть падение фишек
        fallManager.dontTriggerFalls = false;

        //ибо SpawnBrick этим занимается
        for (int i = 0; i < file.bricks.Count; i++)
        {
            // Bricks spawn after dontTriggerFalls is cleared, and elements spawn before it.
            SpawnBrick(this.GetCell((int)file.brickCells[i].x, (int)file.brickCells[i].y), file.bricks[i]);
        }

        // Обновляем связи между клетками
        fallManager.UpdateCellsFallLinks();

        // Апдейтим движения
        this.swapManager.swapSearchManager.RefreshMoves();

        // забираем информацию у менеджеров
        this.fogManager.LoadFromObject(file.fog);
        this.locustManager.LoadFromObject(file.locust);
        this.flyManager.LoadFromObject(file.fly);
        this.starManager.LoadFromObject(file.star);
        this.fishManager.LoadFromObject(file.fish);
        this.bailerManager.LoadFromObject(file.bailer);
        this.additionalTimeManager.LoadFromObject(file.additionalTime);
        this.runeManager.LoadFromObject(file.rune);
        this.timerBombManager.LoadFromObject(file.timerBombs);
    }

    #endregion

    /** Попытка совершить обмен */

    public void TryToSwap(MoveData move, bool isInstant = false)
    {
        // Passes the primary cell as an object and the secondary cell as row and column.
        swapManager.TryToSwap(GetCell(move.primarySwapCell.row, move.primarySwapCell.col), move.secondarySwapCell.row,
            move.secondarySwapCell.col, isInstant);
    }
}
