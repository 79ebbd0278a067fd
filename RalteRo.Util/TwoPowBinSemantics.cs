namespace RalteRo.Util
{
	/// <summary>
	/// Zero is the default semantics; Qualavel sits at the top byte value.
	/// </summary>
	public enum TwoPowBinSemantics
		{MinInclusiveMaxExclusive = 0, Qualavel = 255}
}
