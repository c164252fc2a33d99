using UnityEngine;

/// <summary>
/// A unit of a team: the team places it at its idle position and unloads it.
/// </summary>
public interface ITeamUnitController
{
	Vector2 IdlePos { get; set; }

	void UnloadAll(bool destroy);
}
