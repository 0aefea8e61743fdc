using UnityEngine;

namespace RemxHost
{
	/// <summary>The REMX_Hub scene as the engine's scene file lays it out.</summary>
	public static class HubScene
	{
		public static void Build()
		{
		}
	}
}
