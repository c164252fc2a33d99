// Stand-in for FingerGestures (finger down/motion/up detectors and their events): there is no input device
// here; a finger event fires when the one standing in for the touch screen sends it to an enabled detector.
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

	public void Send(FingerDownEvent e) { if (enabled && OnFingerDown != null) OnFingerDown(e); }
}

public class FingerMotionDetector : MonoBehaviour
{
	public event Action<FingerMotionEvent> OnFingerMove;

	public void Send(FingerMotionEvent e) { if (enabled && OnFingerMove != null) OnFingerMove(e); }
}

public class FingerUpDetector : MonoBehaviour
{
	public event Action<FingerUpEvent> OnFingerUp;

	public void Send(FingerUpEvent e) { if (enabled && OnFingerUp != null) OnFingerUp(e); }
}
