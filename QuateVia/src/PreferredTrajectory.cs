/// <summary>
/// A choice between a high and a low trajectory, HIGH being 0.
/// </summary>
public enum PreferredTrajectory {
    HIGH, LOW
}
