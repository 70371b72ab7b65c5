// Stand-in for UIWidgets (Asset Store, namespace UIWidgets): the icon list view only holds its selection.
using UnityEngine;

namespace UIWidgets {
	public class ListViewIcons : MonoBehaviour {
		public int SelectedIndex { get; set; }
	}
}
