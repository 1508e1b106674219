/*
 * Builds the behaviour for a game entity on an existing GameObject by picking a per-type factory
 * from the definition's base type. It then sets the object's layer, adds one box collider per tile
 * in the type's map rect, and turns the object about Y by the definition's rotation. The modules
 * reference given at construction is passed to every created behaviour.
 */
using System.Collections.Generic;
using Mandarin;
using Zalvivo.Behaviours.Entities;
using Zalvivo.Data;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Zalvivo.Managers {
    public class EntityFactory {
        private readonly Dictionary<EntityType, IEntityFactory> setups;
        private readonly ModuleRefs modules;

        public EntityFactory(ModuleRefs modules) {
            this.modules = modules;
            setups = new Dictionary<EntityType, IEntityFactory> {
                {EntityType.CABLE, new CableFactory()},
                {EntityType.CONSUMER, new ConsumerFactory()},
                {EntityType.PRODUCER, new ProducerFactory()},
                {EntityType.TRANSFORMER, new TransformerFactory()},
                {EntityType.SWEDEN, new SwedenFactory()},
                {EntityType.DECOR, new DecorFactory()}
            };
        }

        public IGameEntityBehaviour CreateInstance(IGameEntityDefinition definition, GameObject go) {
            if (definition == null) return null;

            EntityType type = EntityTypeHelper.GetBaseType(definition.Type);

            // Any type carrying the SWEDEN tag uses the SWEDEN factory, whatever its base type.
            if (EntityTypeHelper.HasTag(type, EntityType.SWEDEN)) {
                type = EntityType.SWEDEN;
            }

            IGameEntityBehaviour view = null;
            IEntityFactory factory;
            // With no matching factory the result stays null, but the layer, colliders and
            // rotation are still applied.
            if (setups.TryGetValue(type, out factory)) {
                view = factory.CreateInstance(go, definition);
                view.Modules = modules;
            }

            go.layer = LayerMask.NameToLayer("Entities");

            Sim.Point[] rect;
            Sim.Points.Rotate(definition.Tiles, 0, definition.Rotation);
            if (MapRects.tiles.TryGetValue((int) definition.Type, out rect)) {
                for (int i = 0; i < rect.Length; i++) {
                    var collider = go.AddComponent<BoxCollider>();
                    // Each collider covers one tile, is 0.2 tall and sits on the ground plane. Its
                    // centre is local, so the rotation set below turns the colliders with the
                    // object.
                    collider.center = new Vector3(rect[i].x, 0.1f, rect[i].y);
                    collider.size = new Vector3(1, 0.2f, 1);
                }
            }

            int rotation = M.GetDegrees(definition.Rotation);
            go.transform.rotation = Quaternion.Euler(0f, rotation, 0f);

            return view;
        }
    }
}
