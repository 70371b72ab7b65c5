/*
 * Holds the data for one item shop feedback event in six data-bindable properties, and the
 * constructor sets all of them. Update is empty, so the values change only when a caller assigns
 * them. The special offer page shows how they are used: it builds a new instance for each feedback
 * entry instead of editing an existing one.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
	public class ItemShopItemFeedbackContext : UpdatedContext{
		private readonly BoolProperty isUseProperty = new BoolProperty();
        private readonly Property<string> iconProperty = new Property<string>();
        private readonly Property<double> resourceResultProperty = new Property<double>();
        private readonly Property<string> resultProperty = new Property<string>();
        private readonly Property<ItemFeedbackTarget> targetProperty = new Property<ItemFeedbackTarget>();
        private readonly BoolProperty isResourceProperty = new BoolProperty();
        
		/// <summary>
		/// isResource and resourceResult default to false and 0. This lets item-only feedback, such
		/// as the special offer's per-item entries, pass just the first four arguments.
		/// </summary>
		public ItemShopItemFeedbackContext(bool isUse, string icon, string result, ItemFeedbackTarget target, bool isResource = false, double resourceResult = 0) {
			Icon = icon;
			Result = result;
			IsUse = isUse;
			Target = target;
			IsResource = isResource;
			ResourceResult = resourceResult;
		}
		
		public bool IsUse {
			get {
				return this.isUseProperty.Value;
			}
			set {
				this.isUseProperty.Value = value;
			}
		}
        
        public string Icon {
            get {
                return this.iconProperty.Value;
            }
            set {
                this.iconProperty.Value = value;
            }
        }
        
        /// <summary>
        /// Holds the numeric amount that goes with Result's text; the special offer passes the same
        /// stardust amount to both.
        /// </summary>
        public double ResourceResult {
            get {
                return this.resourceResultProperty.Value;
            }
            set {
                this.resourceResultProperty.Value = value;
            }
        }
        
        public string Result {
            get {
                return this.resultProperty.Value;
            }
            set {
                this.resultProperty.Value = value;
            }
        }
        
        public ItemFeedbackTarget Target {
            get {
                return this.targetProperty.Value;
            }
            set {
                this.targetProperty.Value = value;
            }
        }
        
        public bool IsResource {
            get {
                return this.isResourceProperty.Value;
            }
            set {
                this.isResourceProperty.Value = value;
            }
        }

        /// <summary>
        /// Empty on purpose: a feedback holds fixed values, so there is nothing to advance each
        /// frame.
        /// </summary>
        public override void Update(float elapsed) {
        }
	}
}
