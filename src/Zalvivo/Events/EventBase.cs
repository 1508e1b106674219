/*
 * MessageEventBase stores ModuleRefs in Init for subclasses and receives a message in Activate.
 * EventBase seals that overload to discard the message and call a parameterless Activate. modules
 * is NonSerialized, so Init must run before Activate uses it.
 */
using System;
using FullSerializer;
using Zalvivo;
using UnityEngine;

namespace Zalvivo.Events 
{
	[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
	public abstract class MessageEventBase
	{
		[NonSerialized]
		protected ModuleRefs modules;

		public abstract void Activate(SollaVik.Message msg);

		public virtual void Init(ModuleRefs modules, TimeLineEntry entry = null)
		{
			this.modules = modules;
		}
	}

	public abstract class EventBase : MessageEventBase
	{
		public sealed override void Activate (SollaVik.Message msg)
		{
			Activate();
		}

		public abstract void Activate ();
	}
}
