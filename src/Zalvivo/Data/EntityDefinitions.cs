/*
 * Groups a pool size with a list of entity definitions.
 */
using System.Collections.Generic;
using Zalvivo.Data;
using Zalvivo.Interfaces;

namespace Zalvivo.Data
{
	public class EntityDefinitions
	{
		public int poolSize;
		public List<IGameEntityDefinition> entities;
	}
} 
