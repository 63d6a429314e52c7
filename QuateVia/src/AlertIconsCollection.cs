/*
 * Asset holding one alert icon info for each of four alert levels.
 */
using UnityEngine;

[CreateAssetMenu]
public class AlertIconsCollection : ScriptableObject {

	public AlertIconInfo highAlert;
	public AlertIconInfo mediumAlert;
	public AlertIconInfo lowAlert;
	public AlertIconInfo noAlert;

}
