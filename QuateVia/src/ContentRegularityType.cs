/// <summary>
/// Three kinds of content regularity, numbered 0 to 2 in order.
/// </summary>
public enum ContentRegularityType {
    TYPE_REGULAR,
    TYPE_IRREGULAR_Ä_E,
    TYPE_IRREGULAR_Å_O
}
