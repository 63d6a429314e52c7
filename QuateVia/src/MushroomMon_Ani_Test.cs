using UnityEngine;

/// <summary>
/// Animation of the hide-and-seek mushroom creature: DeathAni plays its vanishing, shrinking it
/// away when it has no animator.
/// </summary>
public class MushroomMon_Ani_Test : MonoBehaviour
{
    public Animator animator;
    public float shrinkDuration = 1f;

    private bool dying;
    private float dyingTime;
    private Vector3 startScale;

    public bool IsDead { get; private set; }

    public void DeathAni()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        if (animator != null)
        {
            animator.SetTrigger("Death");
        }
        dying = true;
        dyingTime = 0f;
        startScale = transform.localScale;
    }

    private void Update()
    {
        if (!dying) { return; }
        dyingTime += Time.deltaTime;
        float left = 1f - Mathf.Clamp01(dyingTime / shrinkDuration);
        transform.localScale = startScale * left;
        if (left <= 0f)
        {
            dying = false;
            IsDead = true;
        }
    }
}
