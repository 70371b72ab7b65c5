/*
 * Holds the bindable visuals of one laid-out component: its image plus two lists of sub-part
 * contexts. AddMatchingComponentPart places a sub-part at its anchor slot's position, in the
 * background list when the slot's z is negative and the foreground list otherwise; sub-parts whose
 * slot is absent from the layout are dropped. ComponentPartContext keeps the sub-part's effect,
 * state, slot name and anchor, and exposes image and position for binding.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
  public class RocketVisualComponentContext : global::Melnovia.UpdatedContext
  {
    /// <summary>
    /// Supplies the image and the slot-name-to-position map that sub-parts are placed against.
    /// </summary>
    private ComponentVisualsDefinition.LayoutedPart layoutedDefinition;

    private readonly Property<Collection<ComponentPartContext>> backgroundPartsProperty = new Property<Collection<ComponentPartContext>>(new Collection<ComponentPartContext>());

    private readonly Property<Collection<ComponentPartContext>> foregroundPartsProperty = new Property<Collection<ComponentPartContext>>(new Collection<ComponentPartContext>());

    private readonly Property<string> imageProperty = new Property<string>();

    public RocketVisualComponentContext(ComponentVisualsDefinition.LayoutedPart layoutedDefinition)
    {
      this.layoutedDefinition = layoutedDefinition;
      Image = layoutedDefinition.Image;
    }

    public override bool Initialized
    {
      get
      {
        return true;
      }
    }

    public Collection<ComponentPartContext> BackgroundParts
    {
      get
      {
        return this.backgroundPartsProperty.Value;
      }

      set
      {
        this.backgroundPartsProperty.Value = value;
      }
    }

    public Collection<ComponentPartContext> ForegroundParts
    {
      get
      {
        return this.foregroundPartsProperty.Value;
      }

      set
      {
        this.foregroundPartsProperty.Value = value;
      }
    }
    public string Image
    {
      get
      {
        return this.imageProperty.Value;
      }

      set
      {
        this.imageProperty.Value = value;
      }
    }

    public void AddMatchingComponentPart(ComponentVisualsDefinition.SubPart definition)
    {
      if (layoutedDefinition.Slots.ContainsKey(definition.AnchorSlot))
      {
        var position = layoutedDefinition.Slots[definition.AnchorSlot];
        // Depth decides layering: a slot at z -1 goes behind, z 0 or above goes in front.
        if (position.z < 0)
        {
          BackgroundParts.Add(new ComponentPartContext(definition, position));
        }
        else
        {
          ForegroundParts.Add(new ComponentPartContext(definition, position));
        }
      }
    }

    public override void Update(float elapsed)
    {
    }

    public class ComponentPartContext : Slash.Unity.DataBind.Core.Data.Context
    {
      internal string effect;
      internal string state;
      internal string slotName;
      internal Vector2 anchor;

      private readonly Property<string> imageProperty = new Property<string>();
      private readonly Property<Vector3> positionProperty = new Property<Vector3>();

      public ComponentPartContext(ComponentVisualsDefinition.SubPart definition, Vector3 position)
      {
        // Null effect and state fall back to "Default" and "All".
        effect = definition.Effect ?? "Default";
        state = definition.State ?? "All";
        slotName = definition.AnchorSlot;
        anchor = definition.Anchor;

        Image = definition.Image;
        Position = position;
      }
      public string Image
      {
        get
        {
          return this.imageProperty.Value;
        }
        set
        {
          this.imageProperty.Value = value;
        }
      }

      public Vector3 Position
      {
        get
        {
          return this.positionProperty.Value;
        }
        set
        {
          this.positionProperty.Value = value;
        }
      }
    }
  }
}
