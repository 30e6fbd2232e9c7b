/*
 * Reads an XML text of Addon elements into per-group lists of design ids and lengths, then on the
 * first lookup turns each group into conflict records that pair a brick with every other brick of
 * its group. The constructor only parses. CreateMap builds AlignmentConflicts and the id-keyed map
 * once, and both lookup methods call it first. Lookups key on the brick's design id as text, while
 * AlignmentBrick.IsBrick compares integer ids instead.
 */
using LEGO.DBILib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace LEGO.DBIX.AlignmentElements
{
    [Serializable]
    public class AlignmentElementsModel
    {
        /// <summary>
        /// Each pair is the designid text and the number parsed from the text attribute, or -1 when
        /// that attribute is absent; the axle and beam lists are filled in document order.
        /// </summary>
        private List<System.Tuple<string, float>> _xmlBrickIdsAxels = new List<System.Tuple<string, float>>();
        private List<System.Tuple<string, float>> _xmlBrickIdsBeams = new List<System.Tuple<string, float>>();
        private List<System.Tuple<string, float>> _xmlBrickIdsPanels = new List<System.Tuple<string, float>>();
        /// <summary>
        /// Null until the first lookup runs CreateMap; it then holds one entry per stored Addon,
        /// with axles before beams before panels.
        /// </summary>
        public List<AlignmentConflict> AlignmentConflicts;
        /// <summary>
        /// Built once by CreateMap and keyed by design id text; a non-null value is what marks the
        /// map as already built.
        /// </summary>
        private Dictionary<string, AlignmentConflict> _conflictsMap;

        public AlignmentElementsModel(string XmlText)
        {
            XmlDocument XDoc = new XmlDocument();
            // With no resolver, DTDs and external entities named in the text are not fetched while
            // loading.
            XDoc.XmlResolver = null;
            XDoc.LoadXml(XmlText);
            // Matches Addon elements at any depth; the list an element lands in depends only on
            // its direct parent's name.
            var nl = XDoc.GetElementsByTagName("Addon");
            for (int i = 0; i < nl.Count; i++)
            {
                string _brickId = "";
                // Stays -1 when the element has no text attribute.
                float _charLen = -1f;

                for (int j = 0; j < nl[i].Attributes.Count; j++)
                {
                    if (nl[i].Attributes[j].Name.Equals("designid"))
                    {
                        _brickId = nl[i].Attributes[j].Value;
                    }

                    if (nl[i].Attributes[j].Name.Equals("text"))
                    {
                        // Commas become dots, so a text of 2,5 parses as 2.5 under the invariant
                        // culture; a value that is still not a number makes float.Parse throw and
                        // aborts construction.
                        _charLen = float.Parse(nl[i].Attributes[j].Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    }
                }

                // An Addon whose parent is neither Axels nor Beams is read but stored nowhere.
                if (nl[i].ParentNode.Name.Equals("Axels"))
                {
                    _xmlBrickIdsAxels.Add(new Tuple<string, float>(_brickId, _charLen));
                }

                if (nl[i].ParentNode.Name.Equals("Beams")) 
                {
                    _xmlBrickIdsBeams.Add(new Tuple<string, float>(_brickId, _charLen));
                }
            }
        }

        internal AlignmentBrick GetAlignmentConflictBrick(Brick brick) 
        {
            // Builds the map on the first call only, so later changes to the parsed lists are not
            // reflected.
            CreateMap();
            // The key is the integer id as text, so an XML id written as 012 is never found for
            // design id 12, even though int.Parse reads it as 12.
            if (_conflictsMap.TryGetValue(brick.Design.Id.ToString(), out var value))
            {
                return value.alignmentBrick;
            }
            // Null means the brick's design appears in no parsed group.
            return null;
        }

        internal List<AlignmentBrick> GetAlignmentConflictingBricks(string sku, Brick brick)
        {
            CreateMap();
            if (_conflictsMap.TryGetValue(brick.Design.Id.ToString(), out var value))
            {
                // Returns the list held by the conflict itself, so a caller that changes it
                // changes what later lookups return.
                return value.Bricks;
            }
            return null;
        }

        private void CreateMap() 
        {
            if (_conflictsMap != null) 
            {
                return;
            }

            AlignmentConflicts = new List<AlignmentConflict>();

            // For axles A, B and C this makes three conflicts: A listing B and C, B listing A and
            // C, and C listing A and B, so the work grows with the square of the group size.
            for (int i = 0; i < _xmlBrickIdsAxels.Count; i++)
            {
                AlignmentConflict _conflict = new AlignmentConflict
                {
                    Id = _xmlBrickIdsAxels[i].Item1,
                };

                // int.Parse throws on an id that is not an integer, which stops the whole build.
                AlignmentBrick _alignmentBrick = new AlignmentBrick
                {
                    Id = int.Parse(_xmlBrickIdsAxels[i].Item1),
                    LegoBrickLength = _xmlBrickIdsAxels[i].Item2,
                    type = AlignmentBrick.BrickConflictType.Axle
                };

                _conflict.alignmentBrick = _alignmentBrick;

                _conflict.Bricks = new List<AlignmentBrick>();

                // Comparing ids rather than positions also keeps a repeated id out of its twin's
                // list.
                for (int j = 0; j < _xmlBrickIdsAxels.Count; j++)
                {
                    // skip same brick
                    if (_xmlBrickIdsAxels[j].Item1 == _xmlBrickIdsAxels[i].Item1)
                    {
                        continue;
                    }

                    AlignmentBrick _conflictingBrick = new AlignmentBrick
                    {
                        Id = int.Parse(_xmlBrickIdsAxels[j].Item1),
                        LegoBrickLength = _xmlBrickIdsAxels[j].Item2
                    };

                    _conflict.Bricks.Add(_conflictingBrick);
                }
                AlignmentConflicts.Add(_conflict);
            }

            // Beams follow the same pattern as axles, tagged with the Beam type.
            for (int i = 0; i < _xmlBrickIdsBeams.Count; i++)
            {
                AlignmentConflict _conflict = new AlignmentConflict
                {
                    Id = _xmlBrickIdsBeams[i].Item1,
                };

                AlignmentBrick _alignmentBrick = new AlignmentBrick
                {
                    Id = int.Parse(_xmlBrickIdsBeams[i].Item1),
                    LegoBrickLength = _xmlBrickIdsBeams[i].Item2,
                    type = AlignmentBrick.BrickConflictType.Beam
                };

                UnityEngine.Debug.Log("lego size inside model " + _alignmentBrick.LegoBrickLength);

                _conflict.alignmentBrick = _alignmentBrick;

                _conflict.Bricks = new List<AlignmentBrick>();

                for (int j = 0; j < _xmlBrickIdsBeams.Count; j++)
                {
                    // skip same brick
                    if (_xmlBrickIdsBeams[j].Item1 == _xmlBrickIdsBeams[i].Item1)
                    {
                        continue;
                    }

                    AlignmentBrick _conflictingBrick = new AlignmentBrick
                    {
                        Id = int.Parse(_xmlBrickIdsBeams[j].Item1),
                        LegoBrickLength = _xmlBrickIdsBeams[j].Item2
                    };

                    _conflict.Bricks.Add(_conflictingBrick);
                }
                AlignmentConflicts.Add(_conflict);
            }

            // Panels follow the same pattern, tagged with the Panel type.
            for (int i = 0; i < _xmlBrickIdsPanels.Count; i++)
            {
                AlignmentConflict _conflict = new AlignmentConflict
                {
                    Id = _xmlBrickIdsPanels[i].Item1,
                };

                AlignmentBrick _alignmentBrick = new AlignmentBrick
                {
                    Id = int.Parse(_xmlBrickIdsPanels[i].Item1),
                    LegoBrickLength = _xmlBrickIdsPanels[i].Item2,
                    type = AlignmentBrick.BrickConflictType.Panel
                };

                _conflict.alignmentBrick = _alignmentBrick;

                _conflict.Bricks = new List<AlignmentBrick>();

                for (int j = 0; j < _xmlBrickIdsPanels.Count; j++)
                {
                    // skip same brick
                    if (_xmlBrickIdsPanels[j].Item1 == _xmlBrickIdsPanels[i].Item1)
                    {
                        continue;
                    }

                    AlignmentBrick _conflictingBrick = new AlignmentBrick
                    {
                        Id = int.Parse(_xmlBrickIdsPanels[j].Item1),
                        LegoBrickLength = _xmlBrickIdsPanels[j].Item2
                    };

                    _conflict.Bricks.Add(_conflictingBrick);
                }
                AlignmentConflicts.Add(_conflict);
            }

            // The map is assigned only after every conflict is built, so a build that throws
            // leaves it null and the next lookup starts over.
            _conflictsMap = new Dictionary<string, AlignmentConflict>();

            foreach (var conflict in AlignmentConflicts)
            {
                // A repeated id, including the same id under both Axels and Beams, keeps its first
                // entry.
                if (!_conflictsMap.ContainsKey(conflict.Id))
                {
                    _conflictsMap.Add(conflict.Id, conflict);
                }
            }
        }
    }

    [Serializable]
    public class AlignmentConflict
    {
        /// <summary>
        /// Design id text, used as the map key.
        /// </summary>
        public string Id;
        /// <summary>
        /// The brick itself, carrying its group type and length.
        /// </summary>
        public AlignmentBrick alignmentBrick;
        /// <summary>
        /// The other bricks of the same group, each with its own length.
        /// </summary>
        public List<AlignmentBrick> Bricks;
    }

    [Serializable]
    public class AlignmentBrick
    {
        public enum BrickConflictType
        {
            Axle,
            Beam,
            Panel,
        }

        /// <summary>
        /// Integer form of the designid text.
        /// </summary>
        public int Id;
        /// <summary>
        /// Value parsed from the Addon's text attribute, or -1 when absent.
        /// </summary>
        public float LegoBrickLength;
        public BrickConflictType type;

        /// <summary>
        /// Matches by design id alone; length and type play no part.
        /// </summary>
        public bool IsBrick(Brick brick)
        {
            return Id == brick.Design.Id;
        }
    }
}
