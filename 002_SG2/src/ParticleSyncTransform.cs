/*
 * While syncing, moves this object each frame to the x and y of a target Transform plus an offset,
 * keeping its own z.
 */
using UnityEngine;

public class ParticleSyncTransform : MonoBehaviour
{
	private Transform _transform;

	private Vector3 offset;

	private bool isSync;

	public void SetUp(Transform sync_transform, Vector3 offs, bool sync_start)
	{
		this._transform = sync_transform;
		this.offset = offs;
		this.isSync = sync_start;
	}

	public void StopSync()
	{
		this.isSync = false;
	}

	public void StartSync()
	{
		this.isSync = true;
	}

	private void Update()
	{
		if (!this.isSync)
		{
			return;
		}
		Vector3 position = base.transform.position;
		position.x = this._transform.position.x + this.offset.x;
		position.y = this._transform.position.y + this.offset.y;
		// Example: a target at (3, 4, 9), offset (1, -1, 0) and own z of 5 give (4, 3, 5).
		base.transform.position = position;
	}
}
