/*
 * Lays out rocket part images created for the items of a bound collection and routes each part to
 * an effect handler chosen by its effect name. On creation, a part is registered with its handler
 * under its state and placed among its siblings in order of Position.z; on destruction it is
 * removed from that handler. Every frame, Update reads the structure's ActiveComponent and tells
 * every handler when it changes. It then sizes and places each part relative to LayoutImage and
 * passes the new position to every handler.
 */
using System;
using System.Collections.Generic;
using Melnovia;
using static IdleRocket.RocketVisualComponentContext;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketPartPositionSetter : GameObjectItemsSetter<LayoutGroup>
	{
		public RocketThrustPartScaleSetter RocketThrustPartScaleSetter;
		public RocketFadeEffectHandler RocketFadeEffectHandler;
		public RocketFloatEffectHandler RocketFloatEffectHandler;

		public RocketDrillingEffectHandler RocketDrillingEffectHandler;
		public RocketDrillingLeftEffectHandler RocketDrillingLeftEffectHandler;
		public RocketDrillingRightEffectHandler RocketDrillingRightEffectHandler;

		public RocketManeuverEffectHandler RocketManeuverEffectHandler;
		public RocketNavigationEffectHandler RocketNavigationEffectHandler;

		public RocketScoopsUpEffectHandler RocketScoopsUpEffectHandler;
		public RocketScoopsDownEffectHandler RocketScoopsDownEffectHandler;

		public RocketConveyorFrontEffectHandler RocketConveyorFrontEffectHandler;
		public RocketConveyorBackEffectHandler RocketConveyorBackEffectHandler;

		public RocketSpriteAnimEffectHandler RocketDrillingSpriteAnimEffectHandler;

		public RocketPartEffectHandler DefaultPartHandler;

		public AspectImage LayoutImage;

		private RectTransform scaleTransform;
		private ContextHolder structureHolder;
		private string activeComponent = string.Empty;

		private Dictionary<string, RocketPartEffectHandler> _handlerByEffect;

		/// <summary>
		/// Built on first access and reused after that, so later changes to the handler fields are
		/// not picked up. An effect name missing here makes the lookups in the item hooks throw
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<string, RocketPartEffectHandler> handlerByEffect
		{
			get
			{
				if(_handlerByEffect == null)
				{
					_handlerByEffect = new Dictionary<string, RocketPartEffectHandler>();
					_handlerByEffect.Add("Thrust", RocketThrustPartScaleSetter);
					_handlerByEffect.Add("Fade", RocketFadeEffectHandler);
					_handlerByEffect.Add("Float", RocketFloatEffectHandler);

					_handlerByEffect.Add("Drilling", RocketDrillingEffectHandler);
					_handlerByEffect.Add("DrillingLeft", RocketDrillingLeftEffectHandler);
					_handlerByEffect.Add("DrillingRight", RocketDrillingRightEffectHandler);

					_handlerByEffect.Add("ScoopsUp", RocketScoopsUpEffectHandler);
					_handlerByEffect.Add("ScoopsDown", RocketScoopsDownEffectHandler);

					_handlerByEffect.Add("ConveyorFront", RocketConveyorFrontEffectHandler);
					_handlerByEffect.Add("ConveyorBack", RocketConveyorBackEffectHandler);

					_handlerByEffect.Add("ManeuverLines", RocketManeuverEffectHandler);
					_handlerByEffect.Add("Pulse", RocketNavigationEffectHandler);

					_handlerByEffect.Add("DrillingSprite", RocketDrillingSpriteAnimEffectHandler);

					_handlerByEffect.Add("Default", DefaultPartHandler);
				}
				return _handlerByEffect;
			}
		}


		private ComponentPartContext getComponentContext(GameObject itemObject)
		{
			ContextHolder holder = itemObject.GetComponent<ContextHolder>();
			// The as cast yields null for any other context type.
			ComponentPartContext context = holder.Context as ComponentPartContext;
			return context;
		}

		protected override void OnAfterItemCreated(object itemContext, GameObject itemObject)
		{
			base.OnAfterItemCreated(itemContext, itemObject);

			ComponentPartContext context = getComponentContext(itemObject);
			string effect = context.effect;
			string state = context.state;
			RectTransform part = itemObject.transform as RectTransform;
			handlerByEffect[effect].RegisterPart(part, state);

			// Moves the new part before the first sibling whose z is at least its own, keeping
			// siblings in ascending z order so higher z draws on top. With siblings at z 1, 3, 5
			// and a new part at z 4, the part ends at index 2; the part itself is among the
			// children, so the loop stops at it at the latest.
			int childCount = part.parent.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				Transform child = part.parent.GetChild(i);
				ComponentPartContext otherContext = getComponentContext(child.gameObject);
				if(otherContext.Position.z >= context.Position.z)
				{
					part.SetSiblingIndex(i);
					break;
				}
			}
		}

		protected override void OnItemDestroyed(object itemContext, GameObject itemObject)
		{
			ComponentPartContext context = getComponentContext(itemObject);
			string effect = context.effect;
			string state = context.state;
			RectTransform part = itemObject.transform as RectTransform;
			// Removes the part from the same handler and state it was registered under, before the
			// base handling runs.
			handlerByEffect[effect].RemovePart(part, state);

			base.OnItemDestroyed(itemContext, itemObject);
		}

		/// <summary>
		/// Walks up from LayoutImage itself to the first node named AnimationNode and caches it. If
		/// there is no such node, it returns one and searches again on the next call.
		/// </summary>
		private Vector3 getScale()
		{
			if(scaleTransform == null)
			{
				RectTransform component = LayoutImage.rectTransform;
				while(component != null && scaleTransform == null)
				{
					if(component.name.Equals("AnimationNode"))
					{
						scaleTransform = component;
					}
					component = component.parent != null ? component.parent.transform as RectTransform : null;
				}
			}
			return scaleTransform != null ? scaleTransform.localScale : Vector3.one;
		}

		public void Update()
		{
			updatePartPositions();
		}

		public void LateUpdate()
		{
			// Resets LayoutImage's hasChanged at the end of each frame, so the flag marks only
			// changes made since the previous LateUpdate.
			LayoutImage.transform.hasChanged = false;
		}

		/// <summary>
		/// Notifies every handler, including those with no parts, then records the component so the
		/// notification repeats only on a change.
		/// </summary>
		private void changeActiveStates(string newActiveComponent)
		{
			foreach(KeyValuePair<string, RocketPartEffectHandler> pair in handlerByEffect)
			{
				pair.Value.StateBecomesActive(newActiveComponent);
			}
			activeComponent = newActiveComponent;
		}

		private void updatePosition(RectTransform rectTransform)
		{
			foreach(KeyValuePair<string, RocketPartEffectHandler> pair in handlerByEffect)
			{
				pair.Value.PositionUpdated(rectTransform);
			}
		}

		private void updatePartPositions()
		{
			if(structureHolder == null)
			{
				// Found once among DefaultPartHandler's parents, then cached.
				structureHolder = DefaultPartHandler.GetComponentInParent<ContextHolder>();
			}
			StructureContext rowContext = structureHolder.Context as StructureContext;
			// Null maps to empty, so a structure with nothing active matches the initial empty
			// activeComponent and fires no change.
			string newActiveComponent = rowContext.ActiveComponent ?? string.Empty;
			bool stateChanged = !activeComponent.Equals(newActiveComponent);
			if(stateChanged)
			{
				changeActiveStates(newActiveComponent);
			}

			float bgCanvasScale = DpCanvasScaler.CurrentScaleFactor;

			for(int i = 0; i < items.Count; ++i)
			{
				GameObject itemObject = items[i].GameObject;
				var itemHolder = itemObject.GetComponent<ContextHolder>();
				var itemContext = itemHolder.Context as ComponentPartContext;
				if(itemContext != null)
				{
					var layoutScale = LayoutImage.layoutScaleFactor;
					var scale = getScale();
					var part = itemObject.transform as RectTransform;
					var pos = LayoutImage.transform.position;
					var aspectImage = itemObject.GetComponent<AspectImage>();
					aspectImage.SetScaleFactor(layoutScale);
					// Anchors and pivot share one point, so the position set below refers to that
					// point of the part.
					part.anchorMax = part.anchorMin = part.pivot = itemContext.anchor;
					part.sizeDelta = new Vector2(aspectImage.preferredWidth, aspectImage.preferredHeight);
					// Position is in layout units: (10, 20) with layoutScale 0.5 and a canvas
					// scale of 2 puts the part 10 right and 20 up from LayoutImage's world
					// position.
					part.position = pos + new Vector3(itemContext.Position.x * layoutScale * bgCanvasScale, itemContext.Position.y * layoutScale * bgCanvasScale);
					// Handlers see the part only after its size and position for this frame are
					// final.
					updatePosition(part);
				}
			}
		}

	}
}
