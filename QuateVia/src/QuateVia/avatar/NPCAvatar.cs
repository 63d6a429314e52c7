using UnityEngine;


namespace QuateVia.avatar
{
    /// <summary>
    /// NPC avatar whose appearance comes from a NPCAvatarSettings component, which is created when
    /// none is found.
    /// </summary>
    public class NPCAvatar : BaseAvatar
    {
        [Header("NPC Avatar")]
        public NPCAvatarSettings npcAvatarSettings;
        public bool disableAnimatorEvents = true;

        protected override void Awake()
        {
            if (npcAvatarSettings == null)
            {
                npcAvatarSettings = GetComponent<NPCAvatarSettings>();

                if (npcAvatarSettings == null)
                {
                    npcAvatarSettings = gameObject.AddComponent<NPCAvatarSettings>();
                }
            }

            // This must be set before base.Awake, which reads avatarCustomization.
            avatarCustomization = npcAvatarSettings;

            base.Awake();

            // Disable the animation events set at Humanm in NPCs to prevent sound errors (NPC specific events cause errors on Stasia).
            Animator anim = ModelInstance.GetComponent<Animator>();
            if (anim != null && disableAnimatorEvents)
            {
                anim.fireEvents = false;
            }

        }
    }
}
