/*
 * Formats a bound double through LocaHelper after rounding or flooring it. The formatted string is
 * cached and rebuilt only when the whole-number result changes. Reading Value refreshes the cache,
 * and UpdateValue then pushes the string to listeners.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Presentation;
using System.Text;

namespace Melnovia {
	public class MoneyStringFormatter : DataProvider {
		public override object Value {
			get {
				updateValueFromBinding();
				return currentValueString;
			}
		}
		public DataBinding Number;
		public bool IsMoney = true;
		public LocaHelper.ExponentSystem ExponentSystem = LocaHelper.ExponentSystem.preferred;
		public int Digits = 1;

		public bool ForcePercent;
		public bool Floor;

		private StringBuilder moneyStringBuilder = new StringBuilder(50);
		private bool valueChangedSinceLastUpdate = true;
		/// <summary>
		/// double.MinValue marks that nothing is cached yet, so the first real number always builds
		/// a string.
		/// </summary>
		private double currentNumber = double.MinValue;
		private string currentValueString;
		protected virtual void Awake () {
			this.AddBinding (this.Number);
		}

		private void updateValueFromBinding() {
			// A missing binding or a value that is not a double gives an empty string and resets
			// the cache.
			if (Number?.Value == null || !(Number.Value is double)) {
				currentValueString = string.Empty;
				currentNumber = double.MinValue;
				return;
			}

			double newNumber = (double)Number.Value;
			if (Floor) {
				newNumber = System.Math.Floor(newNumber);
			} else {
				newNumber = System.Math.Round(newNumber);
			}
			// For example, 12.2 and 11.7 both round to 12, so changing from one to the other keeps
			// the cached string and sends no extra null.
			if (currentNumber != newNumber) {
				valueChangedSinceLastUpdate = true;
				currentNumber = newNumber;
				currentValueString = LocaHelper.AsExponentialString(newNumber, IsMoney, ExponentSystem, ForcePercent, 2, Digits, !Floor);
			}
		}

		protected override void UpdateValue() {
			// When the number changed, a null goes out before the real value, so listeners see a
			// change even when the string they get is equal.
			updateValueFromBinding();
			if (valueChangedSinceLastUpdate) OnValueChanged(null);
			valueChangedSinceLastUpdate = false;
			this.OnValueChanged (this.Value);
		}
	}
}
