/*
 * xUnit checks for DocumentConverter's conversions between text, HTML and RTF and its format
 * detection, the JSON form of a model's CustomFields, and ApiReleaseDate's constant and client-id
 * lookup.
 */
using System;
using Act.SDK.Mapping.Converters;
using Newtonsoft.Json;
using Xunit;

namespace Act.SDK.Mapping.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void ConvertsNoteTextBetweenFormats()
        {
            // The expected RTF escapes the braces and the backslash each with a backslash, turns
            // the newline into \par, and wraps everything in the {\rtf1\ansi ...} group.
            Assert.Equal(@"{\rtf1\ansi a\{b\}\\\par c}", DocumentConverter.Convert(DetailFormats.text, DetailFormats.rtf, "a{b}\\\nc"));
            Assert.Equal("a &amp; b<br />c", DocumentConverter.Convert(DetailFormats.text, DetailFormats.html, "a & b\nc"));
            // Each closing </p> becomes a newline, tags are dropped and &amp; is decoded; the
            // second paragraph's newline is trimmed away at the end.
            Assert.Equal("Fish & chips\nPeas", DocumentConverter.Convert(DetailFormats.html, DetailFormats.text, "<p>Fish &amp; chips</p><p>Peas</p>"));
            // HTML reaches RTF through plain text, so the bold is lost and the decoded & needs no
            // escaping.
            Assert.Equal(@"{\rtf1\ansi Fish & chips}", DocumentConverter.Convert(DetailFormats.html, DetailFormats.rtf, "<b>Fish</b> &amp; chips"));

            const string rtf = @"{\rtf1\ansi Hello {\b bold}\par World}";
            // The {\b bold} group flattens into the text, and \par becomes a newline.
            Assert.Equal("Hello bold\nWorld", DocumentConverter.Convert(DetailFormats.rtf, DetailFormats.text, rtf));
            var html = DocumentConverter.Convert(DetailFormats.rtf, DetailFormats.html, rtf);
            Assert.Contains("<strong>bold</strong>", html);
            // HTML produced from RTF must reduce to the same text as the RTF itself.
            Assert.Equal("Hello bold\nWorld", DocumentConverter.Convert(DetailFormats.html, DetailFormats.text, html));

            // When the source and target formats are the same, the input is expected back
            // unchanged.
            Assert.Equal("same", DocumentConverter.Convert(DetailFormats.html, DetailFormats.html, "same"));
        }

        [Fact]
        public void DetectsContentFormat()
        {
            // Leading whitespace does not hide RTF.
            Assert.True(DocumentConverter.IsRichText("  {\\rtf1 x}"));
            Assert.Equal(DetailFormats.rtf, DocumentConverter.ContentFormat("{\\rtf1 x}", DetailFormats.text));
            // Non-empty content that is not RTF is expected to report html even without tags,
            // while the empty string falls back to the given default.
            Assert.Equal(DetailFormats.html, DocumentConverter.ContentFormat("plain words", DetailFormats.text));
            Assert.Equal(DetailFormats.text, DocumentConverter.ContentFormat("", DetailFormats.text));
        }

        [Fact]
        public void CustomFieldsRoundTripThroughJson()
        {
            var when = new DateTime(2020, 1, 5, 14, 30, 0);
            var model = new ContactModel();
            model.CustomFields.Add("when", when);
            model.CustomFields.Add("vip", true);
            model.CustomFields.Add("visits", 3);

            string json = JsonConvert.SerializeObject(model);

            // The offset is computed at run time, so the expected local-time string holds in any
            // time zone.
            string offset = new DateTimeOffset(DateTime.SpecifyKind(when, DateTimeKind.Local)).ToString("zzz");
            // The int 3 is expected as the string "3", while the bool stays a JSON true.
            Assert.Contains("\"CustomFields\":{\"when\":\"2020-01-05T14:30:00" + offset + "\",\"vip\":true,\"visits\":\"3\"}", json);

            var read = JsonConvert.DeserializeObject<ContactModel>(json);
            // The keys were added in lower case, but reading them with other casing still works,
            // and the number comes back as a string.
            Assert.Equal("3", read.CustomFields["VISITS"]);
            Assert.Equal(true, read.CustomFields["Vip"]);
        }

        [Fact]
        public void ReleaseDateAndClientIds()
        {
            Assert.Equal(949881600L, ApiReleaseDate.APIReleaseDate);
            Assert.Equal("YOUR_OUTLOOK_CLIENT_ID", ApiReleaseDate.ClientId("OUTLK"));
            Assert.Equal("YOUR_NEXUS_CLIENT_ID", ApiReleaseDate.ClientId("NEXUS"));
            Assert.Equal("YOUR_COMPANION_CLIENT_ID", ApiReleaseDate.ClientId("COMPANION"));
            // An unknown key, like no key at all, falls back to COMPANION's id.
            Assert.Equal("YOUR_COMPANION_CLIENT_ID", ApiReleaseDate.ClientId("OTHER"));
            Assert.Equal("YOUR_COMPANION_CLIENT_ID", ApiReleaseDate.ClientId());
        }
    }
}
