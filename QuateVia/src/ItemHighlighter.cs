/*
 * Abstract MonoBehaviour base for components that highlight items.
 */
using UnityEngine;
using QuateVia.ingame;

public abstract class ItemHighlighter : MonoBehaviour {

}
