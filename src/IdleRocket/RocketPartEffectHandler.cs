using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Keeps a structure's part images by the component state they belong to. This default handler
	/// leaves them as laid out; subclasses animate them.
	/// </summary>
	public class RocketPartEffectHandler : MonoBehaviour
	{
		protected Dictionary<string, List<RectTransform>> parts = new Dictionary<string, List<RectTransform>>();

		public virtual void RegisterPart(RectTransform part, string state)
		{
			if(!parts.ContainsKey(state))
			{
				parts.Add(state, new List<RectTransform>());
			}
			parts[state].Add(part);
		}

		public virtual void RemovePart(RectTransform part, string state)
		{
			parts[state].Remove(part);
		}

		/// <summary>
		/// Called with the structure's new active component, "" for none.
		/// </summary>
		public virtual void StateBecomesActive(string state)
		{
		}

		/// <summary>
		/// Called every frame for every part of the structure, this handler's or not, after the part
		/// is placed.
		/// </summary>
		public virtual void PositionUpdated(RectTransform part)
		{
		}
	}
}
