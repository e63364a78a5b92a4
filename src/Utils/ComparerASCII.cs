/*
 * Orders strings by ordinal UTF-16 code unit values, ignoring culture, so "B" sorts before "a".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Utils{

    public class ComparerASCII : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.CompareOrdinal(x, y);
        }
    }
}
