// Stand-in for Microsoft Office's Word interop (Microsoft.Office.Interop.Word), for running the
// add-in under Mono without Office. A document is the text of its file (a form feed ends the
// body; the parts after it are the header, the footer, then a floating shape each: a text box,
// or a picture where the part is empty); ranges are views on
// that text that move along when text before them is replaced; Find works on the range with
// Word's wildcard syntax; Save writes the text back. Word runs once per process, so every
// Application object sees the same open documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        static readonly Documents documents = new Documents();
        static readonly Template normal = new Template();
        static bool visible;
        internal static Document active;

        public Documents Documents => documents;
        public Template NormalTemplate => normal;
        public bool Visible { get { return visible; } set { visible = value; } }
        public CommandBars CommandBars { get; } = new CommandBars();
        public Document ActiveDocument => active ?? throw new InvalidOperationException("No document is open.");
    }

    public class ApplicationClass : Application { }

    public class Template
    {
        public bool Saved { get; set; } = true;
    }

    public class Documents : System.Collections.IEnumerable
    {
        readonly List<Document> docs = new List<Document>();
        public int Count => docs.Count;
        public Document this[int Index] => docs[Index - 1];
        public System.Collections.IEnumerator GetEnumerator() => docs.GetEnumerator();

        /// <summary>Opens the file (FileName) as the active document; ReadOnly keeps Save from writing it.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string path = Path.GetFullPath((string)FileName);
            Document d = new Document { FullName = path, ReadOnly = ReadOnly is bool r && r };
            d.Text = File.ReadAllText(path);
            d.ReadStories();
            d.Saved = true;
            docs.Add(d);
            Application.active = d;
            return d;
        }
    }

    public class _Document
    {
        internal string Text = "";
        internal readonly List<Range> ranges = new List<Range>();
        public string FullName { get; internal set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName);
        public bool ReadOnly { get; internal set; }
        public bool Saved { get; set; }
        public object CustomDocumentProperties { get; } = new DocumentProperties();

        Range body;
        public Range Content => new Range(this, body.Start, body.End);
        public List<Range> StoryRanges => new List<Range> { Content };
        // Text files have no subdocuments, fields or frames.
        public List<object> Subdocuments { get; } = new List<object>();
        public List<object> Fields { get; } = new List<object>();
        public List<object> Frames { get; } = new List<object>();
        public Shapes Shapes { get; } = new Shapes();
        public List<Section> Sections { get; } = new List<Section> { new Section() };

        public void Activate() { Application.active = (Document)this; }

        /// <summary>Splits the text at its form feeds into the body, header, footer and shapes.</summary>
        internal void ReadStories()
        {
            string[] parts = Text.Split('\f');
            int start = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                Range r = new Range(this, start, start + parts[i].Length);
                start = r.End + 1;
                if (i == 0) body = r;
                else if (i == 1) Sections[0].Headers.Add(new HeaderFooter { story = r });
                else if (i == 2) Sections[0].Footers.Add(new HeaderFooter { story = r });
                else Shapes.shapes.Add(new ShapeRange { TextFrame = new TextFrame { story = parts[i].Length > 0 ? r : null } });
            }
        }

        /// <summary>Writes the text to the file when it has changed since it was read or saved.</summary>
        public void Save()
        {
            if (Saved) return;
            if (ReadOnly) throw new IOException("The document is read-only: " + FullName);
            File.WriteAllText(FullName, Text);
            Saved = true;
        }

        internal void Replace(Range r, string value)
        {
            int oldEnd = r.End, delta = value.Length - (r.End - r.Start);
            Text = Text.Substring(0, r.Start) + value + Text.Substring(r.End);
            Saved = false;
            foreach (Range o in ranges)
            {
                if (o == r) continue;
                if (o.Start >= oldEnd) o.Start += delta;
                if (o.End >= oldEnd) o.End += delta;
            }
            r.End = r.Start + value.Length;
        }
    }

    public class Document : _Document { }

    public class Range
    {
        readonly _Document doc;
        public int Start { get; set; }
        public int End { get; set; }
        internal Range(_Document d, int start, int end) { doc = d; Start = start; End = end; d.ranges.Add(this); Find = new Find(this); }
        public Find Find { get; }
        public Range Duplicate => new Range(doc, Start, End);
        public string Text
        {
            get { return doc.Text.Substring(Start, End - Start); }
            set { doc.Replace(this, value ?? ""); }
        }
    }

    /// <summary>A search in its range; a hit narrows the range to the found text.</summary>
    public class Find
    {
        readonly Range range;
        internal Find(Range r) { range = r; }
        public bool Found { get; private set; }

        public bool Execute(object FindText, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null)
        {
            string text = (string)FindText;
            bool wild = MatchWildcards is bool w && w;
            string pattern = wild ? FromWildcards(text) : Regex.Escape(text);
            if (MatchWholeWord is bool ww && ww) pattern = @"\b" + pattern + @"\b";
            RegexOptions opt = wild || (MatchCase is bool c && c) ? RegexOptions.None : RegexOptions.IgnoreCase;
            Match m = new Regex(pattern, opt).Match(range.Text);
            Found = m.Success;
            if (Found)
            {
                int s = range.Start;
                range.Start = s + m.Index;
                range.End = s + m.Index + m.Length;
            }
            return Found;
        }

        /// <summary>Word's wildcards as a regular expression: \x literal, [..] set, {n,m} or {n;m} count, ? * @ &lt; &gt;.</summary>
        static string FromWildcards(string w)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < w.Length; i++)
            {
                char ch = w[i];
                if (ch == '\\' && i + 1 < w.Length) sb.Append(Regex.Escape(w[++i].ToString()));
                else if (ch == '[') { int e = i + 1; while (w[e] != ']') e += w[e] == '\\' ? 2 : 1; sb.Append(w, i, e - i + 1); i = e; }
                else if (ch == '{') { int e = w.IndexOf('}', i); sb.Append(w.Substring(i, e - i + 1).Replace(';', ',')); i = e; }
                else if (ch == '?') sb.Append('.');
                else if (ch == '*') sb.Append(".*?");
                else if (ch == '@') sb.Append('+');
                else if (ch == '<' || ch == '>') sb.Append(@"\b");
                else sb.Append(Regex.Escape(ch.ToString()));
            }
            return sb.ToString();
        }
    }

    public class Shapes
    {
        internal readonly List<ShapeRange> shapes = new List<ShapeRange>();
        public int Count => shapes.Count;
        public ShapeRange Range(ref object Index) => shapes[Convert.ToInt32(Index) - 1];
    }

    public class ShapeRange
    {
        public TextFrame TextFrame { get; set; }
    }

    /// <summary>A text box's frame, or a picture's, which has no text: reading its TextRange throws, as in Word.</summary>
    public class TextFrame
    {
        internal Range story;
        public int HasText => story == null ? 0 : -1;
        public Range TextRange => story?.Duplicate ?? throw new System.Runtime.InteropServices.COMException("This object does not support attached text.");
    }

    public class Section
    {
        public List<HeaderFooter> Headers { get; } = new List<HeaderFooter>();
        public List<HeaderFooter> Footers { get; } = new List<HeaderFooter>();
    }

    public class HeaderFooter
    {
        internal Range story;
        public Range Range => story.Duplicate;
    }
}
