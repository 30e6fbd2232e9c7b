/*
 * Scores search entries against a lowercase query and returns the best ones, highest weight first.
 * Each entry is scored twice, once for the whole query and once token by token with the weight
 * split evenly among tokens. The higher-scoring copy is kept when the combined total is positive.
 * Scores add up from exact theme, name and id hits plus fuzzy word matches based on edit distance,
 * and exact hits are recorded on the entry for later emphasis. Until SetMinSearchTermLength is
 * called, the token length filter is 0 and keeps every token.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class ResultProvider : MonoBehaviour
    {
        public SearchDataProviderAbstract searchDataProvider;

        public float absolutelyCertainWeight = 2;
        public int minWordLengthForNonExactCheck = 4;

        int minSearchTermLength;
        List<SearchDataVO> entries;


        void OnEnable()
        {
            searchDataProvider.Init();
        }

        public List<SearchDataVO> GetResults(string searchString, int maxResults = 10)
        {
            entries = searchDataProvider.GetEntries();
            List<SearchDataVO> filteredResults = GetFilteredResults(entries, searchString);
            // WeightSorter orders by descending weight; entries with equal weight may come out in
            // any order, since List.Sort is not stable.
            filteredResults.Sort(WeightSorter);

            return filteredResults.GetRange(0, Mathf.Min(maxResults, filteredResults.Count));
        }

        int WeightSorter(SearchDataVO x, SearchDataVO y)
        {
            if (x.weight < y.weight)
                return 1;
            else if (x.weight == y.weight)
                return 0;
            else
                return -1;
        }

        public List<SearchDataVO> GetFilteredResults(List<SearchDataVO> entries, string searchString, int maxWeight = 1)
        {
            List<SearchDataVO> matchingEntries = new List<SearchDataVO>();

            for (int i = 0, n = entries.Count; i < n; i++)
            {
                SearchDataVO entry = entries[i];
                float weight = 0;
                // GetWeight receives a copy of the struct, but its matched-token lists are shared
                // references, so whole-query matches are added to the entry's own lists as well.
                SearchDataVO resultingEntry = GetWeight(entry, searchString, maxWeight, out weight);

                float totalWeight = 0;

                List<string> tokens = TokenizeString(searchString);
                RemoveWordsThatAreTooShort(tokens, minSearchTermLength);

                int tokensCount = tokens.Count;

                // Clone runs after the whole-query pass, so newEntry starts with those matched
                // tokens too.
                SearchDataVO newEntry = entry.Clone();

                if (tokensCount >= 1)
                {
                    foreach (string token in tokens)
                    {
                        float w = 0;
                        // Each token is worth maxWeight / tokensCount, e.g. 0.5 for "red car" with
                        // maxWeight 1.
                        newEntry = GetWeight(newEntry, token, (float)maxWeight / tokensCount, out w);
                        totalWeight += w;
                        // GetWeight overwrites weight with the current token's score alone, so the
                        // running sum is written back after each token.
                        newEntry.weight = totalWeight;
                    }
                }

                if (weight + totalWeight > 0)
                {
                    // Ties go to the token-by-token copy; only a strictly higher whole-query
                    // weight keeps resultingEntry.
                    if (weight > totalWeight)
                    {
                        matchingEntries.Add(resultingEntry);
                    }
                    else
                    {
                        matchingEntries.Add(newEntry);
                    }
                }
            }

            return matchingEntries;
        }

        private void RemoveWordsThatAreTooShort(List<string> list, int minWordLength)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                // Removing shifts the next word into slot i, so both i and the count step back to
                // re-check that slot.
                if (list[i].Length < minWordLength)
                {
                    list.RemoveAt(i);
                    n--;
                    i--;
                }
            }
        }

        SearchDataVO GetWeight(SearchDataVO entry, string searchString, float maxWeight, out float weight)
        {
            weight = 0;

            //THEMES
            int occurancesTheme = GetOcccurancesIn(entry.GetThemeLowercase(), searchString);
            int nonExactsTheme = GetNonExactMatches(entry.GetThemeLowercase(), searchString);
            if (occurancesTheme > 0)
            {
                // ADD CERTAIN
                weight += maxWeight;
                entry.matchedTokensThemes.Add(searchString);
            }

            if (nonExactsTheme > 0)
            {
                // ADD NON CERTAIN
                weight += maxWeight * 0.5f;
            }

            //NAMES
            var occurancesName = GetOcccurancesIn(entry.GetNameLowercase(), searchString);

            // Repeated name hits have diminishing returns. The sum equals maxWeight * (2 -
            // 1/2^(k-1)) for k hits, so 1, 2 and 3 hits give 1, 1.5 and 1.75 times maxWeight,
            // never reaching 2.
            if (occurancesName > 0)
            {
                // ADD CERTAIN
                weight += (maxWeight) + ((maxWeight) * ((Mathf.Pow(2, (occurancesName - 1))) - 1)) / (Mathf.Pow(2, (occurancesName - 1)));
                entry.matchedTokensName.Add(searchString);
            }

            var nonExactsName = GetNonExactMatches(entry.GetNameLowercase(), searchString);

            if (nonExactsName > 0)
            {
                // ADD NON CERTAIN
                float maxTemp = maxWeight * 0.5f;
                // Same curve with half the base: two fuzzy word matches at maxWeight 1 add 0.5 +
                // 0.25 = 0.75.
                weight += (maxTemp) + ((maxTemp) * ((Mathf.Pow(2, (nonExactsName - 1))) - 1)) / (Mathf.Pow(2, (nonExactsName - 1)));
            }

            //ID
            if (entry.GetIdLowercase() == searchString)
            {
                // An exact id match outranks a partial one, which adds only maxWeight; only one of
                // the two branches applies.
                weight += absolutelyCertainWeight;
                entry.matchedTokensId.Add(searchString);
            }
            else if (entry.GetIdLowercase().IndexOf(searchString) != -1)
            {
                weight += maxWeight;
                entry.matchedTokensId.Add(searchString);
            }
            entry.weight = weight;

            return entry;
        }
        


        int GetNonExactMatches(string target, string searchString)
        {
            // Fuzzy matching handles a single word only, so a query holding any separator scores 0
            // here.
            foreach (var seperator in GetUsualSeparators())
            {
                if (searchString.IndexOf(seperator) != -1)
                {
                    return 0;
                }
            }

            int searchLength = searchString.Length;
            if (searchLength < minWordLengthForNonExactCheck)
            {
                return 0;
            }

            int nonExactMatchesCount = 0;

            List<string> tokens = TokenizeString(target);

            int n = tokens.Count;

            for (int i = 0; i < n; i++)
            {
                string token = tokens[i];
                int tokenLength = token.Length;

                // A word counts when its length is within half its own length of the query's, it
                // is at least minWordLengthForNonExactCheck long, and the edit distance is at most
                // half its length (integer division). E.g. "brik" against "brick": difference 1 <=
                // 2, length 5 >= 4, distance 1 < 3. An exact word also passes with distance 0.
                if (
                    (Mathf.Abs(searchLength - tokenLength) <= (tokenLength / 2) )
                    && tokenLength >= minWordLengthForNonExactCheck
                    && LevenshteinDistance.GetDistance(token, searchString) < (tokenLength / 2) + 1)
                {
                    nonExactMatchesCount++;
                }
            }

            return nonExactMatchesCount;
        }

        private string[] GetUsualSeparators()
        {
            return new string[] { " ", ".", ";", "\r\n", "\r", "\n" };
        }

        int GetOcccurancesIn(string target, string searchString)
        {
            string pattern = searchString;

            // Regex.Escape makes the query literal; hits do not overlap, so "aa" in "aaaa" counts
            // 2.
            return Regex.Matches(target, Regex.Escape(pattern)).Count;
        }

        List<string> TokenizeString(string s)
        {
            string[] seperators = GetUsualSeparators();
            return new List<string>(s.Split(seperators, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public void SetMinSearchTermLength(int val)
        {
            this.minSearchTermLength = val;
        }
    }
}
