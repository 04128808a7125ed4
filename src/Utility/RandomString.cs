/*
 * Builds a string of length random uppercase letters A to Z using Unity's Random. A length of zero
 * or less gives an empty string.
 */
using System.Text;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class RandomString
    {
        public static string Create(int length)
        {
            var res = new StringBuilder();
            while (length-- > 0)
            {
                char newChar = (char) Random.Range('A', 'Z' + 1); // "Exclusive of maxInclusive".
                res.Append(newChar);
            }

            return res.ToString();
        }

    }
}
