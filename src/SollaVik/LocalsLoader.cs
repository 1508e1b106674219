/*
 * Pairs an ID test with a transform applied to text at load time, or with a callback given the old
 * text at unload time.
 */
using System;

namespace SollaVik {
	public class LocalsLoader {
		public Predicate<int> validateID;
		public Func<string, string> load;
	}

	public class LocalsUnloader {
		public Predicate<int> validateID;
		public Action<string> unload;
	}
}
