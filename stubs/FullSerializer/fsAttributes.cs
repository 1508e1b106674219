// Stand-in for FullSerializer (fsObject, fsIgnore, fsProperty, fsMemberSerialization): the attributes that choose the members fsSerializer stores.
using System;

namespace FullSerializer {
	public enum fsMemberSerialization {
		/// <summary>Only members marked [SerializeField] or [fsProperty] are stored.</summary>
		OptIn,
		/// <summary>Public fields, plus non-public fields and properties marked [SerializeField] or [fsProperty].</summary>
		Default
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	public sealed class fsObjectAttribute : Attribute {
		public fsMemberSerialization MemberSerialization = fsMemberSerialization.Default;
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsIgnoreAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class fsPropertyAttribute : Attribute {
	}
}
