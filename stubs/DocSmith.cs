// Stand-in for the host CRM framework's document utilities: converts note text between RTF,
// HTML and plain text, whichever of the three it is given. RTF is read by the RtfPipe package.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RtfPipe;

namespace Act.Shared.Utilities
{
    public static class DocSmith
    {
        private static readonly Regex htmlTag = new Regex(@"</?[a-zA-Z][^>]*>");
        private static readonly Regex lineEnd = new Regex(@"<br\s*/?>|</p>|</div>", RegexOptions.IgnoreCase);
        private static readonly Regex anyTag = new Regex("<[^>]*>");

        public static string ConvertToRtf(string content)
        {
            if (IsRtf(content))
                return content;
            var rtf = new StringBuilder(@"{\rtf1\ansi ");
            foreach (char c in ConvertToPlainText(content).Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\n')
                    rtf.Append(@"\par ");
                else if (c > 127)
                    rtf.Append(@"\u").Append((short)c).Append('?');
                else
                    rtf.Append(c);
            }
            return rtf.Append('}').ToString();
        }

        public static string ConvertToHTML(string content)
        {
            if (IsRtf(content))
                return Rtf.ToHtml(content);
            if (htmlTag.IsMatch(content))
                return content;
            return WebUtility.HtmlEncode(content).Replace("\r\n", "\n").Replace("\n", "<br />");
        }

        public static string ConvertToPlainText(string content)
        {
            if (IsRtf(content))
                content = Rtf.ToHtml(content);
            else if (!htmlTag.IsMatch(content))
                return content;
            return WebUtility.HtmlDecode(anyTag.Replace(lineEnd.Replace(content, "\n"), string.Empty)).Trim();
        }

        private static bool IsRtf(string content)
        {
            return content.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
        }
    }
}
