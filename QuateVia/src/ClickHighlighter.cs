/*
 * A clickable highlight marker. Whether its Renderer is enabled is the highlight state, and
 * turning the highlight off spawns a one-shot particle burst in the highlight color. Awake caches
 * the Renderer, and every other member uses it. SetHighlightOffset and Reparent place the marker
 * on a surface.
 */
using UnityEngine;

public class ClickHighlighter : MonoBehaviour
{
    public ParticleSystem effectPrefab;
    Color _highlightColor;
    Renderer _renderer;


    public Color HighlightColor
    {
        set
        {
            // Skipping equal colors avoids touching Renderer.material, which gives the renderer
            // its own material instance when first read.
            if (value != _highlightColor)
            {
                _renderer.material.color = value;
                _highlightColor = value;
            }
        }
    }

    public bool Highlighting
    {
        get { return _renderer.enabled; }

        set
        {
            if (value != Highlighting)
            {
                // The burst only plays when the highlight goes from on to off, the object is
                // active, and it has a parent, because the effect is attached to that parent.
                if (!value && gameObject.activeSelf && transform.parent != null)
                {
                    DoHighlightingEffect();
                }

                _renderer.enabled = value;
            }
        }
    }

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    public void Reparent(Transform newParent)
    {
        transform.parent = newParent;
    }

    public void SetHighlightOffset(Vector3 offset, Vector3 offsetNormal)
    {
        // The marker faces into the surface. It is placed at the local offset, then lifted 0.025
        // world units along the normal so it sits just in front of that surface.
        transform.forward = -offsetNormal;
        transform.localPosition = offset;
        transform.position += offsetNormal.normalized * 0.025f;
    }

    public void DoHighlightingEffect()
    {
        if (effectPrefab != null)
        {
            ParticleSystem effect = Instantiate(effectPrefab);
            effect.transform.parent = transform.parent;
            effect.transform.localPosition = transform.localPosition;
            effect.transform.rotation = transform.rotation;
            ParticleSystem.MainModule p = effect.main;
            p.startColor = _highlightColor;
            effect.Play();
            // Lifetime is the constant start lifetime times its multiplier. For example, 0.5 and 2
            // destroy the effect after 1 second.
            Destroy(effect.gameObject, effect.main.startLifetime.constant * effect.main.startLifetimeMultiplier);
        }
    }
}
