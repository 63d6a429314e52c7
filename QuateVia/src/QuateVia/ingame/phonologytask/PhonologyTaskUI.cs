namespace QuateVia.ingame.phonologytask
{
    /// <summary>
    /// The phonology task screen, named here for its module parameters and task types.
    /// </summary>
    public class PhonologyTaskUI
    {
        public enum ModuleParams
        {
            [Template(typeof(TaskType))] taskType,
        }

        public enum TaskType
        {
            SameOrDifferent, SelectOddOneOut
        }
    }
}
