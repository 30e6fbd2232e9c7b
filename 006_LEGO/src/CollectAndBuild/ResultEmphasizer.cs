/*
 * Wraps every matched search token in an entry's name, id and theme with configurable prefix and
 * suffix strings. Replace finds the token occurrences in the lowercase text, sorts them, merges
 * spans that overlap or touch, and rebuilds the original-case text with each span wrapped.
 * Positions found in the lowercase text are applied to the original, so both must have the same
 * length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// A span of text with start inclusive and end exclusive, so GetLength is its character count.
    /// </summary>
    public class WordPosition
    {
        public string word;
        public int start;
        public int end;

        public int GetLength()
        {
            return end - start;
        }
    }

    public class ResultEmphasizer : MonoBehaviour
    {
        public string prefix;
        public string suffix;

        public List<SearchDataVO> EmphasizeBulk(List<SearchDataVO> data)
        {
            for (int i = 0, n = data.Count; i < n; i++)
            {
                // SearchDataVO is a struct: Emphasize works on a copy, and this assignment stores
                // the result back in the list.
                data[i] = Emphasize(data[i]);
            }

            return data;
        }

        public SearchDataVO Emphasize(SearchDataVO searchData)
        {
            searchData.nameEmphasised = searchData.name;
            searchData.idEmphasised = searchData.id;
            searchData.themeEmphasised = searchData.theme;

            searchData.nameEmphasised = Replace(searchData.nameEmphasised, searchData.GetNameLowercase(),
                                                searchData.matchedTokensName);
            searchData.idEmphasised = Replace(searchData.idEmphasised, searchData.GetIdLowercase(),
                                              searchData.matchedTokensId);
            searchData.themeEmphasised = Replace(searchData.themeEmphasised, searchData.GetThemeLowercase(),
                                                 searchData.matchedTokensThemes);

            return searchData;
        }

        private string Replace(string originalInput, string lowercaseInput, List<string> targets)
        {
            List<WordPosition> U = new List<WordPosition>();
            int countTargets = targets.Count;

            foreach (string match in targets)
            {
                int startMatch = 0;
                int currentMatch = lowercaseInput.IndexOf(match, startMatch);

                while (currentMatch != -1)
                {
                    WordPosition wordPosition = new WordPosition();
                    wordPosition.start = currentMatch;
                    wordPosition.end = currentMatch + match.Length;
                    wordPosition.word = match;
                    // Searching resumes after the match, so occurrences of one token never
                    // overlap; e.g. "aa" in "aaaa" gives spans 0-2 and 2-4.
                    startMatch = wordPosition.end;

                    U.Add(wordPosition);

                    currentMatch = lowercaseInput.IndexOf(match, startMatch);
                }
            }

            //SORT

            U.Sort((WordPosition x, WordPosition y) => { return x.start.CompareTo(y.start); });

            // COMBINES
            countTargets = U.Count;

            if (countTargets > 1)
            {
                for (int i = 1; i < countTargets; i++)
                {
                    WordPosition current = U[i];
                    WordPosition previous = U[i - 1];

                    // After the sort, start is never below the previous start, so only the second
                    // test decides. A span starting inside or at the end of the previous one
                    // extends it and is removed, and i steps back to compare the grown span with
                    // the next; e.g. 0-2 and 2-4 become 0-4.
                    if (current.start >= previous.start && current.start <= previous.end)
                    {
                        U[i - 1].end = Mathf.Max(previous.end, current.end);

                        U.Remove(U[i]);
                        countTargets--;
                        i--;
                    }
                }
            }

            int fromStart = 0;
            string highLighted = "";
            //REPLACES STARTING FROM START

            countTargets = U.Count;

            for (int i = 0; i < countTargets; i++)
            {
                WordPosition wP = U[i];
                // Trace for "Red Brick" with span 4-9: take "Red ", then prefix + "Brick" +
                // suffix, cut the input to "" and set fromStart to 9. fromStart turns absolute
                // span positions into offsets in the shortened input.
                highLighted += originalInput.Substring(0, wP.start - fromStart);

                highLighted += string.Join("", new string[] { prefix, originalInput.Substring(wP.start - fromStart, wP.GetLength()), suffix });

                originalInput = originalInput.Substring(wP.end - fromStart);

                fromStart = wP.end;
            }

            highLighted += originalInput;

            return highLighted;
        }
    }
}
