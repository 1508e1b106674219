/*
 * Shows a happy notification over an entity chosen by a helper from a type filter and a selection
 * mode. Init must run before Activate, since only Init creates that helper.
 */
using FullSerializer;
using SollaVik;
using Zalvivo;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.EventSystem;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public class NotificationAtEntityEvent : EventBase
	{
		[SerializeField]
		public GetEntityHelper.SelectionMode mode;

		[SerializeField]
		public EntityType filter;

		private GetEntityHelper getEntity;

		public override void Init (ModuleRefs modules, TimeLineEntry entry = null)
		{
			this.getEntity = new GetEntityHelper (modules.entities, modules.mobileTouchCamera);
		}

		public override void Activate ()
		{
			Zalvivo.Interfaces.IGameEntityBehaviour entity = this.getEntity.GetEntity (this.filter, this.mode);

			// If the helper finds no matching entity, no notification is sent.
			if (entity == null)
				return;

			Messenger.Dispatch (new NEntityNotification{ entity = entity, type = EntityNotificationType.HAPPY, show = true });
		}
	}
}
