/*
 * Serializable level map data: arrays of cells, elements and gems, each entry placed by integer x
 * and y, with elements and gems carrying a props struct. Props are structs, so missing numeric or
 * bool values read as zero or false.
 */
using System;

[Serializable]
public struct Map {
    public Cell[] cell;
    public Element[] element;
    public Gem[] gem;

    [Serializable]
    public struct Cell {
        public int x;
        public int y;
    }

    [Serializable]
    public struct Element {
        public int x;
        public int y;
        public ElementProps props;

        [Serializable]
        public struct ElementProps {
            public int level;
            public int color;
            public int id;
            public int conditionCount;
            public int count;
            public int delay;
            public int period;
            public int generatesRunes;
            public string predefinedColors;
            public int portalID;
            /// <summary>
            /// Exit, Order and RoadId are capitalized, unlike their neighbours; name-based
            /// serializers expect keys with that exact casing.
            /// </summary>
            public int Exit;
            public int Order;
            public int RoadId;
        }
    }

    [Serializable]
    public struct Gem {
        public int x;
        public int y;
        public GemProps props;

        [Serializable]
        public struct GemProps {
            public int color;
            public int id;
            public int count;
            public bool isVertical;
        }
    }
}
