/*
 * Carries the display data for one unlocked character as data-bound properties. The constructor
 * sets them once, and they change later only through the property setters; nothing is recomputed
 * per frame.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class UnlockedCharacterContext : Melnovia.UpdatedContext
    {
        #region Members

        Property<string> nameProperty = new Property<string>();
        Property<string> iconProperty = new Property<string>();
        Property<string> backgroundProperty = new Property<string>();
        Property<int> amountProperty = new Property<int>();
        Property<string> rarityProperty = new Property<string>();
        /// <summary>
        /// Bound flag taken straight from the constructor's newUnlock argument; nothing in this
        /// class clears it.
        /// </summary>
        private BoolProperty newUnlockProperty = new BoolProperty();

        private IdleRocketGameContext parentContext;

        #endregion

        #region Construction

        /// <summary>
        /// Copies each argument into its bound property without checks, so null strings or a zero
        /// amount reach the view unchanged. The game context is only stored.
        /// </summary>
        public UnlockedCharacterContext(string name, string rarity, string icon, string background, bool newUnlock,
            int amount, IdleRocketGameContext context)
        {
            Name = name;
            Rarity = rarity;
            Icon = icon;
            Background = background;
            NewUnlock = newUnlock;
            Amount = amount;
            parentContext = context;
        }

        #endregion

        #region Properties

        public bool NewUnlock
        {
            get => this.newUnlockProperty.Value;
            set => this.newUnlockProperty.Value = value;
        }

        public string Name
        {
            get => this.nameProperty.Value;
            set => this.nameProperty.Value = value;
        }

        public string Icon
        {
            get => this.iconProperty.Value;
            set => this.iconProperty.Value = value;
        }

        public string Background
        {
            get => this.backgroundProperty.Value;
            set => this.backgroundProperty.Value = value;
        }

        public int Amount
        {
            get => this.amountProperty.Value;
            set => this.amountProperty.Value = value;
        }

        public string Rarity
        {
            get => this.rarityProperty.Value;
            set => this.rarityProperty.Value = value;
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Does nothing, so the bound values change only when a caller sets them.
        /// </summary>
        public override void Update(float elapsed)
        {
        }

        #endregion
    }
}
