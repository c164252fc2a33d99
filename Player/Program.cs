// The start: what the Unity player does for the game. Usage: Player [--data <folder>] [--seconds <n>] [--tap]
// (--tap: a finger taps "touch to start" once it shows)
using System;
using System.IO;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string data = Path.Combine(Environment.CurrentDirectory, "data");
			float seconds = 20f;
			bool tap = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--tap") tap = true;
				else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (args[i] == "--seconds" && i + 1 < args.Length) seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
			}
			Directory.CreateDirectory(data);
			Engine.SetPersistentDataPath(Path.GetFullPath(data));
			Scenes.Register();
			Engine.LoadScene("Entrance");
			if (tap) new GameObject("Finger").AddComponent<Finger>();
			bool quit = Engine.Run(seconds);
			Console.WriteLine(quit ? "Player: the game quit" : "Player: " + seconds + " s ran");
			return 0;
		}
	}
}
