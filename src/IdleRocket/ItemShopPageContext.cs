/*
 * Base for item shop pages. It keeps the parent shop context and game for subclasses, forwards IAP
 * shop requests to the parent, and its Update does nothing.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
	public class ItemShopPageContext : UpdatedContext {
		protected ItemShopContext shopContext;
		protected IdleRocketGame game;

		public ItemShopPageContext(ItemShopContext parentContext, IdleRocketGame game) {
			this.game = game;
			this.shopContext = parentContext;
		}

		public void DisplayIapShop(string type = "Premium", int amount = 0) {
			shopContext.DisplayIapShop(type, amount);
		}

		public ItemShopContext GetShopContext() {
			return this.shopContext;
		}

		public override void Update(float elapsed) {
		}
	}
}   
