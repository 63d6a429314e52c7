/*
 * Keys for user settings; the single member has the explicit value 1.
 */
namespace Assets.shared.Script.user
{
    public enum UserSetting
    {
        AskForPasswordInPlayerManager = 1
    }
}
