using UnityEngine;

namespace RemxHost
{
	public static class CreatePrefabs
	{
		public static void Register()
		{
		}
	}
}
