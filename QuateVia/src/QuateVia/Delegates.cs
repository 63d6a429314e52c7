namespace QuateVia
{
    /// <summary>
    /// A callback with a yes/no answer (dialog results, toggles, success flags).
    /// </summary>
    public delegate void BoolDelegate(bool value);

    /// <summary>
    /// A callback without arguments.
    /// </summary>
    public delegate void DefaultDelegate();
}
