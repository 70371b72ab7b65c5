/*
 * Holds an event message and a list of resources as bindable properties, so a view can show the
 * text and the resources together. Update does nothing, so all values come from the constructors
 * or the property setters.
 */
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class EventContext : Melnovia.UpdatedContext
	{
		private readonly Property<string> eventTextProperty = new Property<string>();
		private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>();

		public EventContext()
		{
			ResourceList = new ResourceListContext();
		}

		public EventContext(string eventText, ResourceListContext resourceList, Structure model)
		{
			EventText = eventText;
			if (ResourceList == null) ResourceList = new ResourceListContext();
			ResourceList = resourceList;
		}

		/// <summary>
		/// Wraps the raw resource list in a new ResourceListContext built against the given model,
		/// instead of taking a ready-made list context.
		/// </summary>
		public EventContext(string eventText, List<ResourceContext> resourceList, Structure model)
		{
			EventText = eventText;
			ResourceList = new ResourceListContext(model, resourceList);
		}

		public string EventText
		{
			get { return eventTextProperty.Value; }
			set { eventTextProperty.Value = value; }
		}

		public ResourceListContext ResourceList
		{
			get { return resourceListProperty.Value; }
			set { resourceListProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
		}
	}
}
