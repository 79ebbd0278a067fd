namespace RalteRo.Util.Linq {

	/// <summary>
	/// The accumulator of GroupZip and ZipOrdered: whether a result is emitted, and that result.
	/// </summary>
	public readonly struct ZipOrderedAccumulator<TEmit,TValue> {

		public readonly TEmit emit;
		public readonly TValue value;

		public ZipOrderedAccumulator(TEmit emit, TValue value) {
			this.emit = emit;
			this.value = value;
		}
	}
}
