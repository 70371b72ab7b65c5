using Melnovia;
using static IdleRocket.IdleRocketSave;

namespace IdleRocket
{
	/// <summary>
	/// Video reward of one component of one structure: a watched video ends the component's tier lock at once.
	/// </summary>
	public class UnlockVideoReward : VideoReward
	{
		private StructureModel structure;

		public StructureComponent Component { get; set; }

		public UnlockVideoReward(StructureModel structure, StructureComponent component)
		{
			this.structure = structure;
			Component = component;
			RewardId = "Unlock" + structure.Slot.StructureId + component.ComponentId;
			Placement = "TierUpgrade";
		}

		public override void OnAfterVideo(bool success)
		{
			if (success)
			{
				structure.InstantTierUpgrade(Component);
			}
		}
	}
}
