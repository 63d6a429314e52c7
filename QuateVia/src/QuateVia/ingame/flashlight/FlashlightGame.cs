namespace QuateVia.ingame.flashlight {
    /// <summary>
    /// The flashlight game, named here for its module parameters.
    /// </summary>
    public class FlashlightGame {
        public enum ModuleParams {
            [Template(typeof(flashlight.TrialType))] TrialType,
        }
    }
}
