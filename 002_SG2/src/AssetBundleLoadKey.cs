/*
 * Asset bundle load request: an optional asset name and type, plus read and load modes.
 */
using System;
using UnityEngine;

public class AssetBundleLoadKey : ResourceLoadKey
{
	public string resourceName;

	public Type resourceType;

	public bool asyncRead;

	public bool asyncLoad;
}
