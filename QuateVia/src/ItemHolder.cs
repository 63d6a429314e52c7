/*
 * Component that attaches a TrialItem reference to its GameObject.
 */
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.ingame;

public class ItemHolder : MonoBehaviour {

	public TrialItem item;
}
