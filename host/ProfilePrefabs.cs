using UnityEngine;

namespace RemxHost
{
	public static class ProfilePrefabs
	{
		public static void Register()
		{
		}
	}
}
