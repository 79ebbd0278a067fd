namespace RalteRo.Util.Linq {

	/// <summary>
	/// The accumulator of GroupZip and ZipOrdered: whether a result is emitted, and that result.
	/// </summary>
	public readonly struct q<A,B> {

		public readonly A emit;
		public readonly B value;

		public q(A emit, B value) {
			this.emit = emit;
			this.value = value;
		}
	}
}
