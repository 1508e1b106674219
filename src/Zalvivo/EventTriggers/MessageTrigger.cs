/*
 * Runs a list of message events each time a message of type T is dispatched. Init first
 * initializes those events and subscribes, and Dispose unsubscribes. With oneShot set, only the
 * first message after Init gets through.
 */
using FullSerializer;
using SollaVik;
using Zalvivo.Events;
using Zalvivo.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Zalvivo.EventTriggers
{
	[fsObject (MemberSerialization = fsMemberSerialization.OptIn)]
	public abstract class MessageTrigger<T> : IMessageTrigger where T : Message
	{
		[SerializeField]
		public bool oneShot;

		public bool done;

		public int count;

		[SerializeField]
		public MessageEventBase evt
		{
			// Write-only hook for the serializer: each assignment appends to events, skipping
			// duplicates.
			set
			{
				if (!this.events.Contains(value))
					this.events.Add(value);
			}
		}

		[SerializeField]
		public List<MessageEventBase> events = new List<MessageEventBase>();

		protected EventManager manager;

		public virtual void Init(EventManager eventManager, ModuleRefs refs)
		{
			this.count = 0;
			this.done = false;
			this.manager = eventManager;
			foreach (MessageEventBase messageEvent in this.events)
			{
				if (messageEvent != null)
					messageEvent.Init(refs);
			}

            Messenger.AddListener<T>(this.FireEvent);
        }

		public virtual void Dispose()
		{
			Messenger.RemoveListener<T>(this.FireEvent);
		}

		public virtual void FireEvent(T msg)
		{
			if (this.done)
				return;

			// count grows by one per accepted message and is reset only by Init.
			this.count++;

			foreach (MessageEventBase messageEvent in this.events)
			{
				if (messageEvent != null)
					messageEvent.Activate(msg);
			}
			this.done = oneShot;
		}
	}
}
