/*
 * At start, builds one LanguageBtn per language that Loc lists, names each after its language,
 * parents it here and hands it its definition.
 */
using UnityEngine;
using SollaVik;

public class LanguageList : MonoBehaviour
{
	public GameObject languageBtnPrefab;

	void Start()
	{
		var languages = Loc.GetLanguages();
		foreach(var l in languages){
			var languageBtn = GOAssembler.Instantiate(languageBtnPrefab).SetName(l.language.ToString()).SetParent(transform, true).gameObject.GetComponent<LanguageBtn>();
			languageBtn.SetLanguage(l);
		}
	}
}
