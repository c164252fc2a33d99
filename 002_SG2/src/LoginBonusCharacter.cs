/*
 * Loads a character's battle prefab from an asset bundle under this object and plays body and
 * vehicle animations on it. Initialize caches the body sprite animator, any VehicleController and
 * a vertical shadow offset, then calls complete. Animation calls made before loading finishes do
 * nothing, because the animator and vehicle are assigned together in the load callback and are
 * still null until then.
 */
using UnityEngine;

public class LoginBonusCharacter : MonoConstructable
{
	private UISpriteAnimator _bodyAnimator;
	private VehicleController _vehicle;
	private float _offsetY;

	public float OffsetY { get { return _offsetY; } }

	public static string GetResourceId( uint characterId )
	{
		// Example: characterId 12 gives "characters/12/battle.u3d".
		return string.Format("characters/{0}/battle.u3d", characterId );
	}

	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize( uint characterId, OnDidCreateHandler complete )
	{
		string resourceName	= GetResourceId( characterId );
		AssetBundleManager.Instance.Load( resourceName, "character", typeof( GameObject ),
			false, false, delegate( AssetBundleHandle handle ) {

				// A null handle ends the load silently, and complete is never called.
				if( handle == null ) {
					return;
				}

				GameObject prefab = (GameObject)handle.Obj;
				GameObject go = NGUIUtils.Instantiate( prefab, transform, null );
				go.transform.localPosition = new Vector3( 0.0f, 0.0f, go.transform.localPosition.z );
				AllyController control = go.GetComponent< AllyController >();
				_bodyAnimator = control.TransformBody.GetComponent< UISpriteAnimator >();
				_vehicle = control.GetComponentInChildren< VehicleController >();
				// World-space height of the character root above its shadow.
				_offsetY = control.transform.position.y - control.TransformShadow.position.y;

				if ( complete != null ) {
					complete();
				}

			} );
	}

	public void PlayAction_Idle()
	{
		if ( IsVehicle() ) {
			_bodyAnimator.Stop();
			_vehicle.PlayAnimation( "idle", true );
		} else {
			PlayAction( "idle" );
		}
	}

	public void PlayAction_Run()
	{
		if ( IsVehicle() ) {
			PlayAction( "ride" );
			_vehicle.PlayAnimation( "move", true );
		} else {
			PlayAction( "run" );
		}
	}

	public void PlayAction_Get()
	{
		if ( IsVehicle() ) {
			// With a vehicle, this one-shot handler unsubscribes itself and plays attack_pose
			// after ride_out finishes, while the vehicle exits.
			UISpriteAnimator.OnDidPlayHandler didPlay = null;
			didPlay = delegate( UISpriteAnimator animator ) {
				_bodyAnimator.OnDidPlay -= didPlay;
				PlayAction( "attack_pose" );
			};
			_bodyAnimator.OnDidPlay += didPlay;
			PlayAction( "ride_out" );
			_vehicle.Exit();
		} else {
			PlayAction( "attack_pose" );
		}
	}

	private void PlayAction( string animationName )
	{
		if ( _bodyAnimator != null ) {
			_bodyAnimator.Play ( animationName, false );
		}
	}
	
	private bool IsVehicle()
	{
		if ( _vehicle == null ) {
			return false;
		}
		
		return true;
	}

	public delegate void		OnDidCreateHandler();
}
