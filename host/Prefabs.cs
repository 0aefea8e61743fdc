using UnityEngine;

namespace RemxHost
{
	/// <summary>The prefabs and images the scripts load from Resources.</summary>
	public static class Prefabs
	{
		public static void Register()
		{
			HubPrefabs.Register();
			ProfilePrefabs.Register();
			CreatePrefabs.Register();
		}
	}
}
