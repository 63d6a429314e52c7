/*
 * Groups the options for creating players: the creation scene, the research-code prompt, the PIN
 * type, player code validation, test players, the avatar model and renaming.
 */
using QuateVia.avatar;
using QuateVia.player;

namespace Quatevia.levels {

	public class PlayerCreationSettings {

		public SceneName playerCreationScene = SceneName.PlayerInfoEdit;

		public bool askPlayerResearchCode = false;

        private PINType _pinSettingType = PINType.None;

		public PINType PinSettingType {
			get { return _pinSettingType; }
			internal set { _pinSettingType = value; }
		}

        /// <summary>
        /// Can only be accessed within the assembly, and defaults to true while the other flags
        /// default to false.
        /// </summary>
        internal bool validatePlayerCode = true;

        private bool _allowTestPlayer = false;
        public bool allowTestPlayer {
            get { return _allowTestPlayer; }
            internal set { _allowTestPlayer = value; }
        }

        public BaseAvatar.AvatarModelType avatarModel = BaseAvatar.AvatarModelType.LegacyAvatar;

        public bool allowRenamingPlayers { get; internal set; }
    }
}
