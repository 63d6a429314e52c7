/*
 * Holds the saved state of one batch on the level map: its index, its column span, which level
 * pawn was chosen and whether it was finished, and where its level and decorator pawns sit.
 * Serialize and Deserialize turn this into a compact binary record. They append a pawn's game
 * module to its id only when the module is not Generic. The selection is kept as an index into the
 * level pawns, with -1 for none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.GraphoTools.serialization;

namespace QuateVia.levelselector.map
{
    [System.Serializable]
    public class MapLevelProgress : GraphoTools.serialization.ICustomSerializable
    {
        /// <summary>
        /// Joins id and module number in saved ids, so no pawn id may contain it.
        /// </summary>
        private const char MODULE_TYPE_SEPARATOR = '|';
        private const IngameModule DEFAULT_MODULE_TYPE = IngameModule.Generic;

        public int index;

        /// <summary>
        /// Index into levelPawns; -1 or any out-of-range value means nothing is selected.
        /// </summary>
        public int selectedLevelPawnIndex;
        public bool isSelectedLevelFinished;

        public MapLevelProgress.Pawn[] levelPawns;
        public MapLevelProgress.Pawn[] decoratorPawns;

        public int areaFirstColumn;
        public int areaLastColumn;

        /// <summary>
        /// One pawn: the id it is created from, its grid cell, and the game module used by level
        /// pawns; both constructors start with Generic.
        /// </summary>
        [System.Serializable]
        public struct Pawn
        {
            public string id;

            public int row;
            public int column;

            public IngameModule module;

            public Pawn(string id, MapScreenGrid.Coordinate position)
            {
                this.id = id;
                this.row = position.Row;
                this.column = position.Column;
                this.module = IngameModule.Generic;
            }

            public Pawn (string id, int row, int column)
            {
                this.id = id;
                this.row = row;
                this.column = column;
                this.module = IngameModule.Generic;
            }

            public MapScreenGrid.Coordinate Coordinate
            {
                get { return new MapScreenGrid.Coordinate(row, column); }
            }
        }

        [ObsoleteAttribute("Map paths are no longer saved!")]
        public List<MapScreenGrid.Coordinate[]> paths = new List<MapScreenGrid.Coordinate[]>();

        /// <summary>
        /// Pawn arrays stay null here until Deserialize or the caller fills them.
        /// </summary>
        public MapLevelProgress()
        {
            this.selectedLevelPawnIndex = -1;
            this.isSelectedLevelFinished = false;
        }

        /// <summary>
        /// Starts a batch with one level pawn and no decorator array.
        /// </summary>
        public MapLevelProgress(string levelName, int row, int column)
        {
            this.levelPawns = new Pawn[] { new Pawn(levelName, row, column) };
            this.selectedLevelPawnIndex = -1;
            this.isSelectedLevelFinished = false;
        }

        public GameLevel SelectedLevel {
            get {
                var levelPawn = SelectedLevelPawn;
                return levelPawn.HasValue ? GameLevels.Instance.GetLevel(levelPawn.Value.id, true) : null;
            }
        }

        /// <summary>
        /// Null when levelPawns is missing or the index falls outside it, as with the default -1.
        /// </summary>
        public Pawn? SelectedLevelPawn {
            get {
                return levelPawns != null && selectedLevelPawnIndex >= 0
                    && selectedLevelPawnIndex < levelPawns.Length
                    ? levelPawns[selectedLevelPawnIndex] : default(Pawn?);
            }
        }

        public bool IsFinished {
            get {
                return isSelectedLevelFinished;
            }
            set {
                isSelectedLevelFinished = value;
            }
        }

        /// <summary>
        /// Writes, in order: index, first and last column, the finished flag, the selected index,
        /// then for the level pawns and then the decorators a count followed by each pawn's id
        /// string, row and column. Every number is cast to short, so values outside -32768 to 32767
        /// do not read back unchanged.
        /// </summary>
        public byte[] Serialize() {
            using (var ms = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(ms)) {
                    writer.Write((short)index);
                    writer.Write((short)areaFirstColumn);
                    writer.Write((short)areaLastColumn);

                    writer.Write(isSelectedLevelFinished);
                    writer.Write((short)selectedLevelPawnIndex);

                    var pawnsArrays = new[] { levelPawns, decoratorPawns };
                    foreach (var pawns in pawnsArrays) { 
                        writer.Write((short)pawns.Count());
                        for (int i = 0; i < pawns.Length; ++i) {
                            Pawn pawn = pawns[i];

                            // Rejected because Deserialize splits ids on the separator.
                            if (pawn.id.Contains(MODULE_TYPE_SEPARATOR)) {
                                throw new ArgumentException("Pawn name must not contain " + MODULE_TYPE_SEPARATOR + " characters!");
                            }

                            // E.g. id A with a module whose value is 3 is written as A|3; a
                            // Generic pawn keeps its plain id.
                            string id = pawn.module != DEFAULT_MODULE_TYPE ? 
                                        pawn.id + MODULE_TYPE_SEPARATOR + ((int)pawn.module).ToString() 
                                        : pawn.id;
                            writer.Write(id);
                            writer.Write((short)pawn.row);
                            writer.Write((short)pawn.column);
                        }
                    }

                    // Flushed before ToArray so every written byte is in the stream.
                    writer.Flush();
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads fields in the order Serialize wrote them; the first array read is the level pawns,
        /// the second the decorators.
        /// </summary>
        public void Deserialize(byte[] data) {
            using (var ms = new MemoryStream(data, 0, data.Length)) {
                using (BinaryReader reader = new BinaryReader(ms)) {
                    index = reader.ReadInt16();

                    areaFirstColumn = reader.ReadInt16();
                    areaLastColumn = reader.ReadInt16();

                    isSelectedLevelFinished = reader.ReadBoolean();
                    selectedLevelPawnIndex = reader.ReadInt16();

                    for (int arrays = 0; arrays < 2; ++arrays) {
                        short numPawns = reader.ReadInt16();
                        var pawns = new Pawn[numPawns];
                        for (int i = 0; i < numPawns; ++i) {
                            string pawnId = reader.ReadString();
                            int row = reader.ReadInt16();
                            int column = reader.ReadInt16();

                            var pawn = new Pawn(pawnId, row, column);

                            // A separator splits the stored id back apart: A|3 gives id A and
                            // module value 3; without one the module stays Generic from the
                            // constructor.
                            if (pawn.id.Contains(MODULE_TYPE_SEPARATOR)) {
                                var idParts = pawn.id.Split(MODULE_TYPE_SEPARATOR);
                                pawn.id = idParts[0];
                                pawn.module = (IngameModule)int.Parse(idParts[1]);
                            }

                            pawns[i] = pawn;
                        }

                        if (arrays == 0) {
                            levelPawns = pawns;
                        } else if (arrays == 1) {
                            decoratorPawns = pawns;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tags this data as map level history for the serialization system.
        /// </summary>
        public CustomSerializationType GetCustomSerializationType() {
            return CustomSerializationType.MAP_LEVEL_HISTORY;
        }
    }
}
