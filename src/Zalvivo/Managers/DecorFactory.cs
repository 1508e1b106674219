/*
 * Attaches or reuses a DecorBehaviour, gives it the decor definition, and replaces the
 * definition's tiles with a copy of its type's map rects.
 */
using Zalvivo.Data;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Zalvivo.Managers {
	public class DecorFactory : IEntityFactory {
		public DecorFactory() {}

		public IGameEntityBehaviour CreateInstance(GameObject go, IGameEntityDefinition def) {
			Behaviours.Entities.DecorBehaviour view = FactoryHelper.AddSingleComponent<Behaviours.Entities.DecorBehaviour>(go);
			// The cast throws if the definition is not a DecorDefinition.
			view.Data = (DecorDefinition) def;
			view.Data.Tiles = MapRects.CopyFrom(view.Data.Type);
			return view;
		}
	}
}
