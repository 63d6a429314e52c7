namespace QuateVia.player.alerts {
    /// <summary>
    /// Levels step by 10, leaving gaps where levels can be inserted without renumbering.
    /// </summary>
    public enum PlayerAlertLevel : byte { // NOTE never change the number values!
        NoAlert = 0,
        LowAlert = 10,
        MediumAlert = 20,
        HighAlert = 30
    }
}
