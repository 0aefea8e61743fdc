// Stand-in for the UI Extensions library's HorizontalScrollSnap: pages are the children of the content object.
using System.Linq;

namespace UnityEngine.UI.Extensions
{
	public class HorizontalScrollSnap : MonoBehaviour
	{
		public GameObject _screensContainerObject;
		int page;

		Transform Container { get { return _screensContainerObject != null ? _screensContainerObject.transform : transform; } }

		public int _screens { get { return Container.childCount; } }
		public int CurrentPage { get { return page; } }

		public void AddChild(GameObject go) { go.transform.SetParent(Container, false); }

		public void RemoveAllChildren(out GameObject[] childrenRemoved)
		{
			childrenRemoved = Container.children.Select(t => t.gameObject).ToArray();
			foreach (GameObject go in childrenRemoved) go.transform.SetParent(null, false);
			page = 0;
		}

		/// <summary>
		/// The page changes at once, whereas the library's GoToScreen scrolls to it over several
		/// frames.
		/// </summary>
		public void GoToScreen(int screenIndex) { if (screenIndex >= 0 && screenIndex < _screens) page = screenIndex; }
		public void NextScreen() { if (page < _screens - 1) page++; }
	}
}
