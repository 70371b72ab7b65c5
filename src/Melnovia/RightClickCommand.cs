/*
 * Exposes right clicks on a button as a data-bind command. A right mouse click invokes RightClick
 * and plays the button click sound, and the command is bound to that event instead of the button's
 * own click.
 */
using Slash.Unity.DataBind.UI.Unity.Commands;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Melnovia {
	[AddComponentMenu("Data Bind/UnityUI/Commands/Right Click Command (Unity)")]
	public class RightClickCommand : UnityEventCommand<Button>, IPointerClickHandler {
		public UnityEvent RightClick = new UnityEvent();

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Right) {
				RightClick.Invoke();
				SoundManager.PlaySound("ButtonClick");
			}
		}
		protected override UnityEvent GetEvent(Button target) {
			return this.RightClick;
		}
	}
}
