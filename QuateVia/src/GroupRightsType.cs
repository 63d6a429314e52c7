/// <summary>
/// Levels of rights within a group, NONE being 0 and PLAY 3.
/// </summary>
public enum GroupRightsType {
    NONE, OWNER, MODIFY, PLAY
}
