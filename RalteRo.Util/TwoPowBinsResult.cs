/*
 * Holds a histogram whose bins all have width 2^BinSize2Exp and begin Offset bins from zero, and
 * reads one bin back through TwoPowBinsInterpretation. For BinSize2Exp 3, Offset 2 and index 1:
 * width 8, range [24, 32), center 28.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util.Linq;

namespace RalteRo.Util
{
    public struct TwoPowBinsResult
    {
        // Semantically 2 Pow [2^BinSizeExp.{Min, Max}]
        public long BinSize2Exp;

        // Semantically, Offset * 2^BinSizeExp
        public long Offset;

        // Semantically, Bin #i ranges from offset + i * [2^BinSizeExp {Min, Max}]
        public long[] BinCounts;

        public override string ToString()
        {
            // A null BinCounts prints as zero bins.
            IEnumerable<long> empO = this.BinCounts.EmptyIfNull();
            return $"2^({BinSize2Exp})@{Offset} #{empO.Count()}: [{string.Join(", ", empO)}]";
        }

        public static TwoPowBinSemantics
            TwoPowBinSemanticsDefault = TwoPowBinSemantics.Qualavel;
    }

    public struct TwoPowBinsInterpretation
    {
        private readonly TwoPowBinsResult _result;
        private readonly int _index;

        public TwoPowBinsInterpretation(TwoPowBinsResult result, int index)
        {
            _result = result;
            _index = index;
        }

        public double BinWidth => System.Math.Pow(2, _result.BinSize2Exp);
        public double BinMin => (_result.Offset + _index) * BinWidth;
        public double BinMax => (_result.Offset + _index + 1) * BinWidth;
        public double BinCenter => (_result.Offset + _index) * BinWidth + BinWidth / 2;
        /// <summary>
        /// The index is not checked on construction; an index outside BinCounts throws when Count
        /// is read.
        /// </summary>
        public long Count => _result.BinCounts[_index];
    }
}
