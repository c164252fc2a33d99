/*
 * Turns the assigned icon sprite's renderer back on every frame.
 */
using UnityEngine;
using Holoville.HOTween;

public class SaleIcon : MonoBehaviour
{
	[SerializeField]
	protected UISprite iconSprite;

	void Start()
	{
	}

	void Update()
	{
		iconSprite.enabled = true;
	}
}
