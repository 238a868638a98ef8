/*
 * Mail helpers: filling {{key}} placeholders in a template, rewriting root-relative image and link
 * targets as absolute ones, and checking addresses with MimeKit's strict parser.
 * ReplacePlaceholders and AddAbsolutePaths both return null for null input.
 */
using System.Net.Mail;
using System.Text;
using HtmlAgilityPack;
using MailKit;
using MimeKit;
using PreMailer.Net;

namespace Application.Common.Helpers;

public static class MailUtils
{
    public static string ReplacePlaceholders(string templateString, Dictionary<string, string> messageVariables, bool isRaw = true)
    {
        if (templateString == null)
        {
            return null;
        }

        var sb = new StringBuilder(templateString);

        // Each key is replaced everywhere it appears. Keys with no matching placeholder are
        // ignored, and placeholders with no matching key stay in the text. With isRaw false,
        // values are HTML-encoded first, so "a<b" is inserted as "a&lt;b".
        foreach (var (key, rawValue) in messageVariables)
        {
            var value = rawValue;

            if (!isRaw)
            {
                value = System.Web.HttpUtility.HtmlEncode(value);
            }

            sb.Replace("{{" + key + "}}", value);
        }

        return sb.ToString();
    }

    public static string AddAbsolutePaths(string html, string baseUrl)
    {
        if (html == null)
        {
            return null;
        }

        var htmlDoc = new HtmlDocument();

        htmlDoc.LoadHtml(html);

        if (htmlDoc.DocumentNode.SelectNodes("//img[@src]") != null)
        {
            foreach (var img in htmlDoc.DocumentNode.SelectNodes("//img[@src]"))
            {
                var src = img.Attributes["src"];

                // Only root-relative targets are prefixed; protocol-relative "//..." targets and
                // already-absolute or page-relative ones are left alone. A baseUrl with no
                // trailing slash, as GetBaseUrl produces, plus "/img/a.png" gives a single slash
                // between the two parts.
                if (src.Value.StartsWith("/") && !src.Value.StartsWith("//"))
                {
                    src.Value = baseUrl + src.Value;
                }
            }
        }

        if (htmlDoc.DocumentNode.SelectNodes("//a[@href]") != null)
        {
            foreach (var anchor in htmlDoc.DocumentNode.SelectNodes("//a[@href]"))
            {
                var href = anchor.Attributes["href"];

                if (href.Value.StartsWith("/") && !href.Value.StartsWith("//"))
                {
                    href.Value = baseUrl + href.Value;
                }
            }
        }

        return htmlDoc.DocumentNode.InnerHtml;
    }

    public static bool IsValidEmailAddress(string nameAddr)
    {
        var parserOptions = new ParserOptions()
        {
            AddressParserComplianceMode = RfcComplianceMode.Strict,
            AllowAddressesWithoutDomain = false
        };

        if (!MailboxAddress.TryParse(parserOptions, nameAddr, out var mailboxAddress))
        {
            return false;
        }

        // The 254 and 64 limits are the SMTP size caps on a whole address and on the part before
        // the '@'.
        if (mailboxAddress.Address.Length > 254)
        {
            return false;
        }

        // Index 0 of the split is the text before the first '@'.
        if (mailboxAddress.Address.Split('@')[0].Length > 64)
        {
            return false;
        }

        return true;
    }

    public static bool TryParseMailboxAddress(string nameAddr, out MailboxAddress mailboxAddress)
    {
        mailboxAddress = null;

        // Unlike IsValidEmailAddress, this rejects null or blank input up front and applies no
        // length limits.
        if (string.IsNullOrWhiteSpace(nameAddr))
        {
            return false;
        }

        var parserOptions = new ParserOptions()
        {
            AddressParserComplianceMode = RfcComplianceMode.Strict,
            AllowAddressesWithoutDomain = false
        };

        return MailboxAddress.TryParse(parserOptions, nameAddr, out mailboxAddress);
    }
}
