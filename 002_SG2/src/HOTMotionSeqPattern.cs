/*
 * Pairs a string id with a motion sequence, found by id.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using SerializableAttribute = System.SerializableAttribute;

[Serializable]
public class HOTMotionSeqPattern
{
	public string		id;
	public HOTMotionSeq		motion;
}
