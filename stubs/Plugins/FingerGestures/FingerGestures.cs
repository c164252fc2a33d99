// Stand-in for FingerGestures (finger down/motion/up detectors and their events): there is no input device
// here, so no finger event fires.
using System;
using UnityEngine;

public class Finger
{
	public int Index;
}

public class FingerDownEvent
{
	public Finger Finger;
	public Vector2 Position;
}

public class FingerMotionEvent
{
	public Finger Finger;
	public Vector2 Position;
}

public class FingerUpEvent
{
	public Finger Finger;
}

public class FingerDownDetector : MonoBehaviour
{
	public event Action<FingerDownEvent> OnFingerDown;
}

public class FingerMotionDetector : MonoBehaviour
{
	public event Action<FingerMotionEvent> OnFingerMove;
}

public class FingerUpDetector : MonoBehaviour
{
	public event Action<FingerUpEvent> OnFingerUp;
}
