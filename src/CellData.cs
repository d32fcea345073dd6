/*
 * Models one square of the match field: its grid position, eight neighbour links, a set of
 * mechanic flags, the bricks it holds or passes on, and a list of cell elements. AddElement,
 * RemoveElement and TransferElementFrom keep that list, the brick-blocker count and the
 * fall-modifier list in step, and report each change to the listener and to field.fallManager.
 * Fall routing first needs DefineFallTopCell, DefineFallBottomCell and UpdateModifiersCache to
 * run, because the Test methods read only their results. TakeHit passes a hit through the elements
 * and the fixed brick in a fixed order, and the enumerators give neighbour, line and radius sets
 * for area effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class CellData
{
    /// <summary>
    /// Owning field; used for crystal collection, fall-manager notices and the whole-field scan in
    /// GetAround.
    /// </summary>
    public FieldData field;
    public int row;
    public int col;
    /// <summary>
    /// Direct neighbour links, null at the field edge; the line and neighbour enumerators follow
    /// only these links, so a null link ends a line.
    /// </summary>
    public CellData topCell;
    public CellData leftCell;
    public CellData rightCell;
    public CellData bottomCell;
    public CellData topLeftCell;
    public CellData topRightCell;
    public CellData bottomLeftCell;
    public CellData bottomRightCell;
    public bool hasCaterpillarRoad;
    public bool isEmpty;
    public bool isEnabled;
    public bool hasGenerator;
    public bool hasFloor;
    public bool hasTransparentBody;
    public bool hasWeb;
    public bool hasSpiderLeg;
    public bool hasTrash;
    public bool hasTreasure;
    public bool hasChameleon;
    public bool hasRotator;
    public bool hasFog;
    public bool hasRuneReceiver;
    public bool hasLocustReceiver;
    public bool hasCaterpillarReceiver;
    public bool isReservedForCaterpillar;
    public bool hasShell;
    public bool hasShellLeaf;
    public bool hasSprawler;
    public bool hasColorShell;
    public bool hasFly;
    public bool hasSpiderBody;
    public bool isColorPortal;
    public bool hasPregeneratedNut;
    public bool hasNut;
    public bool hasJug;
    public bool hasCrystal;
    public bool hasHoney;
    public bool blocksBricks;
    public bool coversBricks;
    /// <summary>
    /// Level from the most recent AddBrickCover; RemoveBrickCover leaves it unchanged.
    /// </summary>
    public int coversBrickLevel;
    public bool isFallThrough;
    public bool isUnmatchable;
    public PortalData topPortal;
    public PortalData bottomPortal;
    public ICellDataListener listener;
    /// <summary>
    /// Caterpillar that CheckCaterpillarReservation tests and that CheckNeightbourForCaterpillar
    /// hands on to the next road cell.
    /// </summary>
    public CaterpillarBrickState interestedCaterpillar;
    public GeneratorCED generator;
    public List<BaseCellElementData> elements;
    /// <summary>
    /// Where a brick arrives from and where it leaves to, set by DefineFallTopCell and
    /// DefineFallBottomCell; null means no source or no exit.
    /// </summary>
    public CellData fallTopCell;
    public CellData fallBottomCell;
    /// <summary>
    /// Zero makes TestIsAbleToPassOutBrick return false; a diagonal fall in is allowed only when
    /// this equals 1.
    /// </summary>
    public int fallIncomingBrickSourceType;
    /// <summary>
    /// Any value above zero makes both TestIsValidForBrickFallOut and TestIsValidForBrickFallIn
    /// return false.
    /// </summary>
    public int fallLockCount;
    /// <summary>
    /// fixedBrick is the brick at rest here, incomingBrick is one still passing through, and
    /// outcomingBrick is the one last handed off by FallOutBrick.
    /// </summary>
    public BrickData fixedBrick;
    public BrickData incomingBrick;
    public BrickData outcomingBrick;
    private bool _hasFeedback;
    /// <summary>
    /// Counts held elements that have blocksBricks set; blocksBricks stays true until the count
    /// drops back to zero. Example: adding two blockers gives 2, and after removing one the count
    /// is 1 and the cell still blocks.
    /// </summary>
    private int _brickBlockers;
    /// <summary>
    /// Number of AddBrickCover calls not yet matched by RemoveBrickCover.
    /// </summary>
    private int _brickCovers;
    /// <summary>
    /// While this is above zero TakeHit does nothing; AddHitLock and RemoveHitLock raise and lower
    /// it in pairs.
    /// </summary>
    private int _hitLockCount;
    /// <summary>
    /// Elements that also implement ICellFallModifier, kept in step with elements by AddElement,
    /// RemoveElement and OnElementTransferedOut.
    /// </summary>
    private List<ICellFallModifier> _fallModifiers;

    /// <summary>
    /// Only stores the position and owner and allocates the lists; every flag starts false and
    /// every link null until set from outside.
    /// </summary>
    public CellData(FieldData field, int row, int col)
    {
        this.field = field;
        this.row = row;
        this.col = col;
        elements = new List<BaseCellElementData>();
        _fallModifiers = new List<ICellFallModifier>();
    }

    /// <summary>
    /// Resets a subset of flags and both portals; the other flags, the element list and the bricks
    /// keep their values, unlike in Clear.
    /// </summary>
    public void Load()
    {
        isEnabled = false;
        hasGenerator = false;
        hasFloor = false;
        topPortal = null;
        bottomPortal = null;
        hasRotator = false;
        hasChameleon = false;

        hasFly = false;

        // Goes through the property setter, so only the stored flag is cleared; HasFeedback still
        // reads true while the fixed brick's state is an IFeedbacker.
        HasFeedback = false;

        hasNut = false;
        isUnmatchable = false;
    }

    /// <summary>
    /// Each element detaches and clears itself before the list is emptied, then flags, links,
    /// bricks and counters are reset. isEmpty, hasCaterpillarRoad, hasJug, hasHoney, row, col and
    /// the neighbour links are not reset, and unlike RemoveElement no listener or fall-manager call
    /// is made.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].OnRemovedFromCell();
            elements[i].Clear();
        }
        
        isEnabled = false;
        hasGenerator = false;
        hasFloor = false;
        hasFly = false;
        hasFog = false;
        hasSpiderBody = false;
        hasRuneReceiver = false;
        HasFeedback = false;
        hasWeb = false;
        hasTrash = false;
        hasTreasure = false;
        hasCrystal = false;
        isColorPortal = false;
        hasCaterpillarReceiver = false;
        hasLocustReceiver = false;
        isReservedForCaterpillar = false;
        coversBricks = false;
        coversBrickLevel = 0;
        hasShell = false;
        hasShellLeaf = false;
        hasColorShell = false;
        hasTransparentBody = false;
        isFallThrough = false;
        hasSprawler = false;
        hasPregeneratedNut = false;
        hasNut = false;
        isUnmatchable = false;
        hasRotator = false;
        hasChameleon = false;
        hasSpiderLeg = false;
        blocksBricks = false;
        listener = null;
        interestedCaterpillar = null;
        topPortal = null;
        bottomPortal = null;
        fallTopCell = null;
        fallBottomCell = null;
        generator = null;
        fallIncomingBrickSourceType = 0;
        fixedBrick = null;
        incomingBrick = null;
        outcomingBrick = null;
        elements.Clear();
        _fallModifiers.Clear();
        fallLockCount = 0;
        _brickBlockers = 0;
        _hitLockCount = 0;
        _brickCovers = 0;
    }

    /// <summary>
    /// Picks the cell a brick falls into this one from. A generator cell has no source, and a top
    /// portal redirects to the portal's inCell; otherwise the walk goes upward past disabled or
    /// fall-through cells. Example: if the cell above is disabled and the one above that is
    /// enabled, fallTopCell is two rows up.
    /// </summary>
    public void DefineFallTopCell()
    {
        if (hasGenerator)
        {
            fallTopCell = null;
            return;
        }

        if (topPortal != null)
        {
            fallTopCell = topPortal.inCell;
            return;
        }

        fallTopCell = topCell;

        while (fallTopCell != null && (!fallTopCell.isEnabled || fallTopCell.isFallThrough))
        {
            fallTopCell = fallTopCell.topCell;
        }

        // A cell with a bottom portal sends its brick to the portal's outCell (see
        // DefineFallBottomCell), so it cannot also feed this cell.
        if (fallTopCell != null && fallTopCell.bottomPortal != null)
        {
            fallTopCell = null;
        }
    }

    /// <summary>
    /// Mirror of DefineFallTopCell: a bottom portal redirects to its outCell, and otherwise the
    /// walk goes down past disabled or fall-through cells.
    /// </summary>
    public void DefineFallBottomCell()
    {
        if (bottomPortal != null)
        {
            fallBottomCell = bottomPortal.outCell;
            return;
        }

        fallBottomCell = bottomCell;

        while (fallBottomCell != null && (!fallBottomCell.isEnabled || fallBottomCell.isFallThrough))
        {
            fallBottomCell = fallBottomCell.bottomCell;
        }

        if (fallBottomCell != null)
        {
            // Such a cell takes bricks only from its generator or its portal, per
            // DefineFallTopCell, so it is not a fall target from here.
            if (fallBottomCell.hasGenerator || fallBottomCell.topPortal != null)
            {
                fallBottomCell = null;
            }
        }
    }

    /// <summary>
    /// Results of UpdateModifiersCache; the four Test methods read these instead of asking the
    /// modifiers each time, so they reflect the state at the last update.
    /// </summary>
    private bool _cachedAbleToPassInBrickVer;
    private bool _cachedAbleToPassInBrickDiag;
    private bool _cachedModifiersAllowToPassOutBrickVer;
    private bool _cachedModifiersAllowToPassOutBrickDiag;

    /// <summary>
    /// Combines the fixed brick's own fall test with every fall modifier by logical AND, once per
    /// direction; the "in" values also need isEnabled. Example: an enabled, empty cell with only a
    /// FloorCED gets out-diagonal true, out-vertical false and both in values true, while a
    /// CrystalCED makes all four false. Run it again after fixedBrick, isEnabled or the modifiers
    /// change.
    /// </summary>
    public void UpdateModifiersCache()
    {
        _cachedModifiersAllowToPassOutBrickDiag = fixedBrick == null || fixedBrick.TestIsValidForFall(true);
        _cachedModifiersAllowToPassOutBrickVer = fixedBrick == null || fixedBrick.TestIsValidForFall(false);
        _cachedAbleToPassInBrickDiag = isEnabled && (fixedBrick == null || fixedBrick.TestIsValidForFall(true));
        _cachedAbleToPassInBrickVer = isEnabled && (fixedBrick == null || fixedBrick.TestIsValidForFall(false));

        foreach (var modifier in _fallModifiers)
        {
            _cachedModifiersAllowToPassOutBrickDiag = _cachedModifiersAllowToPassOutBrickDiag && modifier.TestIsAllowsBrickFallOut(true);
            _cachedModifiersAllowToPassOutBrickVer = _cachedModifiersAllowToPassOutBrickVer && modifier.TestIsAllowsBrickFallOut(false);
            _cachedAbleToPassInBrickDiag = _cachedAbleToPassInBrickDiag && modifier.TestIsAllowsBrickFallIn(true);
            _cachedAbleToPassInBrickVer = _cachedAbleToPassInBrickVer && modifier.TestIsAllowsBrickFallIn(false);
        }
    }

    /// <summary>
    /// Unlike TestIsValidForBrickFallOut, this ignores which brick is held and ignores
    /// fallLockCount.
    /// </summary>
    public bool TestIsAbleToPassOutBrick(bool diagonalMode = false)
    {
        if (diagonalMode)
        {
            return fallIncomingBrickSourceType != 0 && _cachedModifiersAllowToPassOutBrickDiag;
        }

        return fallIncomingBrickSourceType != 0 && _cachedModifiersAllowToPassOutBrickVer;
    }

    public bool TestIsAbleToPassInBrick(bool diagonalMode = false)
    {
        return diagonalMode ? _cachedAbleToPassInBrickDiag : _cachedAbleToPassInBrickVer;
    }

    /// <summary>
    /// continueMode asks about a brick still passing through (incomingBrick), otherwise about the
    /// resting fixedBrick; that brick must exist and the cell must not be fall-locked.
    /// </summary>
    public bool TestIsValidForBrickFallOut(bool diagonalMode, bool continueMode)
    {
        if (continueMode && incomingBrick == null)
        {
            return false;
        }

        if (!continueMode && fixedBrick == null)
        {
            return false;
        }

        if (fallLockCount > 0)
        {
            return false;
        }

        return diagonalMode ? _cachedModifiersAllowToPassOutBrickDiag : _cachedModifiersAllowToPassOutBrickVer;
    }

    /// <summary>
    /// A cell accepts a brick only when it is enabled, holds no resting or incoming brick and is
    /// not locked; the cached in value then decides.
    /// </summary>
    public bool TestIsValidForBrickFallIn(bool diagonalMode = false)
    {
        if (incomingBrick != null || fixedBrick != null || fallLockCount > 0 || !isEnabled)
        {
            return false;
        }

        if (diagonalMode && fallIncomingBrickSourceType != 1)
        {
            return false;
        }

        return diagonalMode ? _cachedAbleToPassInBrickDiag : _cachedAbleToPassInBrickVer;
    }

    /// <summary>
    /// Moves the passing brick (continueMode) or the resting brick into outcomingBrick and empties
    /// the slot it came from.
    /// </summary>
    public void FallOutBrick(bool continueMode)
    {
        if (continueMode)
        {
            outcomingBrick = incomingBrick;
            incomingBrick = null;
        }
        else
        {
            outcomingBrick = fixedBrick;
            fixedBrick = null;
        }
    }

    /// <summary>
    /// Routes one hit. A front FogCED gets it first; failing that, the first front element that
    /// accepts it; failing both, the fixed brick and then the first back element that accepts.
    /// Every path ends with a crystal attempt, and the trash flag is passed only when a front
    /// TrashCED took the hit.
    /// </summary>
    public void TakeHit(int hitType, ColorLibItem hitColor = null)
    {
        if (_hitLockCount > 0)
        {
            return;
        }

        // Sorts highest layer first and keeps the sorted list in elements; because Reverse follows
        // a stable sort, elements with equal layer end up in reverse of their previous order.
        elements = elements.OrderBy(o => o.layer).Reverse().ToList();
        foreach (var el in elements)
        {
            if (el.isFront)
            {
                // A front fog takes the hit before any other element, whatever their layers.
                if (el is FogCED && el.TakeHit(hitType, hitColor))
                {
                    TryToTakeCrystal();
                    // Leaving at once also matters because an element's TakeHit can remove it from
                    // elements, as ColorShellCED does, and a foreach over a changed List throws on
                    // its next step.
                    return;
                }
            }
        }

        foreach (var el in elements)
        {
            if (el.isFront)
            {
                if(el.TakeHit(hitType, hitColor))
                {
                    TryToTakeCrystal(el is TrashCED);
                    return;
                }
            }
        }

        // Reached only when no front element took the hit; the brick is hit even if a back element
        // then takes the hit too.
        if (fixedBrick != null)
        {
            fixedBrick.TakeHit(hitType, hitColor);
        }

        foreach (var el in elements)
        {
            if (!el.isFront)
            {
                if (el.TakeHit(hitType, hitColor))
                {
                    // Only the first back element that accepts is hit.
                    break;
                }
            }
        }
        
        TryToTakeCrystal(false);
    }

    /// <summary>
    /// Collects only when hasCrystal is set, a CrystalCED is present and no element has
    /// blocksCrystal. The level is read before CollectCrystal so that field.OnCrystalCollected gets
    /// it, and isTrashCed lengthens the crystal's removal delays.
    /// </summary>
    public void TryToTakeCrystal(bool isTrashCed = false)
    {
        if (!hasCrystal)
        {
            return;
        }

        CrystalCED crystalCed = null;
        foreach (var el in elements)
        {
            if (el is CrystalCED)
            {
                crystalCed = (CrystalCED)el;
            }

            // Checked for every element, so a blocker anywhere in the list, before or after the
            // crystal, stops collection.
            if (el.blocksCrystal)
            {
                return;
            }
        }

        if (crystalCed == null)
        {
            return;
        }

        int crystalLevel = crystalCed.level;
        crystalCed.CollectCrystal(isTrashCed);
        field.OnCrystalCollected(crystalLevel);
    }

    /// <summary>
    /// False as soon as one element forbids swapping, such as a CrystalCED; otherwise it follows
    /// isEnabled.
    /// </summary>
    public bool AllowsSwap
    {
        get
        {
            foreach (var el in elements)
            {
                if (!el.IsAllowSwap)
                {
                    return false;
                }
            }

            return this.isEnabled;
        }
    }

    /// <summary>
    /// True while the stored flag is set or the fixed brick's state is an IFeedbacker; the setter
    /// writes only the flag.
    /// </summary>
    public bool HasFeedback
    {
        get { return _hasFeedback || (fixedBrick != null && fixedBrick.State is IFeedbacker); }
        set { _hasFeedback = value; }
    }

    /// <summary>
    /// Not clamped; each AddHitLock needs one RemoveHitLock, or TakeHit stays disabled.
    /// </summary>
    public void AddHitLock()
    {
        _hitLockCount++;
    }

    public void RemoveHitLock()
    {
        _hitLockCount--;
    }

    /// <summary>
    /// Counts only elements whose blocksBricks is set, matching the increment in AddElement.
    /// </summary>
    private void DropBrickBlocker(BaseCellElementData element)
    {
        if (element.blocksBricks)
        {
            _brickBlockers--;
            if (_brickBlockers == 0)
            {
                blocksBricks = false;
            }
        }
    }

    /// <summary>
    /// Full removal: the counter and list are updated, the element resets its cell flags in
    /// OnRemovedFromCell, the listener and fall manager are told, and the element is cleared last.
    /// Null is ignored.
    /// </summary>
    public void RemoveElement(BaseCellElementData element)
    {
        if (element == null)
        {
            return;
        }

        DropBrickBlocker(element);

        elements.Remove(element);
        element.OnRemovedFromCell();

        if (listener != null)
        {
            listener.OnCellElementRemoved(element);
        }

        ICellFallModifier fallModifier = element as ICellFallModifier;
        if (fallModifier != null)
        {
            _fallModifiers.Remove(fallModifier);
            // true marks a removal here; AddElement passes false for an addition.
            field.fallManager.OnCellFallModifierChanged(this, true);
        }

        element.Clear();
    }

    /// <summary>
    /// Counterpart of RemoveElement; Init is not called here, and blocksBricks is read at this
    /// moment to update the counter. Null is ignored.
    /// </summary>
    public void AddElement(BaseCellElementData element)
    {
        if (element == null)
        {
            return;
        }

        if (element.blocksBricks)
        {
            _brickBlockers++;
            blocksBricks = true;
        }

        elements.Add(element);

        ICellFallModifier fallModifier = element as ICellFallModifier;
        if (fallModifier != null)
        {
            _fallModifiers.Add(fallModifier);
            field.fallManager.OnCellFallModifierChanged(this, false);
        }

        if (listener != null)
        {
            listener.OnCellElementAdded(element);
        }
    }

    /// <summary>
    /// Detaches without OnRemovedFromCell or Clear, so the element keeps its state and
    /// TransferElementFrom can add it to another cell.
    /// </summary>
    public void OnElementTransferedOut(BaseCellElementData element)
    {
        DropBrickBlocker(element);

        elements.Remove(element);

        if (listener != null)
        {
            listener.OnCellElementRemoved(element);
        }
        
        ICellFallModifier fallModifier = element as ICellFallModifier;
        if (fallModifier != null)
        {
            _fallModifiers.Remove(fallModifier);
            field.fallManager.OnCellFallModifierChanged(this, true);
        }
    }

    /// <summary>
    /// Compares the exact runtime type, so a subclass of elementClass does not match; returns the
    /// first hit or null.
    /// </summary>
    public BaseCellElementData GetElementData(Type elementClass)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i].GetType() == elementClass)
            {
                return elements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Order matters: the element leaves the source cell first, then joins this one (counter,
    /// modifiers, listener), and only then learns its new parent through OnChangeParentCell.
    /// Nothing happens if the source has no element of that exact type.
    /// </summary>
    public void TransferElementFrom(CellData cell, Type elementClass)
    {
        BaseCellElementData element = cell.GetElementData(elementClass);

        if (element == null)
        {
            return;
        }

        cell.OnElementTransferedOut(element);
        this.AddElement(element);
        element.OnChangeParentCell(this);
    }

    /// <summary>
    /// Uses an is test, so unlike GetElementData any subclass of FogCED also counts.
    /// </summary>
    public void RefreshHasFog()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i] is FogCED)
            {
                hasFog = true;
                return;
            }
        }

        hasFog = false;
    }

    /// <summary>
    /// Covers stack: each call adds one, and coversBricks stays true until every cover is removed.
    /// </summary>
    public void AddBrickCover(int level)
    {
        _brickCovers++;
        coversBrickLevel = level;
        coversBricks = true;
    }

    public void RemoveBrickCover()
    {
        _brickCovers--;

        coversBricks = (_brickCovers != 0);
    }

    /// <summary>
    /// Forwards to every element that implements IFeedbacker, and to the fixed brick's state when
    /// it does; FeedbackOff and FeedbackImpulse follow the same pattern.
    /// </summary>
    public void FeedbackOn()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            IFeedbacker feedbacker = elements[i] as IFeedbacker;
            if (feedbacker != null)
            {
                feedbacker.FeedbackOn();
            }
        }

        if (fixedBrick != null && fixedBrick.State is IFeedbacker)
        {
            ((IFeedbacker)fixedBrick.State).FeedbackOn();
        }
    }

    public void FeedbackOff()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            IFeedbacker feedbacker = elements[i] as IFeedbacker;
            if (feedbacker != null)
            {
                feedbacker.FeedbackOff();
            }
        }

        if (fixedBrick != null && fixedBrick.State is IFeedbacker)
        {
            ((IFeedbacker)fixedBrick.State).FeedbackOff();
        }
    }

    public void FeedbackImpulse()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            IFeedbacker feedbacker = elements[i] as IFeedbacker;
            if (feedbacker != null)
            {
                feedbacker.FeedbackImpulse();
            }
        }

        if (fixedBrick != null && fixedBrick.State is IFeedbacker)
        {
            ((IFeedbacker)fixedBrick.State).FeedbackImpulse();
        }
    }

    /// <summary>
    /// Reserves this cell when its caterpillar can move here, then recurses along the road, giving
    /// each next cell the same caterpillar. The chain stops at the first cell that fails the test
    /// or has no next road cell, so the recursion depth equals the reserved run.
    /// </summary>
    public void CheckCaterpillarReservation()
    {
        if (interestedCaterpillar != null && interestedCaterpillar.TestIsValidForMovement(this, true))
        {
            isReservedForCaterpillar = true;
            CheckNeightbourForCaterpillar();
        }
    }

    public void CheckNeightbourForCaterpillar()
    {
        // NextCaterpillarCell is a property and is computed anew on each read.
        if (isReservedForCaterpillar && (NextCaterpillarCell != null))
        {
            NextCaterpillarCell.interestedCaterpillar = interestedCaterpillar;
            NextCaterpillarCell.CheckCaterpillarReservation();
        }
    }

    public CellData NextCaterpillarCell
    {
        get { return GetCaterpillarCellByOrder(CaterpillarRoadOrder + 1); }
    }

    public CellData PrevCaterpillarCell
    {
        get { return GetCaterpillarCellByOrder(CaterpillarRoadOrder - 1); }
    }

    /// <summary>
    /// Checks right, left, top and bottom in that order and returns the first neighbour whose road
    /// order equals order; RoadId is not compared.
    /// </summary>
    private CellData GetCaterpillarCellByOrder(int order)
    {
        if (rightCell != null && rightCell.CaterpillarRoadOrder == order)
        {
            return rightCell;
        }

        if (leftCell != null && leftCell.CaterpillarRoadOrder == order)
        {
            return leftCell;
        }

        if (topCell != null && topCell.CaterpillarRoadOrder == order)
        {
            return topCell;
        }

        if (bottomCell != null && bottomCell.CaterpillarRoadOrder == order)
        {
            return bottomCell;
        }

        return null;
    }

    /// <summary>
    /// -1 when the cell holds no CaterpillarRoadCED.
    /// </summary>
    public int CaterpillarRoadOrder
    {
        get
        {
            BaseCellElementData elementData = GetElementData(typeof(CaterpillarRoadCED));
            return elementData != null ? ((CaterpillarRoadCED) elementData).Order : -1;
        }
    }

    public int CaterpillarRoadId
    {
        get
        {
            BaseCellElementData elementData = GetElementData(typeof(CaterpillarRoadCED));
            return elementData != null ? ((CaterpillarRoadCED) elementData).RoadId : -1;
        }
    }

    /// <summary>
    /// Drops the reference without moving it to outcomingBrick, unlike FallOutBrick.
    /// </summary>
    public void LoseBrick()
    {
        fixedBrick = null;
    }

    public bool DisablesAntiline
    {
        get { return hasHoney || hasWeb || hasSpiderLeg; }
    }

    /// <summary>
    /// True if any listed flag is set; hasFloor, hasGenerator, hasHoney, hasJug, hasCrystal,
    /// hasShell and hasColorShell are not among them.
    /// </summary>
    public bool HasAnyMechanic
    {
        get
        {
            if (hasWeb)
            {
                return true;
            }

            if (hasSpiderLeg)
            {
                return true;
            }

            if (hasTrash)
            {
                return true;
            }
            
            if (hasTreasure)
            {
                return true;
            }

            if (hasChameleon)
            {
                return true;
            }

            if (hasRotator)
            {
                return true;
            }

            if (hasFog)
            {
                return true;
            }

            if (isReservedForCaterpillar)
            {
                return true;
            }

            if (hasShellLeaf)
            {
                return true;
            }

            if (hasSprawler)
            {
                return true;
            }

            if (hasFly)
            {
                return true;
            }

            if (hasSpiderBody)
            {
                return true;
            }

            if (isColorPortal)
            {
                return true;
            }

            if (hasPregeneratedNut)
            {
                return true;
            }

            if (hasNut)
            {
                return true;
            }

            if (blocksBricks)
            {
                return true;
            }

            if (coversBricks)
            {
                return true;
            }

            if (isFallThrough)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// For example, row 3 and col 5 give "[3,5]".
    /// </summary>
    public override string ToString()
    {
        return $"[{row},{col}]";
    }

    /// <summary>
    /// Up to eight existing neighbours: the four straight ones first, then the four diagonal ones.
    /// </summary>
    public IEnumerable<CellData> GetNeighbor()
    {
        foreach (var cell in GetCrossNeighbor())
        {
            yield return cell;
        }
        
        foreach (var cell in GetObliqueNeighbor())
        {
            yield return cell;
        }
    }

    public IEnumerable<CellData> GetCrossNeighbor()
    {
        if (topCell != null) yield  return topCell;
        if (leftCell != null) yield  return leftCell;
        if (rightCell != null) yield  return rightCell;
        if (bottomCell != null) yield  return bottomCell;
    }

    public IEnumerable<CellData> GetObliqueNeighbor()
    {
        if (topLeftCell != null) yield return topLeftCell;
        if (topRightCell != null) yield return topRightCell;
        if (bottomLeftCell != null) yield return bottomLeftCell;
        if (bottomRightCell != null) yield return bottomRightCell;
    }

    /// <summary>
    /// Whole rays to the field edge in the order up, right, down, left, not including this cell;
    /// rays follow links only, so disabled cells are included.
    /// </summary>
    public IEnumerable<CellData> GetCross()
    {
        foreach (var cell in GetTopLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetRightLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetBottomLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetLeftLine())
        {
            yield return cell;
        }
    }

    /// <summary>
    /// GetCross plus, for each existing diagonal neighbour, that cell and its two outward rays.
    /// Example: the top-right cell is followed by everything above it and then everything to its
    /// right.
    /// </summary>
    public IEnumerable<CellData> GetTripleCross()
    {
        foreach (var cell in GetTopLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetRightLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetBottomLine())
        {
            yield return cell;
        }
        
        foreach (var cell in GetLeftLine())
        {
            yield return cell;
        }

        if (topRightCell != null)
        {
            yield return topRightCell;

            foreach (var cell in topRightCell.GetTopLine())
            {
                yield return cell;
            }
        
            foreach (var cell in topRightCell.GetRightLine())
            {
                yield return cell;
            }
        }

        if (topLeftCell != null)
        {
            yield return topLeftCell;

            foreach (var cell in topLeftCell.GetTopLine())
            {
                yield return cell;
            }
        
            foreach (var cell in topLeftCell.GetLeftLine())
            {
                yield return cell;
            }
        }

        if (bottomRightCell != null)
        {
            yield return bottomRightCell;
            
            foreach (var cell in bottomRightCell.GetBottomLine())
            {
                yield return cell;
            }
            
            foreach (var cell in bottomRightCell.GetRightLine())
            {
                yield return cell;
            }
        }

        if (bottomLeftCell != null)
        {
            yield return bottomLeftCell;
            
            foreach (var cell in bottomLeftCell.GetBottomLine())
            {
                yield return cell;
            }
            
            foreach (var cell in bottomLeftCell.GetLeftLine())
            {
                yield return cell;
            }
        }

    }

    /// <summary>
    /// Walks topCell links until null, starting with the neighbour rather than this cell; the other
    /// three line methods do the same in their own direction.
    /// </summary>
    public IEnumerable<CellData> GetTopLine()
    {
        CellData nextCell = topCell;
        while (nextCell != null)
        {
            yield return nextCell;
            nextCell = nextCell.topCell;
        }
    }

    public IEnumerable<CellData> GetRightLine()
    {
        CellData nextCell = rightCell;
        while (nextCell != null)
        {
            yield return nextCell;
            nextCell = nextCell.rightCell;
        }
    }

    public IEnumerable<CellData> GetBottomLine()
    {
        CellData nextCell = bottomCell;
        while (nextCell != null)
        {
            yield return nextCell;
            nextCell = nextCell.bottomCell;
        }
    }

    public IEnumerable<CellData> GetLeftLine()
    {
        CellData nextCell = leftCell;
        while (nextCell != null)
        {
            yield return nextCell;
            nextCell = nextCell.leftCell;
        }
    }

    /// <summary>
    /// Yields every enabled cell within Manhattan distance 2, including this cell at distance 0, so
    /// at most 13 cells. Example: from [4,4], the cells [4,6] and [5,5] qualify but [6,5] (distance
    /// 3) does not. Each enumeration scans all of field.cells.
    /// </summary>
    public IEnumerable<CellData> GetAround()
    {
        int radius = 2;
        
        foreach (var cell in field.cells)
        {
            if (cell != null && cell.isEnabled)
            {
                var dist = UnityEngine.Mathf.Abs(this.row - cell.row) + UnityEngine.Mathf.Abs(this.col - cell.col);
                
                if(dist <= radius)
                {
                    yield return cell;
                }
            }
        }
    }
}
