using UnityEngine;

namespace RemxHost
{
	public static class HubPrefabs
	{
		public static void Register()
		{
		}
	}
}
