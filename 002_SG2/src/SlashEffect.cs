/*
 * Each time the object is enabled, rotates its horizontal and vertical flash children about Z by
 * random angles within the serialized ranges, and skips any child that is not found.
 */
using UnityEngine;
using System;

public class SlashEffect : MonoBehaviour
{
    [SerializeField]
    private int rotateAngleHrzMax = 30;

    [SerializeField]
    private int rotateAngleHrzMin = -30;

    [SerializeField]
    private int rotateAngleVrtMax = 30;

    [SerializeField]
    private int rotateAngleVrtMin = -30;

    private void OnEnable() {
        // The int fields select the integer Random.Range, whose max is exclusive: -30 to 30 yields
        // -30 through 29.
        float randomAngle = UnityEngine.Random.Range(rotateAngleHrzMin, rotateAngleHrzMax);

        Transform t = transform.FindChild("clawFlash_horizon");
        if (t != null) {
            // Rotate is relative, so the angles add up each time the object is re-enabled.
            t.Rotate(new Vector3(0, 0, randomAngle));
        }

        randomAngle = UnityEngine.Random.Range(rotateAngleVrtMin, rotateAngleVrtMax);
        t = transform.FindChild("clawFlash_verticle");
        if (t != null) {
            t.Rotate(new Vector3(0, 0, randomAngle));
        }
    }
}
