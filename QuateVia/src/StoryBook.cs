/*
 * Component whose private click handler raises NotImplementedException.
 */
using System;
using UnityEngine;

public class StoryBook : MonoBehaviour
{
	private void OnClick()
	{
		throw new NotImplementedException("Story book not implemented");
	}
}
