/*
 * Button for one language: clicking it loads that language and then asks for the menu panel, and
 * it highlights itself while its language is current.
 */
using SollaVik;
using Zalvivo;
using Zalvivo.UI;
using UnityEngine;
using UnityEngine.UI;

public class LanguageBtn : MonoBehaviour
{
	public Text label;

	private LanguageDefinition lang;
	private Image bg;
	private Color transparent;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
		bg = gameObject.GetComponent<Image>();
		transparent = new Color(1, 1, 1, 0.2f);
	}

	public void SetLanguage(LanguageDefinition l) 
	{
		this.lang = l;
		label.text = l.name;
		Toggle(Loc.currentLanguage);
		Loc.OnSwitch(Toggle);
	}

	void OnClick()
	{
		Loc.Load(lang.language);
		Messenger.Dispatch(new CShowPanel(null, UIPanelType.MENU));
	}

	void Toggle(LanguageDefinition l) {
		// The current language's button gets a white background with black text; every other one
		// gets a faint background and white text.
		bg.color = lang != l ? transparent : Color.white;
		label.color = lang != l ? Color.white : Color.black;
	}
}
