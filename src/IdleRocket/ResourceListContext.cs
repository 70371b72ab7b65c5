/*
 * Wraps a bindable list of ResourceContext entries together with the Structure they describe;
 * Update does nothing.
 */
using System.Collections.Generic;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class ResourceListContext : UpdatedContext
	{
		public Structure model;
		private readonly Property<List<ResourceContext>> resourceContextsProperty = new Property<List<ResourceContext>>();

		public ResourceListContext()
		{
			// The parameterless constructor starts with an empty list, so Add and Clear work at
			// once.
			this.ResourceContexts = new List<ResourceContext>();
		}

		public override bool Initialized
		{
			get { return true; }
		}

		public ResourceListContext(ResourceListContext rlc)
		{
			// Shares the same list instance with rlc, so Add or Clear on either one affects both.
			ResourceContexts = rlc.ResourceContexts;
			model = rlc.model;
		}

		public ResourceListContext(Structure model, List<ResourceContext> list = null)
		{
			// With the default null list, Clear and Add throw until ResourceContexts is assigned.
			ResourceContexts = list;
			this.model = model;
		}

		// Here props

		public List<ResourceContext> ResourceContexts
		{
			get { return this.resourceContextsProperty.Value; }
			set { this.resourceContextsProperty.Value = value; }
		}

		public void Clear()
		{
			ResourceContexts.Clear();
		}

		public void Add(ResourceContext resource)
		{
			ResourceContexts.Add(resource);
		}

		// Update
		public override void Update(float elapsed)
		{
		}
	}
}
