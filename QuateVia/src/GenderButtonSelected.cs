/*
 * Keeps the Animator's isOn bool in step with the Toggle on the same object. It does this on
 * enable, at Start, and whenever ButtonSelected receives a new toggle value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Playes animation when toggled.
/// </summary>
[RequireComponent(typeof(Toggle), typeof(Animator))]
public class GenderButtonSelected : MonoBehaviour
{
    private Animator animator;
    private Toggle toggle;
    private static readonly int PARAM_IS_ON = Animator.StringToHash("isOn");

    private void Awake()
    {
        animator = GetComponent<Animator>();
        toggle = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        // restart animatation state (e.g. when played with opened menu)
        animator.SetBool(PARAM_IS_ON, toggle.isOn);
    }

    private void Start()
    {
        if (toggle.isOn)
        {
            // Jumps straight into the Selected state so a button that starts on shows as selected
            // without playing its transition.
            animator.Play("Selected");
        }

        ButtonSelected(toggle.isOn);
    }

    public void ButtonSelected(bool value)
    {
        animator.SetBool(PARAM_IS_ON, value);

    }
}
