// Stand-in for the Unity engine, the game's host, which cannot run here: only the members that the scripts call.
using System;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer, Android }

	public class Object
	{
	}

	public class ScriptableObject : Object
	{
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Application
	{
		// From the UNITY_PLATFORM environment variable, IPhonePlayer when unset; tests may set it.
		public static RuntimePlatform platform = Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.IPhonePlayer;
		// The current directory; tests may set it.
		public static string persistentDataPath = Directory.GetCurrentDirectory();
	}

	public static class Resources
	{
		// Reads Resources/<path>.json beside the program; the file names its type in "$type".
		public static Object Load(string path)
		{
			string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json"));
			return JsonConvert.DeserializeObject(json, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }) as Object;
		}
	}
}
