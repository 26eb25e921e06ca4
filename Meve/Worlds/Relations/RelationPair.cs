namespace Meve.Worlds.Relations {

	using System;

	/// <summary>
	/// A relation between left and right models, declared once with a name for each direction.
	/// </summary>
	public class RelationPair<TLeft, TRight> {
		public Relation<TLeft, TRight> LeftToRight { get; }
		public Relation<TRight, TLeft> RightToLeft { get; }

		public RelationPair(Type declaringType, Arity leftArity, string leftToRightName, Arity rightArity, string rightToLeftName) {
			LeftToRight = new Relation<TLeft, TRight>(declaringType, leftToRightName, leftArity);
			RightToLeft = new Relation<TRight, TLeft>(declaringType, rightToLeftName, rightArity);
			LeftToRight.Inverse = RightToLeft;
			RightToLeft.Inverse = LeftToRight;
		}
	}
}
