/*
 * Keeps an integer in the text of a Unity input field, clamped to the range held in `range`. Typed
 * text and the optional step buttons both go through the `value` setter. The setter writes the
 * text and raises onValueChanged only when the clamped string differs, so the listener's call back
 * into the setter stops on its second pass.
 */
namespace Assets.Scripts.UI {
	using UnityEngine;
	using UnityEngine.UI;

	public class IntegerInputField : InputField {
		public Button incrementButton;
		public Button decrementButton;
		public MinMaxRange range;

		protected override void Awake() {
			this.onValueChanged.AddListener((string s) => {
				int val;
				// Text that does not parse, including empty text, counts as 0, which the setter
				// then clamps into range.
				if (!int.TryParse(this.text, out val)) {
					val = 0;
				}
				this.value = val;
			});
			base.Awake();
			if (this.incrementButton != null) {
				this.incrementButton.onClick.AddListener(() => {
					this.value += 1;
				});
			}
			if (this.decrementButton != null) {
				this.decrementButton.onClick.AddListener(() => {
					this.value -= 1;
				});
			}
		}

		public int value {
			get {
				int val;
				if (!int.TryParse(this.text, out val)) {
					val = 0;
				}
				return val;
			}
			set {
				string newValue = Mathf.Clamp(value, this.range.rangeStart, this.range.rangeEnd).ToString();
				if (this.text != newValue) {
					this.text = newValue;
					this.onValueChanged.Invoke(this.text);
				}
			}
		}
	}
}
