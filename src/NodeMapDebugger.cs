/*
 * Debug helper that captures the SaveDataManager once NSetupComplete arrives. It can then record a
 * fixed score for a level and open the menu panel. It also draws a gizmo sphere at focusTarget and
 * focuses the camera's FocusBounds there.
 */
using SyvoTra;
using SollaVik;
using Zalvivo;
using Zalvivo.Managers;
using Zalvivo.UI;
using Zalvivo.Utils;
using UnityEngine;

public class NodeMapDebugger : MonoBehaviour 
{

	[SerializeField] Camera cam;
	[SerializeField] Vector3 focusTarget;

	private SaveDataManager saveData;

	void Start () 
	{
		Messenger.AddListener<NSetupComplete>(OnSetupComplete);
	}

	private void OnSetupComplete(NSetupComplete setup)
	{
		saveData = setup.modules.saveData;
	}

	public void CompleteLevel(string levelName, int stars)
	{
		// saveData is null until OnSetupComplete runs, so calling this earlier throws.
		saveData.UpdateScoreData(levelName, new Zalvivo.Data.ScoreData() { time = 1f, score = 100f, stars = stars });
		EnterPanel();
	}

	public void EnterPanel()
	{
		Messenger.Dispatch(new NEnterPanel() { type = UIPanelType.MENU });
	}

	public void MoveIntoFocus(Vector3 targetPos)
	{
		// Focuses on the serialized focusTarget; the targetPos argument does not affect the
		// result.
		var focusBounds = cam.GetComponent<FocusBounds>();
		focusBounds.FocusOn(focusTarget);
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawSphere(focusTarget, 0.5f);
	}
}
