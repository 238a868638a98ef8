/*
 * Tests request extension methods for URLs and typed query values, and the QueryStringUtils
 * helpers that append, replace or build query strings. The requests come from a DefaultHttpContext
 * with a fixed host, port, path and query. Values that are missing, blank or fail to parse give
 * the supplied default or, without one, the type's default.
 */
using System.Collections.Specialized;
using Application.Common.Extensions;
using Application.Common.Helpers;
using Microsoft.AspNetCore.Http;

namespace Application.Common.Tests;

public class RequestAndQueryStringTests
{
    private static readonly Guid Id = Guid.Parse("8d3c9b1e-5f0a-4b7e-9c2d-1a2b3c4d5e6f");

    private static HttpRequest Request()
    {
        var request = new DefaultHttpContext().Request;
        request.Scheme = "https";
        request.Host = new HostString("example.com", 8443);
        request.Path = "/news";
        // The query holds a repeated key, an upper-case TRUE and a value that is only an encoded
        // space, to reach the edge cases below.
        request.QueryString = new QueryString($"?page=2&flag=TRUE&id={Id}&multi=1&multi=2&blank=%20");
        return request;
    }

    [Fact]
    public void The_request_gives_base_and_raw_urls()
    {
        var request = Request();

        Assert.Equal("https://example.com:8443", request.GetBaseUrl());
        Assert.Equal("/news", request.GetRawUrl());
        Assert.Equal($"https://example.com:8443/news?page=2&flag=TRUE&id={Id}&multi=1&multi=2&blank=%20",
            request.GetRawUrl(absoluteUrl: true, includeQueryString: true));
    }

    [Fact]
    public void Query_values_are_read_as_their_type_or_the_default()
    {
        var request = Request();

        // Repeated keys are joined with a comma, and a value that is only whitespace counts as
        // missing.
        Assert.Equal("1,2", request.GetQueryString("multi"));
        Assert.Equal("none", request.GetQueryString("blank", "none"));
        Assert.Equal(2, request.GetQueryStringAsInt("page"));
        // multi reads as "1,2", which is not an integer, so the default 7 is returned.
        Assert.Equal(7, request.GetQueryStringAsInt("multi", 7));
        Assert.True(request.GetQueryStringAsBool("flag"));
        // page is "2", not a boolean, so the default true is returned.
        Assert.True(request.GetQueryStringAsBool("page", true));
        Assert.Equal(Id, request.GetQueryStringAsGuid("id"));
        Assert.Equal(Guid.Empty, request.GetQueryStringAsGuid("missing"));
        Assert.Equal(Id, request.GetQueryStringAsGuid("page", Id));
    }

    [Fact]
    public void Query_strings_are_appended_to_or_updated()
    {
        Assert.Equal("/news?page=3", QueryStringUtils.AppendOrUpdateQueryString("/news?page=2", "page", "3"));
        Assert.Equal("/news?q=a+b", QueryStringUtils.AppendOrUpdateQueryString("/news", "q", "a b"));
        Assert.Equal("?page=3", QueryStringUtils.AppendOrUpdateQueryString("/news", "page", "3", includeBaseUrl: false));
        Assert.Equal("?q=x&page=3", QueryStringUtils.AppendOrUpdateQueryString("/news?q=x", "page", "3", includeBaseUrl: false));
        // Updating a repeated key replaces all its values with one, kept ahead of q where the key
        // first stood, while a new key goes at the end.
        Assert.Equal("/news?tag=3&q=x", QueryStringUtils.AppendOrUpdateQueryString("/news?tag=a&tag=b&q=x", "tag", "3"));
    }

    [Fact]
    public void Query_strings_are_constructed_with_a_delimiter_and_without_empty_values()
    {
        var collection = new NameValueCollection { { "a", "1" }, { "a", "x y" }, { "b", "" }, { "c", " " } };

        Assert.Equal("a=1&a=x+y&b=&c=+", QueryStringUtils.ConstructQueryString(collection));
        // omitEmpty drops both the empty and the whitespace-only value; the default output keeps
        // them and encodes a space as +.
        Assert.Equal("a=1;a=x+y", QueryStringUtils.ConstructQueryString(collection, ";", omitEmpty: true));
        Assert.Equal("", QueryStringUtils.ConstructQueryString(new NameValueCollection()));
        // A null collection gives null rather than an empty string.
        Assert.Null(QueryStringUtils.ConstructQueryString(null!));
    }
}
