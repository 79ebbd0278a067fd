/*
 * Converts non-negative longs to and from lowercase base-36 text, using the digits 0-9 and then
 * a-z.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalteRo.Util {
    public static class Base36 {
        const string CharList = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string Encode(long input)
        {
            if (input < 0L)
                throw new ArgumentOutOfRangeException("input", input, "input cannot be negative");
            char[] clistarr = CharList.ToCharArray();
            // Digits come out least significant first and the stack reverses them, so 71 pushes
            // 'z' (71 % 36 = 35) and then '1', giving "1z". The do-while makes 0 produce "0"
            // rather than an empty string.
            var result = new Stack<char>();
            do {
                result.Push(clistarr[input % 36]);
                input /= 36;
            } while (input != 0);
            return new string(result.ToArray());
        }

        public static long Decode(string input)
        {
            long reversed = 0;
            int pos = 0;
            // Walking the lowercased text from its end makes pos the place value, so "1Z" gives 35
            // + 1*36 = 71.
            foreach (char c in input.ToLower().Reverse()) {                 
                reversed += CharList.IndexOf(c) * (long)System.Math.Pow(36, pos);
                pos++;
            }
            return reversed;
        }
    }
}
