/*
 * Shows one child of this object at a time as a page. Start hides every child but the one at
 * currentPage, and NextPage steps forward and reports the change through onPageChange.
 */
using UnityEngine;
using UnityEngine.Events;

public class PageView : MonoBehaviour {

	[System.Serializable]
	public class PageChangeEvent : UnityEvent<PageView> { }

	public int currentPage;
	public PageChangeEvent onPageChange = new PageChangeEvent ();

	void Start () {
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild (i).gameObject.SetActive (i == currentPage);
		}
	}

	public bool HasNextPage () {
		// Because indices start at 0, three children allow pages 0 to 2. At page 2 this is false
		// and NextPage does nothing.
		return currentPage < transform.childCount - 1;
	}

	public void NextPage () {
		if (!HasNextPage ()) {
			return;
		}
		transform.GetChild (currentPage).gameObject.SetActive (false);
		currentPage++;
		transform.GetChild (currentPage).gameObject.SetActive (true);
		onPageChange.Invoke (this);
	}
}
