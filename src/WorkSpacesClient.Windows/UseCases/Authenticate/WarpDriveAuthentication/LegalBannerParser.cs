/*
 * Turns banner text that contains HTML anchor tags into WPF inlines on a TextBlock. Text between
 * anchors is added as plain runs, and each anchor becomes a Hyperlink whose target comes from its
 * href and whose label is the anchor with its tags stripped. Clicks go to
 * WindowsDevice.ExecuteUrl, and an href that cannot form a Uri leaves only the label as plain
 * text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.WindowsCommon.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;

public class LegalBannerParser
{
    // <a xml:lang="en-US" href="https://something.example">HyperLink Content</a>
    private const string matchPattern = @"(<a.*?>.*?</a>)";
    /// <summary>
    /// Matches only double-quoted href values and is case-sensitive, so any other form makes
    /// GetHref return an empty string.
    /// </summary>
    private const string Hrefpattern = @"href=\""(.*?)\""";
    private const string LinkItemPattern = @"\s*<.*?>\s*";

    /// <summary>
    /// Appends to the TextBlock's existing inlines without clearing them, then returns the same
    /// instance.
    /// </summary>
    public TextBlock ParseAndReplace(string text, TextBlock tb)
    {
        var lastIndex = 0;

        // Without Singleline, an anchor that spans a line break does not match and stays in the
        // output as literal markup.
        var r = new Regex(matchPattern, RegexOptions.IgnoreCase);
        var m = r.Match(text);
        var originalLinkTextWithMarkup = string.Empty;

        while (m.Success)
        {
            // Adds the text from the previous anchor's end up to this one; for "See <a
            // href="x.example">terms</a> now" the first match is at index 4, so "See " is added.
            tb.Inlines.Add(text.Substring(lastIndex, m.Index - lastIndex));

            originalLinkTextWithMarkup = m.Groups[1].Value;
            var hrefText = GetHref(originalLinkTextWithMarkup);

            var linkItemText = GetLinkItem(originalLinkTextWithMarkup);
            try
            {
                // No need to double-check "https". The resulting aoint
                // being empty means that the uri is invalid
                if (hrefText != null && !hrefText.Trim().ToLowerInvariant().StartsWith("http"))
                {
                    hrefText = "http://" + hrefText;
                }
                var hyperLink = new Hyperlink { NavigateUri = new Uri(hrefText) };
                hyperLink.Inlines.Add(linkItemText);
                hyperLink.RequestNavigate += Hyperlink_RequestNavigate;
                tb.Inlines.Add(hyperLink);
            }
            catch (UriFormatException)
            {
                // Just add the link as text, rather than a hyperlink
                tb.Inlines.Add(linkItemText);
            }
            
            // Continuing the example, the 29-character anchor at index 4 sets lastIndex to 33,
            // where " now" begins.
            lastIndex = m.Index + originalLinkTextWithMarkup.Length;
            m = m.NextMatch();
        }

        tb.Inlines.Add(text.Substring(lastIndex));  //Add the remaining text in the textblock

        return tb;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        WindowsDevice.ExecuteUrl(e.Uri.ToString());
    }

    private string GetLinkItem(string linkText)
    {
        // Removes every tag along with the whitespace around it, so "<a href="x"> terms </a>"
        // yields "terms".
        return Regex.Replace(linkText, LinkItemPattern, "", RegexOptions.Singleline);
    }

    public string GetHref(string linkText)
    {
        string link = string.Empty;
        var r = Regex.Match(linkText, Hrefpattern, RegexOptions.Singleline);
        if (r.Success)
        {
            link = r.Groups[1].Value;
        }

        return link;
    }
}
