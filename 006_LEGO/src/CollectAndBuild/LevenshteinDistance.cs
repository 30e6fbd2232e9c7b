using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Edit distance between two strings, memoised top-down recursion over prefixes.
    /// </summary>
    public class LevenshteinDistance : MonoBehaviour
    {
        public static int GetDistance(string a, string b)
        {
            // Empty strings give zero-length tables; the prefix recursion then returns the other
            // length straight away.
            int lengthB = b.Length;
            int lengthA = a.Length;

            int[][] subDistance = new int[lengthA][];
            for (int i = 0; i < lengthA; i++)
            {
                subDistance[i] = new int[lengthB];
                for (int j = 0; j < lengthB; j++)
                {
                    // -1 means, not initialized
                    subDistance[i][j] = -1;
                }
            }
            // Positions are inclusive last indices, so -1 stands for an empty prefix.
            return computeDistanceBetweenPrefixes(a, a.Length - 1, b, b.Length - 1, subDistance);
        }

        private static int computeDistanceBetweenPrefixes(string a, int posA, string b, int posB, int[][] subDistance)
        {
            if (posA < 0)
            {
                // a is empty, return length of b
                return posB + 1;
            }
            if (posB < 0)
            {
                // b is empty, return length of a
                return posA + 1;
            }

            // if not already initialized
            if (subDistance[posA][posB] == -1)
            {
                // The cost is one plus the cheapest of substitute, delete or insert. For example
                // "kitten" and "sitting" give 3.
                if (a[posA] == b[posB])
                {
                    // last chars are the same, get sub result for prefixes
                    subDistance[posA][posB] = computeDistanceBetweenPrefixes(a, posA - 1, b, posB - 1, subDistance);
                }
                else
                {
                    // store result in array, so it can be re-used
                    subDistance[posA][posB] = Mathf.Min(Mathf.Min(
                        // substitute
                        computeDistanceBetweenPrefixes(a, posA - 1, b, posB - 1, subDistance),
                        // remove from a
                        computeDistanceBetweenPrefixes(a, posA - 1, b, posB, subDistance)),
                        // remove from b
                        computeDistanceBetweenPrefixes(a, posA, b, posB - 1, subDistance)) + 1;
                }
            }
            // Recursion depth grows with lengthA plus lengthB, so very long strings could exhaust
            // the stack.
            return subDistance[posA][posB];
        }
    }
}
