/*
 * Idle field positions for each unit, one group per team size.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

[Serializable]
public class TeamPositionGroup
{
	public BattleController.Position[]	idlePos;
}
