// Stand-in for the game engine's PlayerPrefs: a JSON file under Application.persistentDataPath, thread-safe, kept between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object sync = new object();
		static Dictionary<string, JsonElement> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, JsonElement> Values()
		{
			if (values == null || loadedFrom != FilePath)
			{
				loadedFrom = FilePath;
				values = File.Exists(loadedFrom)
					? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom))
					: new Dictionary<string, JsonElement>();
			}
			return values;
		}

		static void Set(string key, object value)
		{
			lock (sync)
			{
				Values()[key] = JsonSerializer.SerializeToElement(value);
				// Each change rewrites the whole file at once; Unity keeps changes in memory until
				// Save or a normal quit.
				Save();
			}
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			lock (sync) return Values().TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			lock (sync) return Values().TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}

		public static bool HasKey(string key) { lock (sync) return Values().ContainsKey(key); }
		public static void DeleteKey(string key) { lock (sync) { Values().Remove(key); Save(); } }
		public static void DeleteAll() { lock (sync) { Values().Clear(); Save(); } }

		public static void Save()
		{
			lock (sync)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Values()));
			}
		}
	}
}
