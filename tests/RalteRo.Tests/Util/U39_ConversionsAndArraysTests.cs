/*
 * Tests conversion and array helpers: slicing sequences, spreading keyed values into an array,
 * filling ranges, copying with offsets, counts and steps, dictionary helpers, sorted sets, and
 * eager ForEach against deferred Do. Each assertion traces indices through a small example.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalteRo.Util;
using RalteRo.Util.Linq;
using Xunit;
using KV = System.Collections.Generic.KeyValuePair<int, string>;

namespace RalteRo.Tests.Util
{
    public class U39_ConversionsAndArraysTests
    {
        /// <summary>
        /// The values 0 to 9, each equal to its own index, so copied values show which positions
        /// were read.
        /// </summary>
        static readonly int[] Ten = Enumerable.Range(0, 10).ToArray();

        [Fact]
        public void U39_ToArrayAndToFullArray_CutAndSpreadSequences()
        {
            // Start 2 and count 3 on a plain sequence, not an array, give 2, 3, 4.
            Assert.Equal(new[] { 2, 3, 4 }, Ten.Select(x => x).ToArray(2, 3));
            // A count of -1 runs to the end, giving the last two items.
            Assert.Equal(new[] { 8, 9 }, Ten.ToArray(8, -1));
            var full = new[] { new KV(5, "e"), new KV(3, "c"), new KV(7, null) }.ToFullArray(out int off);
            Assert.Equal(3, off);
            // The offset is the lowest key 3; key 4 has no entry and stays null; key 7 holds null,
            // the same as the fill value, so the array ends at key 5.
            Assert.Equal(new[] { "c", null, "e" }, full);
            // Input order does not matter; items are placed by key.
            Assert.Equal(new[] { "x", "y" }, new[] { new KV(2, "y"), new KV(1, "x") }.ToFullArray(out off));
            Assert.Equal(1, off);
            // The only entry equals the given fill value "-", so nothing is placed, giving an
            // empty array and offset 0.
            Assert.Empty(new[] { new KV(4, "-") }.ToFullArray(out off, "-"));
            Assert.Equal(0, off);
        }

        [Fact]
        public void U39_Fill_SetsTheAskedRangeOf1DAnd2DArrays()
        {
            var a = new int[10];
            // Start 2 and count 5 fill indexes 2 to 6, and the count filled is returned.
            Assert.Equal(5, a.Fill(7, 2, 5));
            Assert.Equal(new[] { 0, 0, 7, 7, 7, 7, 7, 0, 0, 0 }, a);
            a.Fill(1);
            Assert.All(a, x => Assert.Equal(1, x));
            var list = new List<int> { 0, 0, 0 };
            // With only a start, the list is filled from index 1 to its end, 2 items.
            Assert.Equal(2, list.Fill(4, 1));
            Assert.Equal(new[] { 0, 4, 4 }, list);
            var t = new double[3, 3];
            t.Fill(1.5);
            Assert.All(t.Cast<double>(), x => Assert.Equal(1.5, x));
        }

        [Fact]
        public void U39_BlockCopyAndCopyTo_MoveTheAskedItems()
        {
            var d = new int[5];
            // Three items from source index 2 go to destination index 1: 2, 3, 4 land in d[1..3].
            Ten.BlockCopy(2, d, 1, 3);
            Assert.Equal(new[] { 0, 2, 3, 4, 0 }, d);
            var t = new int[2, 3];
            // The 2D destination is treated as flat row-major storage, so index 2 is row 0, column
            // 2.
            Ten.BlockCopy(1, t, 2, 3);
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 0 }, t.Cast<int>());
            var b = new byte[8];
            t.BlockCopy(3, b, 0, 2);
            // Two ints from flat index 3 (2 and 3) fill all 8 bytes, laid out as BitConverter
            // gives them.
            Assert.Equal(BitConverter.GetBytes(2).Concat(BitConverter.GetBytes(3)), b);
            // A byte[,] source with an int[] destination is refused with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new byte[1, 4].BlockCopy(0, new int[1], 0, 1));

            var s = new int[3];
            Assert.Equal(3, Ten.CopyTo(s, 0, 1, -1, 3));
            // The arguments are destination index 0, source start 1, count -1 and step 3; -1
            // copies until the destination is full, taking source indexes 1, 4, 7.
            Assert.Equal(new[] { 1, 4, 7 }, s);
            Assert.Equal(2, Ten.Select(x => x).CopyTo(s, 1, 2, 2, 2));
            // From source index 2 with step 2 the values 2 and 4 are copied into s[1] and s[2].
            Assert.Equal(new[] { 1, 2, 4 }, s);
            var l = new List<int> { 0, 0, 0 };
            Assert.Equal(2, Ten.Skip(8).CopyTo(l, 1));
            Assert.Equal(new[] { 0, 8, 9 }, l);
            Assert.Equal(2, ((IEnumerable<int>)new List<int> { 5, 6 }).CopyTo(s, 1));
            Assert.Equal(new[] { 1, 5, 6 }, s);
            var r = new int[3, 4];
            // Copying into row 2 from column 1 fits only 3 of the 4 items before the row ends, and
            // 3 is returned.
            Assert.Equal(3, new[] { 1, 2, 3, 4 }.CopyTo(r, 2, 1));
            Assert.Equal(new[] { 0, 1, 2, 3 }, r.Cast<int>().Skip(8));
            // A step of 0 is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Ten.CopyTo(s, 0, 0, -1, 0));
        }

        [Fact]
        public void U39_DictionaryAndSequenceHelpers()
        {
            var d = new Dictionary<string, int>().Set("a", 1);
            Assert.Throws<ArgumentException>(() => d.Set("a", 2));
            // SetAll overwrites "a" with 3 where Set threw on the same key, and adds "b".
            d.SetAll(new[] { new KeyValuePair<string, int>("a", 3), new KeyValuePair<string, int>("b", 4) });
            Assert.Throws<ArgumentException>(() => d.AddAll(new[] { "c", "a" }, x => x, x => 0));
            // AddAll adds "c" before failing on the existing "a", and "c" stays added.
            Assert.Equal(0, d["c"]);
            Assert.Equal(3, d.GetOrDefault("a", 9));
            Assert.Equal(9, d.GetOrDefault("z", 9));
            Assert.Equal(1, d.GetOrProduce("z", k => k.Length));
            // GetOrProduce returns the produced value without storing it.
            Assert.False(d.ContainsKey("z"));
            Assert.Equal(0, d.LookupOrDefault("z"));
            // Only the first "a" and "c" are removed; the repeated "a" and the absent "z" do not
            // count.
            Assert.Equal(2, d.RemoveAll(new[] { "a", "a", "c", "z" }));
            Assert.Equal(new[] { "b" }, d.Keys);

            // The inverted comparer sorts descending and the set drops the repeated 3.
            Assert.Equal(new[] { 3, 2, 1 }, new[] { 1, 3, 2, 3 }.ToSortedSet(Comparer<int>.Default.Invert()));
            Assert.Null(((int[])null).ToSortedSet());
            Assert.Empty(((int[])null).EmptyIfNull());
            var seen = new List<string>();
            Assert.Equal(2, new[] { "a", "b" }.ForEach((x, i) => seen.Add(x + i)));
            var done = new[] { 1, 2 }.Do(x => seen.Add("do" + x));
            // ForEach has run, but Do is deferred and has not touched the list yet.
            Assert.Equal(new[] { "a0", "b1" }, seen);
            Assert.Equal(new[] { 1, 2 }, done);
            // Reading the Do result runs its action once for each item.
            Assert.Equal(new[] { "a0", "b1", "do1", "do2" }, seen);
        }
    }
}
