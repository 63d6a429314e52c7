/*
 * Drives the ladder that descends onto the temple floor and later reels back up, together with a
 * sky light and god-ray particles. DropLadderAt places the ladder high above a point, tweens the
 * top joint's connected anchor down and fades the light in. ReelLadderUp stops those tweens and
 * starts a rise and a fade-out. AttachAvatar hands the avatar to physics and pins it to the ladder
 * with a FixedJoint. Tween IDs are kept so later calls and destruction can stop running tweens.
 */
using QuateVia.avatar;
using Prime31;
using Prime31.GoKitLite;
using UnityEngine;

public class TempleGameLadder : MonoBehaviour
{
    [SerializeField]
    private float ladderAnimHeightDown = 7.5f;

    [SerializeField]
    private float ladderAnimHeightUp = 10f;

    [SerializeField]
    private float ladderAnimDurationDown = 2f;

    [SerializeField]
    private float ladderAnimDurationUp = 2f;

    [SerializeField]
    private Light skyLight;

    [SerializeField]
    private Joint ladderTopJoint;
    
    [Header("Avatar attach points")]
    [SerializeField]
    private Transform avatarAttachPointFront;
    
    [SerializeField]
    private Transform newAvatarAttachPointFront;
    
    [SerializeField]
    private Transform avatarAttachPointBack;
    
    [SerializeField]
    private Transform newAvatarAttachPointBack;
    
    [SerializeField]
    private Vector3 attachImpulse = new Vector3(0f, 0f, 10f);

    [Space]
    public Transform ladderSideMarker;
    
    [SerializeField]
    private ParticleSystem godrays;
    
    /// <summary>
    /// True only while a ladder tween has been started, GoKitLite still exists, and it reports that
    /// tween as active.
    /// </summary>
    public bool Animating
    {
        get
        {
            return tweenID > 0
                   && GoKitLite.HasInstance
                   && GoKitLite.instance.isTweenActive(tweenID);
        }
    }

    /// <summary>
    /// Scene height of the ladder captured in Awake; used as the floor-level target for the light
    /// and the dropped anchor.
    /// </summary>
    private float origY;
    /// <summary>
    /// Zero until the first tween starts; Animating and ReelLadderUp treat zero as no tween.
    /// </summary>
    private int tweenID;
    private int lightTweenID;
    
    private void Awake()
    {
        origY = transform.position.y;
        
        // Captured height first, then hidden until DropLadderAt reactivates the object.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(tweenID, false);
            GoKitLite.instance.stopTween(lightTweenID, false);
        }
    }
    
    public Transform GetAvatarAttachPointFront(PlayerAvatar avatar)
    {
        // New and old avatar models use separate attach points.
        return avatar.IsNewAvatarModel ? newAvatarAttachPointFront : avatarAttachPointFront;
    }
    
    public Transform GetAvatarAttachPointBack(PlayerAvatar avatar)
    {
        return avatar.IsNewAvatarModel ? newAvatarAttachPointBack : avatarAttachPointBack;
    }

    public void DropLadderAt(Vector3 pos, float dropAngle)
    {
        // Starts at ladderAnimHeightDown above the target x/z, e.g. pos (3, 0, 5) gives (3, 7.5,
        // 5) with defaults.
        transform.position = new Vector3(pos.x, ladderAnimHeightDown, pos.z);
        // Rotate turns relative to the current orientation rather than setting an absolute angle.
        transform.Rotate(new Vector3(0f, dropAngle, 0f));
        skyLight.transform.position = new Vector3(pos.x, origY, pos.z);
        
        gameObject.SetActive(true);
        skyLight.intensity = 0;
        // Light intensity tweens from 0 to 1 over one second.
        FloatTweenProperty flInt = new FloatTweenProperty(skyLight, "intensity", 1, false);
        lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, flInt, 1)
                                 .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();

        
        // Automatic anchor configuration is turned off so the anchor set here, and the tweens that
        // move it, take effect.
        ladderTopJoint.autoConfigureConnectedAnchor = false;
        ladderTopJoint.connectedAnchor = transform.position;
        
        // The connected anchor moves from the starting height down to origY at the target x/z over
        // ladderAnimDurationDown seconds, easing out.
        Vector3TweenProperty trs = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(pos.x, origY, pos.z), false);
        tweenID = GoKitLite.instance.propertyTween(trs, ladderAnimDurationDown)
            .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();
    }

    public void ReelLadderUp(float delay = 0f, float lightDelay = 2f)
    {
        // Stops the descent and light tweens first so the new tweens do not compete with them.
        if (tweenID > 0)
        {
            GoKitLite.instance.stopTween(tweenID, false);
            GoKitLite.instance.stopTween(lightTweenID, false);
        }

        Vector3 anchor = ladderTopJoint.connectedAnchor;
        
        // Rises from the anchor's current position, keeping its x/z, linearly to
        // ladderAnimHeightUp once delay has passed.
        Vector3TweenProperty trs = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(anchor.x, ladderAnimHeightUp, anchor.z), false);
        tweenID = GoKitLite.instance.propertyTween(trs, ladderAnimDurationUp)
            .setDelay(delay)
            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();

        FloatTweenProperty flInt = new FloatTweenProperty(skyLight, "intensity", 0, false);
        // With defaults (delay 0, lightDelay 2), the ladder rises over 0–2 s and the light fades
        // from 2 s to 3.5 s.
        lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, flInt, 1.5f)
                                 .setDelay(lightDelay)
                                 .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();
        
        // God rays stop when the light starts fading, not when the fade ends.
        EventScheduler.Instance.ScheduleEvent(StopParticles, lightDelay);
    }

    private void StopParticles()
    {
        if (godrays != null)
        {
            godrays.Stop();
        }
    }

    public void AttachAvatar(PlayerAvatar playerAvatar, Animator animator, bool facingRight)
    {
        // The avatar needs a Rigidbody and a Collider; the collider is switched off while
        // attached.
        Rigidbody avatarBody = playerAvatar.GetComponent<Rigidbody>();
        Vector3 avatarPos = playerAvatar.transform.position;
        avatarBody.constraints = RigidbodyConstraints.None;
        avatarBody.useGravity = true;
        avatarBody.interpolation = RigidbodyInterpolation.Interpolate;
        // The impulse is applied before the joint exists; the default attachImpulse pushes 10
        // units along z.
        avatarBody.AddForce(attachImpulse, ForceMode.Impulse);
        avatarBody.GetComponent<Collider>().enabled = false;
        
        // Nudges the avatar 0.05 up and 0.2 along z, toward negative z when facing right and
        // positive z otherwise.
        if (facingRight)
        {
            playerAvatar.transform.position = new Vector3(avatarPos.x, avatarPos.y + 0.05f, avatarPos.z - 0.2f);
        }
        else
        {
            playerAvatar.transform.position = new Vector3(avatarPos.x, avatarPos.y + 0.05f, avatarPos.z + 0.2f);
        }
        
        avatarBody.isKinematic = false;
        // The joint goes on the parent of the front attach point whichever way the avatar faces.
        GameObject rockyOffset = GetAvatarAttachPointFront(playerAvatar).parent.gameObject;
        FixedJoint joint = rockyOffset.AddComponent<FixedJoint>();
        joint.connectedBody = avatarBody;
        
        animator.SetTrigger("GrabLadder");
    }
}
