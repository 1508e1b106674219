/*
 * Clickable marker that dispatches a CConnectCable command carrying its configured mode, grid
 * point and circuit entity. The setters return the instance so they can be chained.
 */
using Zalvivo.Data;
using Zalvivo.Interfaces;
using Zalvivo.InputSystem;
using Zalvivo.Sim;
using UnityEngine;
using UnityEngine.EventSystems;
using Messenger = SollaVik.Messenger;

namespace Zalvivo.Helpers {
	public class CableConnector : MonoBehaviour, IPointerClickHandler {
		[SerializeField]
		private GenericStatus mode;
		[SerializeField]
		private Point coord;
		[SerializeField]
		private ICircuitEntityBehaviour entity;

		public CableConnector SetMode(GenericStatus mode) {
			this.mode = mode;
			return this;
		}
		public CableConnector SetCoord(Point coord) {
			this.coord = coord;
			return this;
		}

		public CableConnector SetEntity(ICircuitEntityBehaviour entity) {
			this.entity = entity;
			return this;
		}

		public void OnPointerClick(PointerEventData eventData) {
			// Clicks are dropped while the input modes flag them as ignored, so no command is
			// sent.
			if (InputModes.IgnoreClick) return;
			Messenger.Dispatch(new CConnectCable {
				mode = mode,
				coord = coord,
				entity = entity
			});
		}
	}
}
