/*
 * Applies a chosen sorting layer and order to the first Renderer found on this object or its
 * children, both when enabled, including in edit mode, and whenever the Layer or Order property is
 * set.
 */
using UnityEngine;
using Candlelight;

[ExecuteInEditMode]
public class SortingLayerOverride : MonoBehaviour
{
    public enum SortingLayer
    {
        Default = 0,
        Items,
        Background,
        GUI,
        Top,
        Effects,
        Decorators,
        Card
    }
    [SerializeField, PropertyBackingField("Layer")]
    private SortingLayer sortingLayer;
    [SerializeField, PropertyBackingField("Order")]
    private int sortingOrder;

    public SortingLayer Layer
    {
        get
        {
            return sortingLayer;
        }
        set
        {
            sortingLayer = value;
            UpdateLayer();
        }
    }

    public int Order
    {
        get
        {
            return sortingOrder;
        }
        set
        {
            sortingOrder = value;
            UpdateLayer();
        }
    }

    private void OnEnable()
    {
        UpdateLayer();
    }

    private void UpdateLayer()
    {
        Renderer renderer = GetComponentInChildren<Renderer>();
        if (renderer != null)
        {
            // The enum member's name is used as the layer name, so each member must match the
            // spelling of a sorting layer defined in the project.
            renderer.sortingLayerName = sortingLayer.ToString();
            renderer.sortingOrder = sortingOrder;
        }
    }
}
