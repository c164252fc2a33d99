using UnityEngine;
using System.Collections;

/// <summary>
/// 弱点などの書道演出: shows the mark of the type over the enemy, shrinking it into place, and hands
/// itself back when done so the caller can recycle it.
/// </summary>
public class WeakAndReduce : MonoBehaviour
{
	public enum ANIMATION_TYPE
	{
		WEAK,
	}

	public delegate void OnDidFinishHandler(WeakAndReduce wr);

	// One mark per ANIMATION_TYPE, in its order.
	public GameObject[] marks;
	public float startScale = 1.5f;
	public float scaleTime = 0.2f;
	public float duration = 1.0f;

	public void Play(ANIMATION_TYPE type, OnDidFinishHandler complete)
	{
		if(marks != null) {
			for(int i = 0; i < marks.Length; i++) {
				if(marks[i] != null) {
					marks[i].SetActive(i == (int)type);
				}
			}
		}
		StopAllCoroutines();
		StartCoroutine(_play(complete));
	}

	protected IEnumerator _play(OnDidFinishHandler complete)
	{
		// Pooled objects come back scaled, so every play starts from startScale.
		float t = 0.0f;
		while(t < scaleTime) {
			float s = Mathf.Lerp(startScale, 1.0f, t / scaleTime);
			transform.localScale = new Vector3(s, s, 1.0f);
			yield return null;
			t += Time.deltaTime;
		}
		transform.localScale = Vector3.one;

		yield return new WaitForSeconds(Mathf.Max(0.0f, duration - scaleTime));
		if(complete != null) {
			complete(this);
		}
	}
}
