/*
 * Animates thrust flame parts, grouped by state, by scaling them with a smoothed random value kept
 * per state. Only the active state has thrust 1; StateBecomesActive zeroes the previous state's
 * thrust, sets the new one's, and runs a step at once. Each fixed step moves a state's target
 * toward a random value near its thrust and eases yFactor toward that target. Parts whose yFactor
 * is below 0.01 are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class RocketThrustPartScaleSetter : RocketPartEffectHandler
	{
		public Material ThrustMaterial;

		private const float OFFSET_CHANGE_FACTOR = 0.1f;
		private const float TARGET_CHANGE_FACTOR = 0.2f;
		private string activeState;

		private class ThrustInfo
		{
			public float currentThrust;
			public float yTarget;
			public float yFactor;
		}

		private Dictionary<string, ThrustInfo> ThrustInfos = new Dictionary<string, ThrustInfo>();

		private void updateRectFromThrust(ThrustInfo thrustInfo, RectTransform part)
		{
			if(thrustInfo.yFactor < 0.01f)
			{
				part.gameObject.SetActive(false);
				return;
			}

			part.gameObject.SetActive(true);
			// The final scale is yFactor * 1.6, so a steady thrust of 1 (yFactor 0.9 to 1.5) gives
			// about 1.4 to 2.4.
			part.transform.localScale = new Vector3(thrustInfo.yFactor, thrustInfo.yFactor)*1.6f;
		}

		public override void RegisterPart(RectTransform thrustPart, string state)
		{
			base.RegisterPart(thrustPart, state);
			if(!ThrustInfos.ContainsKey(state))
			{
				// All parts of a state share one ThrustInfo; FixedUpdate looks up ThrustInfos for
				// every key in parts, so each state needs its entry added here.
				ThrustInfos.Add(state, new ThrustInfo());
			}

			Image thrustImage = thrustPart.GetComponent<Image>();
			thrustImage.material = ThrustMaterial;
		}

		public override void StateBecomesActive(string state)
		{
			if(!string.IsNullOrEmpty(activeState) && ThrustInfos.ContainsKey(activeState))
			{
				ThrustInfos[activeState].currentThrust = 0;
			}
			activeState = state;
			if(!string.IsNullOrEmpty(activeState) && ThrustInfos.ContainsKey(activeState))
			{
				ThrustInfos[activeState].currentThrust = 1;
			}
			FixedUpdate();
		}

		public void FixedUpdate()
		{
			foreach(KeyValuePair< string, List<RectTransform>> pair in parts)
			{
				ThrustInfo info = ThrustInfos[pair.Key];
				if(info.currentThrust > 0){
					info.yTarget = info.yTarget * (1 - TARGET_CHANGE_FACTOR) + Random.Range(info.currentThrust - OFFSET_CHANGE_FACTOR, info.currentThrust + 0.5f) * TARGET_CHANGE_FACTOR;
				}
				else
				{
					// Without thrust the target drops straight to 0, and yFactor decays by a tenth
					// each step, falling below 0.01 after about 44 steps from 1.
					info.yTarget = 0;
				}
				info.yFactor = info.yFactor * (1 - OFFSET_CHANGE_FACTOR) + info.yTarget * OFFSET_CHANGE_FACTOR;

				for(int i = 0; i < pair.Value.Count; ++i)
				{

					RectTransform thrustPart = pair.Value[i];
					updateRectFromThrust(info, thrustPart);
				}
			}
		}
	}
}
