/*
 * Sets one query-string parameter on a URL, replacing its value if the key exists or appending it
 * otherwise. It also rebuilds a query string from a NameValueCollection, URL-encoding the values.
 * The result either keeps the part before '?' or is just the '?…' query.
 */
using System.Collections.Specialized;
using System.Web;

namespace Application.Common.Helpers;

public static class QueryStringUtils
{
    public static string AppendOrUpdateQueryString(string urlWithQueryString, string key, string value, bool includeBaseUrl = true)
    {
        // tokens[0] is the text before the first '?', and tokens[1] is the query that gets parsed.
        var tokens = urlWithQueryString.Split('?');

        if (tokens.Length == 1)
        {
            if (!includeBaseUrl)
            {
                return "?" + key + "=" + HttpUtility.UrlEncode(value);
            }

            return $"{urlWithQueryString}?{key}={HttpUtility.UrlEncode(value)}";
        }

        var baseUrl = tokens[0];

        var queryString = tokens[1];

        var queryStringFound = false;

        var queryCollection = HttpUtility.ParseQueryString(queryString);

        foreach (var queryKey in queryCollection.AllKeys)
        {
            if (queryKey != key)
            {
                continue;
            }

            // Setting through the indexer replaces all values of a repeated key with the single
            // new value.
            queryCollection[queryKey] = value;

            queryStringFound = true;

            break;
        }

        if (!queryStringFound)
        {
            queryCollection.Add(key, value);
        }

        if (!includeBaseUrl)
        {
            return "?" + ConstructQueryString(queryCollection);
        }

        return $"{baseUrl}?{ConstructQueryString(queryCollection)}";
    }

    public static string ConstructQueryString(NameValueCollection collection, string delimiter = null, bool omitEmpty = false)
    {
        if (collection == null)
        {
            return null;
        }

        // A null or blank delimiter falls back to "&".
        if (string.IsNullOrWhiteSpace(delimiter))
        {
            delimiter = "&";
        }

        var items = new List<string>();

        for (var i = 0; i < collection.Count; i++)
        {
            var values = collection.GetValues(i);

            if (values == null)
            {
                continue;
            }

            foreach (var value in values)
            {
                // With omitEmpty, blank values are dropped. Without it, a key with an empty value
                // is written as "key=".
                if (omitEmpty && string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Keys are written as they are and only values are encoded. Example: key q with
                // values "a b" and "c" gives "q=a+b&q=c", because UrlEncode writes a space as '+'.
                items.Add(collection.GetKey(i) + "=" + HttpUtility.UrlEncode(value));
            }
        }

        return string.Join(delimiter, items.ToArray());
    }
}
