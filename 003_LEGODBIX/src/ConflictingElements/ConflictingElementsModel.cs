/*
 * Finds which bricks conflict for a design ID, using serialized lists of configurations that each
 * hold conflicts with IDs. Both levels build a dictionary from their list on first use and reuse
 * it on later calls. Lookups always go through the configuration whose ID is "default", and the
 * sku argument plays no part.
 */
using System;
using System.Collections.Generic;
using LEGO.DBILib;

namespace LEGO.DBIX.ConflictingElements
{
    [Serializable]
    public class ConflictingElementsModel
    {
        public List<Configuration> Configurations;

        private Dictionary<string, Configuration> _configurations;

        /// <summary>
        /// Returns null when there is no "default" configuration or when the design ID has no
        /// conflict entry.
        /// </summary>
        public List<ConflictingBrick> GetConflictingBricks(string sku, string designId)
        {
            CreateMap();

            if (_configurations != null && _configurations.ContainsKey("default"))
            {
                return _configurations["default"].GetConflictingBricks(designId);
            }

            return null;
        }

        private void CreateMap()
        {
            if (_configurations != null)
            {
                return;
            }

            // The map is built only once. A duplicate Id in Configurations makes Add throw, and a
            // null list throws when iterated.
            _configurations = new Dictionary<string, Configuration>(); ;
            foreach (Configuration panel in Configurations)
            {
                _configurations.Add(panel.Id, panel);
            }
        }
    }

    [Serializable]
    public class Configuration
    {
        public string Id;
        public List<Conflict> Conflicts;
        private Dictionary<string, Conflict> _conflictsMap;

        internal List<ConflictingBrick> GetConflictingBricks(string designId)
        {
            CreateMap();

            // Design IDs are matched as exact, case-sensitive strings by the default dictionary
            // comparer.
            if (_conflictsMap.TryGetValue(designId, out var conflict))
            {
                return conflict.Bricks;
            }

            return null;
        }

        private void CreateMap()
        {
            if (_conflictsMap != null)
            {
                return;
            }

            _conflictsMap = new Dictionary<string, Conflict>();
            foreach (Conflict panelPanel in Conflicts)
            {
                // As with configurations, a duplicate conflict Id makes Add throw while the map is
                // built.
                _conflictsMap.Add(panelPanel.Id, panelPanel);
            }
        }
    }

    [Serializable]
    public class Conflict
    {
        public string Id;
        public List<ConflictingBrick> Bricks;
    }

    [Serializable]
    public class ConflictingBrick
    {
        public string Id;

        public bool IsBrick(Brick brick)
        {
            // The brick's design ID is turned into a string and compared exactly with Id.
            return Id.Equals(brick.Design.Id.ToString());
        }
    }
}
