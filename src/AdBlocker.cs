/*
 * Decides whether a URL should be blocked by checking its host against a set of domain substrings
 * and the full URL against regex rules. The constructor seeds both collections with a few built-in
 * entries. LoadFilterListsAsync downloads two filter lists, and ParseFilterList adds their plain
 * "||domain^" entries to the shared domain set, so blocking only widens once loading finishes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public class AdBlocker
{
    private readonly HashSet<string> blockedDomains = new();
    private readonly List<Regex> regexRules = new();

    private static readonly string[] FilterUrls = new[] {
        "https://easylist.to/easylist/easylist.txt",
        "https://easylist.to/easylist/easyprivacy.txt"
    };

    public AdBlocker()
    {
        blockedDomains.UnionWith(new[] { "doubleclick.net", "googlesyndication.com", "adservice.google.com" });
        regexRules.Add(new Regex(@"\/ads?\/", RegexOptions.IgnoreCase | RegexOptions.Compiled));
        regexRules.Add(new Regex("banner", RegexOptions.IgnoreCase | RegexOptions.Compiled));
    }

    public bool ShouldBlock(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        try
        {
            var uri = new Uri(url);
            var host = uri.Host;
            foreach (var dom in blockedDomains)
            {
                // This is a substring test, so "a.doubleclick.net" matches "doubleclick.net".
                if (host.Contains(dom))
                    return true;
            }

            foreach (var rx in regexRules)
            {
                if (rx.IsMatch(url))
                    return true;
            }
        }
        catch
        {
            // A string that Uri cannot parse, such as a relative path, is not blocked.
            return false;
        }

        return false;
    }

    public async Task LoadFilterListsAsync()
    {
        using var client = new HttpClient();

        foreach (var listUrl in FilterUrls)
        {
            // A failed download or parse skips that list and continues with the next one.
            try
            {
                var content = await client.GetStringAsync(listUrl);
                ParseFilterList(content);
            }
            catch { }
        }
    }

    private void ParseFilterList(string content)
    {
        var lines = content.Split('\n');

        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (string.IsNullOrEmpty(line))
                continue;
                
            // Drops comments, headers, element-hiding rules and rules that carry options.
            if (line.StartsWith("!") || line.StartsWith("[") || line.Contains("##") || line.Contains("#@#") || line.Contains("$"))
                continue;

            if (!line.StartsWith("||"))
                continue;


            var domain = line.Substring(2);

            // For example, "||ads.example.com^" yields "ads.example.com"; without a caret, the
            // rest of the line is kept whole.
            int caret = domain.IndexOf('^');
            if (caret != -1)
                domain = domain.Substring(0, caret);

            if (!string.IsNullOrWhiteSpace(domain))
            {
                blockedDomains.Add(domain);
            }
        }
    }
}
