/*
 * Serializable settings that hold min/max ranges for delay, duration and added ride-on or ride-out
 * time, each with a HOTween ease type.
 */
using UnityEngine;


[System.Serializable]
public class AdmissionSetting
{
	public float delayMin;
	public float delayMax;
	public float durationMin;
	public float durationMax;
	public float rideOnAddTimeMin;
	public float rideOnAddTimeMax;
	public Holoville.HOTween.EaseType easeType;
}


[System.Serializable]
public class ExitSetting
{
	public float rideOutAddTimeMin;
	public float rideOutAddTimeMax;
	public float durationMin;
	public float durationMax;
	public Holoville.HOTween.EaseType easeType;
}
