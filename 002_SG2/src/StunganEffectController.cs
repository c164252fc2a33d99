/*
 * Moves its object every frame by _moveSpped units per second along its local axes.
 */
using UnityEngine;

public class StunganEffectController : MonoBehaviour {
	
	[SerializeField]
	private Vector3 _moveSpped = new Vector3( 1.0f, 0.0f, 0.0f);
	
	private void Update ()
	{
		transform.Translate( new Vector3( _moveSpped.x, _moveSpped.y, _moveSpped.z ) * Time.deltaTime );
	}
}
