/*
 * Bindable title, text and extra information for a generic popup. Replace lets one context be
 * reused for a new message instead of building another, and Update does nothing.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class GenericPopupContext : Melnovia.UpdatedContext
	{
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<string> textProperty = new Property<string>();
		private readonly Property<string> contextInformationProperty = new Property<string>();
		private IdleRocketGameContext parentContext;

		public GenericPopupContext(IdleRocketGameContext parentContext, string title, string text, string information = "")
		{
			this.parentContext = parentContext;
			Title = title;
			Text = text;
			ContextInformation = information;
		}


		public string Title
		{
			get { return titleProperty.Value; }
			set { titleProperty.Value = value; }
		}

		public string Text
		{
			get { return textProperty.Value; }
			set { textProperty.Value = value; }
		}

		public string ContextInformation
		{
			get { return contextInformationProperty.Value; }
			set { contextInformationProperty.Value = value; }
		}
		

		/// <summary>
		/// The parameter names match the properties, hence the this qualifiers. information falls
		/// back to an empty string, which clears any earlier value.
		/// </summary>
		public void Replace(string Title, string Text, string information = "")
		{
			this.Title = Title;
			this.Text = Text;
			ContextInformation = information;
		}

		public override void Update(float elapsed)
		{
		}
	}
}
