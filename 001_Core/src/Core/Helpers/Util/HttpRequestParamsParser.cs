/*
 * Turns the query part of a URL into a dictionary of decoded parameters.
 */
using System;
using System.Collections.Generic;

namespace Core.Helpers.Util
{
    public static class HttpRequestParamsParser
    {
        /// <summary>
        /// Turns + into spaces, percent-decodes, trims and removes double quotes; if any step
        /// throws, the untouched input is returned.
        /// </summary>
        private static string ProcessParam(string val)
        {
            string orig = val;
            try
            {
                val = val.Replace("+", " ");
                return Uri.UnescapeDataString(val).Trim().Replace("\"", "");
            }
            catch (Exception)
            {
            }

            return orig;
        }

        /// <summary>
        /// Only the text after the first ? is read. Keys are lowercased, the first occurrence wins,
        /// and a value keeps everything after the first =. Pieces without = are skipped, except
        /// that a query with no &amp; or = at all becomes a single key with a null value that is
        /// not lowercased. For x?A=1+2&amp;a=3&amp;flag the result is a mapped to "1 2". Any
        /// exception, such as from a null query, is swallowed and the entries gathered so far are
        /// returned.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            var dicResult = new Dictionary<string, string>();
            try
            {
                int qindex = query.IndexOf('?');

                if (qindex == -1)
                {
                    return dicResult;
                }

                query = query.Substring(qindex + 1, query.Length - qindex - 1);

                if (!string.IsNullOrEmpty(query))
                {
                    if (query.Contains("&") || query.Contains("="))
                    {
                        var paramArray = query.Split('&');

                        foreach (var pair in paramArray)
                        {
                            if (pair.Contains("="))
                            {
                                var keyvalue = pair.Split(new[] { '=' }, 2);

                                var key = ProcessParam(keyvalue[0]).ToLowerInvariant();

                                if (!dicResult.ContainsKey(key))
                                {

                                    string value = null;

                                    if (keyvalue.Length > 1)
                                    {
                                        value = ProcessParam(keyvalue[1]);
                                    }

                                    dicResult.Add(key, value);
                                }
                            }
                        }
                    }
                    else
                    {
                        dicResult.Add(ProcessParam(query), null);
                    }
                }
            }
            catch (Exception)
            {
            }

            return dicResult;
        }
    }
}
