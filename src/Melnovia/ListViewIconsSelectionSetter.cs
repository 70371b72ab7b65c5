/*
 * Selects the item at the bound index in a ListViewIcons whenever that index changes.
 */
using UnityEngine;
using Slash.Unity.DataBind.Foundation.Setters;
using UIWidgets;

namespace Melnovia {
	public class ListViewIconsSelectionSetter : ComponentSingleSetter<ListViewIcons, int> {
		protected override void OnValueChanged(int newValue) {
			Target.SelectedIndex = newValue;
		}
	}
}
