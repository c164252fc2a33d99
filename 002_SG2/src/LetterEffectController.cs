/*
 * Shakes the object sideways around a base position with a sine wave whose phase starts at random
 * and advances DEGREE_INCREASE degrees each frame. Only the x offset changes, up to
 * ±SHAKE_MOVEMENT_SCALE.
 */
using System;
using UnityEngine;

public class LetterEffectController : MonoBehaviour
{
    [SerializeField]
    private float DEGREE_INCREASE = 70f;
    [SerializeField]
    private float SHAKE_MOVEMENT_SCALE = 4f;

    private Vector2 shakeDegree;
    private Vector3 basePosition;

    /// <summary>
    /// Callers must set this; otherwise the shake centres on the zero vector.
    /// </summary>
    public Vector3 BasePosition
    {
        set
        {
            basePosition = value;
        }
    }

	// Use this for initialization
	void Start ()
    {
        shakeDegree = new Vector2(
            UnityEngine.Random.Range(0f, 359f),
            UnityEngine.Random.Range(0f, 359f)
        );
	}
	
	// Update is called once per frame
	void Update () {
        // For example, degree 30 gives sin 0.5 × 4 = 2 units, and the next frame uses 100 degrees.
        float shakeMovement = this.GetShakeMovement(shakeDegree.x);
        shakeDegree.x = this.IncreaseShakeDegree(shakeDegree.x);

        base.gameObject.transform.localPosition = new Vector3(basePosition.x + shakeMovement, basePosition.y, basePosition.z);
	}

    private float IncreaseShakeDegree(float degree)
    {
        degree += DEGREE_INCREASE;
        // A single subtraction keeps the value under 360 as long as DEGREE_INCREASE stays below
        // 360.
        if (degree >= 360)
        {
            degree -= 360;
        }
        return degree;
    }

    private float GetShakeMovement(float degree)
    {
        return Mathf.Sin(Mathf.PI * degree / 180) * SHAKE_MOVEMENT_SCALE;
    }
}
