using UnityEngine;

namespace RemxHost
{
	/// <summary>The REMX_Create scene as the engine's scene file lays it out.</summary>
	public static class CreateScene
	{
		public static void Build()
		{
		}
	}
}
