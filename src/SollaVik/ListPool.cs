using System.Collections.Generic;

namespace SollaVik
{
	public static class ListPool
	{
		private static class Lists<T>
		{
			public static readonly List<T> list = new List<T>();
		}

		/// <summary>
		/// One shared list per element type, emptied on each call: use it before asking again.
		/// </summary>
		public static List<T> pooledList<T>()
		{
			List<T> list = Lists<T>.list;
			list.Clear();
			return list;
		}
	}
}
