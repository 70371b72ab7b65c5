/*
 * Holds the rewards revealed after a container opens. OnClick calls the parent's
 * ToggleCharacterUnlock, and Update does nothing.
 */
namespace IdleRocket
{
    using Melnovia;
    using Slash.Unity.DataBind.Core.Data;
    using TMPro;
    using UnityEngine;

    public class BoxOpeningContext : UpdatedContext {

		/// <summary>
		/// BoxContext.OpenContainer fills this list after setting this context.
		/// </summary>
		private readonly Property<Collection<UnlockedCharacterContext>> unlocksProperty = new Property<Collection<UnlockedCharacterContext>>();
		public Collection<UnlockedCharacterContext> Unlocks { get { return this.unlocksProperty.Value; } set { this.unlocksProperty.Value = value; } }

		private IdleRocketGameContext parentContext;

		public BoxOpeningContext(IdleRocketGameContext parentContext) {
			this.parentContext = parentContext;
		}

		public override void Update(float elapsed) {
        }

		public void OnClick() {
			this.parentContext.ToggleCharacterUnlock();
        }
    }
}
