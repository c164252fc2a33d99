/*
 * Static debug text queues. The DEBUG-conditional Print and PrintScreenPos overloads that take a
 * lifetime format a message and add it to _infos or _posInfos. In builds without DEBUG, these
 * calls and their argument evaluation are removed entirely.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

public class DebugDrawInfo : MonoBehaviour
{
    /// <summary>
    /// One queued message; life is a frame count and pos a screen position for positioned messages.
    /// </summary>
    private class Info
    {
        public string msg;
        public int life;
        public Vector2 pos;
    }

    private static List<Info> _infos = new List<Info>();
    private static List<Info> _posInfos = new List<Info>();


    [Conditional("DEBUG")]
    public static void Print(string format, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    public static void Print(float sec, string format, params object[] args)
    {
        Info info = new Info();
        info.msg = string.Format(format, args);
        // Seconds become frames at the target frame rate: 2 s at 30 fps gives 60.
        info.life = (int)(sec * Application.targetFrameRate);

        _infos.Add(info);
    }

    [Conditional("DEBUG")]
    public static void PrintScreenPos(Vector2 pos, string format, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    public static void PrintScreenPos(Vector2 pos, float sec, string format, params object[] args)
    {
        Info info = new Info();
        info.msg = string.Format(format, args);
        info.life = (int)(sec * Application.targetFrameRate);
        info.pos = pos;

        _posInfos.Add(info);
    }

    [Conditional("DEBUG")]
    public static void PrintWorldPos(Vector3 pos, string format, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    public static void PrintWorldPos(Vector3 pos, float sec, string format, params object[] args)
    {
        Camera camera = Camera.main;

        // With no main camera it takes the first non-null camera; if there is none it returns
        // early.
        if (camera == null)
        {
            foreach (Camera c in Camera.allCameras)
            {
                if (c != null)
                {
                    camera = c;
                    break;
                }
            }
        }

        if (camera == null)
            return;

        Vector3 screenPos = camera.WorldToScreenPoint(pos);
        // Flips y from Unity's bottom-left screen origin to a top-left one.
        screenPos.y = camera.pixelHeight - screenPos.y;
    }
}
