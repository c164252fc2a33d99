using UnityEngine;

public class SpriteRotation : MonoConstructable {

    [SerializeField]
    protected Vector3 rotationValue;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // A zero vector skips the call each frame. Otherwise the object rotates by rotationValue
        // degrees every frame, so the speed depends on frame rate.
        if (rotationValue.x == 0 && rotationValue.y == 0 && rotationValue.z == 0)
        {
            return;
        }

        gameObject.transform.Rotate(rotationValue);
	}
}
