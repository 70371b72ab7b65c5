/*
 * Exposes a price, a structure name and a buy flag as bound properties for a structure-unlock
 * view. Each property reads and writes a private holder that the data-binding layer observes, so
 * assigning a value updates any bound view element. Nothing in this class assigns them, so they
 * keep their defaults until a caller sets them.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class UnlockStructureContext : UpdatedContext {

        private Structure structure;
        private StructureContext structureContext;

        private readonly DoubleProperty priceProperty = new DoubleProperty();
        private readonly Property<string> structureNameProperty = new Property<string>();
        private readonly BoolProperty canBuyProperty = new BoolProperty();

        public UnlockStructureContext(Structure structure, StructureContext structureContext) {
        }

        /// <summary>
        /// The getter and setter go straight to the holder, with no validation or rounding.
        /// </summary>
        [DataBindProperty]
        public double Price {
            get {
                return this.priceProperty.Value;
            }
            set {
                this.priceProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string StructureName {
            get {
                return this.structureNameProperty.Value;
            }
            set {
                this.structureNameProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool CanBuy {
            get {
                return this.canBuyProperty.Value;
            }
            set {
                this.canBuyProperty.Value = value;
            }
        }

        public override void Update(float elapsed) {

        }

    }
}
