/*
 * Every frame, writes its configured state into the static BackButtonManager.state, unless its
 * Canvas exists but is inactive.
 */
using UnityEngine;
using Zalvivo.Data;
using Zalvivo.Utils;

public class SetBackState : MonoBehaviour 
{
	public BackButtonManager.State state;
	Canvas canvas;
	
	void Start() 
	{
		canvas = GetComponent<Canvas>();
	}

   private void Update()
   {
		if(canvas != null && !canvas.isActiveAndEnabled)
			return;

		BackButtonManager.state = state;
   }

}
