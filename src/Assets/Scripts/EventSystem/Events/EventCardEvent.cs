/*
 * Registers an event card on the timeline and later triggers it. Init stores the timeline entry
 * and dispatches CAddTimelineEventcard with this event and that entry. It then asks SollaVik.Loc
 * for the localized title and text by their ids, and the callbacks write the results into title
 * and text. Activate reuses the stored entry.
 */
using Zalvivo;
using Zalvivo.Data;
using Zalvivo.Events;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Assets.Scripts.EventSystem.Events
{
	[FullSerializer.fsObject(MemberSerialization = FullSerializer.fsMemberSerialization.OptIn)]
	public class EventCardEvent : EventBase 
	{
		[SerializeField]
		public int localizedTitle;
		public string title;
		[SerializeField]
		public int localizedText;
		public string text;
		[SerializeField]
		public string iconRef;
		

		private TimeLineEntry _entry;
		private IGameEntityBehaviour entity; 

		public override void Init(ModuleRefs modules, TimeLineEntry entry)
		{
			base.Init(modules, entry);
			_entry = entry;

			SollaVik.Messenger.Dispatch(new CAddTimelineEventcard() { evt = this, entry = entry });

			SollaVik.Loc.Get(localizedTitle, (str) => { title = str; });
			SollaVik.Loc.Get(localizedText, (str) =>  { text = str; });
		}

		public override void Activate ()
		{
			// _entry is only set by Init, so Activate sends a null entry if Init has not run.
			SollaVik.Messenger.Dispatch(new CTriggerEventcard() { evt = this, entry = _entry });
		}
	}
}
