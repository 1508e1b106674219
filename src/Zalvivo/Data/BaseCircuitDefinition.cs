/*
 * Base data for entities that take part in the circuit. On holds the on state and dispatches
 * CToggleCircuitEntity on a real change when an owner is set. The hiding Tags setter watches the
 * BROKEN flag, announces breakdowns and repairs, and switches the entity off or back on.
 */
using System;
using FullSerializer;
using SollaVik;
using Zalvivo.Sim;
using UnityEngine;
using Zalvivo.Interfaces;

namespace Zalvivo.Data {
	[Serializable]
    [fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
    public abstract class BaseCircuitDefinition : BaseDefinition, ICircuitEntityDefinition{
        [SerializeField]
        public bool _on;

        [SerializeField]
        private Point[] _connections = { Point.zero, Point.zero, Point.zero, Point.zero };

		/// <summary>
		/// Copies shared fields through the base and then the circuit state. Connections aren't
		/// copied.
		/// </summary>
		public override IGameEntityDefinition CloneInTo(BaseCircuitDefinition c) {
	        base.CloneInTo(c);
	        c.On = this.On;
	        c.VirtualCoord = this.VirtualCoord;
	        c.Rotation = this.Rotation;
	        return c;
        }
        
        public Point[] Connections { get { return _connections; } }

        public Point VirtualCoord { get; set; }

        /// <summary>
        /// Reference back to the behaviour that generated this definition
        /// </summary>
        public new ICircuitEntityBehaviour Owner { get { return (ICircuitEntityBehaviour)base.Owner; } set { base.Owner = value; } }

        /// <summary>
        /// Hides the base property, so this logic runs only through a BaseCircuitDefinition-typed
        /// reference, such as the one the base CloneInTo uses.
        /// </summary>
        public new EntityTags Tags {
            get { return _tags; }
            set {
                var oldTags = _tags;
                _tags = value;
                var repaired = false;

                // XOR keeps only the changed bits, so this runs only when BROKEN flips. Going from
                // BROKEN to no BROKEN hides the breakdown notification and sets On to true.
                if (TagsUtil.HasTag(oldTags ^ _tags, EntityTags.BROKEN)) {
                    if (TagsUtil.HasTag(_tags, EntityTags.BROKEN)) {
						Messenger.Dispatch(new NBreakDownEntity() { entity = this.Owner });
						NEntityNotification notification = new NEntityNotification();
						notification.entity = this.Owner;
						notification.type = EntityNotificationType.BREAKDOWN;
						notification.show = true;
                        Messenger.Dispatch(notification);
                    }
                    else {
						NEntityNotification notification = new NEntityNotification();
						notification.entity = this.Owner;
						notification.type = EntityNotificationType.BREAKDOWN;
						notification.show = false;
						Messenger.Dispatch(notification);
						repaired = true;
                    }

                    // A flip of BROKEN sets On: true when it was just cleared, false when set.
                    this.On = repaired;
                }
            }
        }
		
		public bool On {
			get { return _on; }
			set {
				// An unchanged value returns early, so repeated sets dispatch nothing.
				if (_on == value) return;
                _on = value;
				if (Owner != null)
				{
					var evn = new CToggleCircuitEntity();
					evn.entity = this.Owner;
					evn.status = _on;
					Messenger.Dispatch(evn);
				}
            }
		}

        public int ConnectionCount {
            get {
                int count = 0;
                for (int i = 0, n = Connections.Length; i < n; i++) {
                    if (Connections[i] != Point.zero)
                        count++;
                }
                return count;
            }
        }
    }
}
