/*
 * The inputs of a level selector, turned on or off through EnableInputs.
 */
namespace QuateVia.levelselector {

    public interface ILevelSelectorInput {

        bool EnableInputs { get; set; }
    }
} // namespace
