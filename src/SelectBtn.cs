/*
 * On click, dispatches a CSelectEntity message naming the assigned entity, unless this component
 * is disabled.
 */
using Zalvivo.Interfaces;
using SollaVik;
using UnityEngine.UI;
using UnityEngine;

public class SelectBtn : MonoBehaviour
{
    public IGameEntityBehaviour entity;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (!enabled) return;
        var msg = new Zalvivo.CSelectEntity();
        msg.entity = entity;
        Messenger.Dispatch(msg);
    }
}
