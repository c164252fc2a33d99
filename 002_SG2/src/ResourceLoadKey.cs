/*
 * Load key whose equality and hash use resourceId alone, compared ordinally; fields added by
 * subclasses never make two keys differ.
 */
using System;
using UnityEngine;

public class ResourceLoadKey : IEquatable<ResourceLoadKey>
{
	public string resourceId;

	public override int GetHashCode()
	{
		return this.resourceId.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		return this.Equals(obj as ResourceLoadKey);
	}

	public bool Equals(ResourceLoadKey obj)
	{
		return obj != null && string.Equals(obj.resourceId, this.resourceId);
	}
}
