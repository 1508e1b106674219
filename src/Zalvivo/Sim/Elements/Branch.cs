/*
 * Builds a two-way test: Create stores the selector, Left and Right store the predicates and
 * return the same instance so the calls chain, and Validate calls the selector, then exactly one
 * predicate.
 */
using System;

namespace Zalvivo.Sim.Elements
{
	/// <summary>
	/// Validate runs Left when the selector gives 0, else Right.
	/// </summary>
	public class Branch<A, B>
	{
		private Func<A, B, int> selector;
		private Func<A, B, bool> left;
		private Func<A, B, bool> right;

		public static Branch<A, B> Create(Func<A, B, int> selector)
		{
			Branch<A, B> branch = new Branch<A, B>();
			branch.selector = selector;
			return branch;
		}

		public Branch<A, B> Left(Func<A, B, bool> f)
		{
			left = f;
			return this;
		}

		public Branch<A, B> Right(Func<A, B, bool> f)
		{
			right = f;
			return this;
		}

		public bool Validate(A a, B b)
		{
			// Any nonzero result, negative included, picks right; if the chosen side was never
			// set, calling its null delegate throws.
			return selector(a, b) == 0 ? left(a, b) : right(a, b);
		}
	}
}
