/*
 * Research options: a limit on extra activity in seconds, and two switches.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.game {

    public struct ResearchSettings {
        public float limitExtraActivitySeconds;
        public bool hideItemDescription;
        public bool automaticProfileExport;
    }
} // Namespace
