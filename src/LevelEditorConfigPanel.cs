/*
 * Editor panel that turns slider and field edits into event-count and currency callbacks, and
 * fills those controls from a Level when UpdateData is called.
 */
using System;
using Assets.Scripts.UI;
using Zalvivo.Data;
using UnityEngine;
using UnityEngine.UI;


public class LevelEditorConfigPanel : MonoBehaviour
{
		public Slider EventSlider;
		public IntegerInputField transformerInput;
		public IntegerInputField smallInput;
		public IntegerInputField mediumInput;
		public IntegerInputField largeInput;
		public Button alert;

		/// <summary>
		/// Callbacks default to empty lambdas so the listeners can invoke them before any owner
		/// assigns one.
		/// </summary>
		public Action<int> OnSetEventCount = i => { };
		public Action<CurrencyType, int> OnSetCurrency = (type, i) => { };
		public Action OnClickAlert = () => { };

		private void Awake()
		{
				// The slider's float value is truncated to int, so 3.7 gives 3.
				EventSlider.onValueChanged.AddListener(n => { OnSetEventCount((int)n); });

				// The field's own value reads text that is not a whole number, an empty field too, as 0.
				transformerInput.onValueChanged.AddListener(n => OnSetCurrency(CurrencyType.TRANSFORMER, transformerInput.value));
				smallInput.onValueChanged.AddListener(n => OnSetCurrency(CurrencyType.TRANSMISSION_TOWER_SMALL, smallInput.value));
				mediumInput.onValueChanged.AddListener(n => OnSetCurrency(CurrencyType.TRANSMISSION_TOWER_MEDIUM, mediumInput.value));
				largeInput.onValueChanged.AddListener(n => OnSetCurrency(CurrencyType.TRANSMISSION_TOWER_LARGE, largeInput.value));
				
				alert.onClick.AddListener(ClickAlert);

				// The alert starts hidden, and ShowAlert and HideAlert only toggle its GameObject.
				HideAlert();
		}

		private void ClickAlert()
		{
				OnClickAlert();
		}

		public void UpdateData(Level level)
		{
				// Setting a Slider's value from code fires onValueChanged when the value changes,
				// so loading a level can also call OnSetEventCount.
				EventSlider.value = level.timeLine.TimeLineEntries.Count;

				transformerInput.value = level.GetCurrencyValue(CurrencyType.TRANSFORMER);
				smallInput.value = level.GetCurrencyValue(CurrencyType.TRANSMISSION_TOWER_SMALL);
				mediumInput.value = level.GetCurrencyValue(CurrencyType.TRANSMISSION_TOWER_MEDIUM);
				largeInput.value = level.GetCurrencyValue(CurrencyType.TRANSMISSION_TOWER_LARGE);
		}

		public void ShowAlert()
		{
				alert.gameObject.SetActive(true);
		}

		public void HideAlert()
		{
				alert.gameObject.SetActive(false);
		}
}
