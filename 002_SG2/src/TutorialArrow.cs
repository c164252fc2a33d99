/*
 * Places a tutorial arrow sprite at a world position, turns it to face the given direction and
 * makes it slide in from a short distance away.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviourBase
{
	//==============================================================================
	// 列挙型
	//==============================================================================
	public enum Direction
	{
		Left,
		Right,
		Up,
		Down,
	}

	//==============================================================================
	// インスペクタ参照フィールド
	//==============================================================================
	public UISprite arrowSprite;
	public TweenPosition arrowTween;

	//==============================================================================
	// メソッド
	//==============================================================================
	public void PointToPosition(Vector3 targetWorldPos, Direction direction, float distance = 50.0f)
	{
		Transform t = arrowSprite.transform;

		Vector3 rot = t.localEulerAngles;
		Vector3 offset = Vector3.zero;

		// Each case puts the tween start on the side opposite the arrow's heading. For example, Up
		// with a distance of 50 rotates the sprite 90 degrees and starts it 50 units below the
		// target.
		if(direction == Direction.Right)
		{
			offset.x = -distance;
		}
		else if(direction == Direction.Left)
		{
			rot.z = 180.0f;
			offset.x = distance;
		}
		else if(direction == Direction.Up)
		{
			rot.z = 90.0f;
			offset.y = -distance;
		}
		else if(direction == Direction.Down)
		{
			rot.z = 270.0f;
			offset.y = distance;
		}

		t.localEulerAngles = rot;
		t.position = targetWorldPos;

		Vector3 pos = t.localPosition;
		// Depth is flattened to the parent's plane after the world position has been applied.
		pos.z = 0.0f;
		t.localPosition = pos;

		// The tween restarts from the beginning and slides from the offset start point back onto
		// the target.
		Vector3 from = pos + offset;

		arrowTween.Reset();
		arrowTween.from = from;
		arrowTween.to = pos;
		arrowTween.Play(true);

		arrowSprite.enabled = true;
	}
}
