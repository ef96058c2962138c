// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: a document's text as
// EnvDTE.TextDocument, and the code model of a file of the solution (ProjectItem.FileCodeModel):
// its language by extension, the namespaces and classes found in its text (C#, VB, C++), and the
// text points and edit points that read and change that text in the file's editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EnvDTE;

namespace CalteBex.Ide
{
    /// <summary>
    /// ProjectItem.FileCodeModel builds a new FileCodeModelImpl on each read, and its CodeElements,
    /// each element's Kind, Name and Members, and GetEndPoint all parse the editor's current text
    /// again. An element therefore holds only its index in that parse, so an edit that adds a
    /// namespace or class above it changes which span the index names. End points become
    /// EditPointImpl objects holding a character offset in the same editor. LineUp, Insert and
    /// SmartFormat move that offset, and Line and LineCharOffset turn it into a 1-based line and
    /// column through the view's Lines.
    /// </summary>
    public class TextDocumentImpl
    {
        readonly EditorDocument m_document;

        public TextDocumentImpl(EditorDocument document)
        {
            m_document = document;
        }

        /// <summary>
        /// Parent is the only member this stub gives; EnvDTE's TextDocument also has StartPoint,
        /// EndPoint, Selection and other members.
        /// </summary>
        public Document Parent { get { return m_document.Document; } }
    }

    public partial class ProjectImpl
    {
        internal IdeForm Ide { get { return m_ide; } }
    }

    public partial class ProjectItemImpl
    {
        /// <summary>The code model of a C#, VB or C++ file of a project; null for any other item.</summary>
        public FileCodeModel FileCodeModel
        {
            get
            {
                string language = FileCodeModelImpl.LanguageOf(FullPath);
                if (language == null || Project == null)
                    return null;
                return ComProxy.Wrap<FileCodeModel>(new FileCodeModelImpl(Project.Ide, FullPath, language));
            }
        }
    }

    /// <summary>
    /// A file's code model. Its elements are found again in the current text at each call, as Visual
    /// Studio's code model follows the edits of the buffer: an element is known by its place in the file.
    /// </summary>
    public class FileCodeModelImpl
    {
        readonly IdeForm m_ide;
        readonly string m_path;

        public FileCodeModelImpl(IdeForm ide, string path, string language)
        {
            m_ide = ide;
            m_path = path;
            Language = language;
        }

        public static string LanguageOf(string path)
        {
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".cs": return CodeModelLanguageConstants.vsCMLanguageCSharp;
                case ".vb": return CodeModelLanguageConstants.vsCMLanguageVB;
                case ".c": case ".cpp": case ".cxx": case ".cc": case ".h": case ".hpp": return CodeModelLanguageConstants.vsCMLanguageVC;
                default: return null;
            }
        }

        public string Language { get; private set; }

        /// <summary>
        /// Only top-level namespaces and classes are found here; Visual Studio's code model also
        /// returns other elements, such as interfaces, structs, enums and delegates.
        /// </summary>
        public CodeElements CodeElements { get { return CodeElementsImpl.Of(this, Parse().Where(s => s.Parent == null)); } }

        /// <summary>The editor of the file, opened when it is not open yet.</summary>
        internal EditorDocument Document
        {
            get
            {
                return m_ide.Documents.FirstOrDefault(d => string.Equals(d.FullName, Path.GetFullPath(m_path), StringComparison.OrdinalIgnoreCase))
                    ?? m_ide.OpenDocument(m_path);
            }
        }

        internal List<CodeSpan> Parse()
        {
            string text = m_ide.Ui(() => Document.Editor.Text);
            return Language == CodeModelLanguageConstants.vsCMLanguageVB ? CodeParser.ParseVB(text) : CodeParser.ParseBraces(text);
        }
    }

    /// <summary>A namespace or class found in a file's text: where it and its body begin and end.</summary>
    public class CodeSpan
    {
        public vsCMElement Kind;
        public string Name;
        public int Index;          // place in the file, in order of appearance
        public int BodyStart, BodyEnd, End;
        public CodeSpan Parent;
    }

    public class CodeElementsImpl : IEnumerable
    {
        readonly List<object> m_elements;

        CodeElementsImpl(List<object> elements)
        {
            m_elements = elements;
        }

        public static CodeElements Of(FileCodeModelImpl model, IEnumerable<CodeSpan> spans)
        {
            return ComProxy.Wrap<CodeElements>(new CodeElementsImpl(spans.Select(s => CodeElementImpl.Wrap(model, s)).ToList()));
        }

        public int Count { get { return m_elements.Count; } }
        /// <summary>
        /// Only a 1-based number works here: a name, which EnvDTE's CodeElements.Item also takes,
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public CodeElement Item(object index) { return (CodeElement)m_elements[Convert.ToInt32(index) - 1]; }
        public IEnumerator GetEnumerator() { return m_elements.GetEnumerator(); }
    }

    /// <summary>A namespace (CodeNamespace) or class (CodeClass, CodeType) of a file's code model.</summary>
    public class CodeElementImpl
    {
        readonly FileCodeModelImpl m_model;
        readonly int m_index;

        CodeElementImpl(FileCodeModelImpl model, int index)
        {
            m_model = model;
            m_index = index;
        }

        public static object Wrap(FileCodeModelImpl model, CodeSpan span)
        {
            var element = new CodeElementImpl(model, span.Index);
            if (span.Kind == vsCMElement.vsCMElementNamespace)
                return ComProxy.Wrap<CodeElement>(element, typeof(CodeNamespace));
            return ComProxy.Wrap<CodeElement>(element, typeof(CodeClass), typeof(CodeType));
        }

        CodeSpan Span { get { return m_model.Parse()[m_index]; } }

        public vsCMElement Kind { get { return Span.Kind; } }
        public string Name { get { return Span.Name; } }
        public bool IsCodeType { get { return Kind == vsCMElement.vsCMElementClass; } }

        public CodeElements Members
        {
            get
            {
                List<CodeSpan> spans = m_model.Parse();
                // Members here are only the nested namespaces and classes; in Visual Studio they
                // also include methods, properties, fields and the other members.
                return CodeElementsImpl.Of(m_model, spans.Where(s => s.Parent == spans[m_index]));
            }
        }

        /// <summary>The end of the body: just before the closing brace (C#, C++) or at the start of the End line (VB).</summary>
        public TextPoint GetEndPoint(vsCMPart Part)
        {
            CodeSpan span = Span;
            if (Part == vsCMPart.vsCMPartBody)
                return ComProxy.Wrap<TextPoint>(new EditPointImpl(m_model.Document, span.BodyEnd));
            if (Part == vsCMPart.vsCMPartWhole || Part == vsCMPart.vsCMPartWholeWithAttributes)
                return ComProxy.Wrap<TextPoint>(new EditPointImpl(m_model.Document, span.End));
            throw new ArgumentException("Part " + Part + " is not available here.");
        }
    }

    /// <summary>A place in a document's text (TextPoint, EditPoint): a character index of its editor.</summary>
    public class EditPointImpl
    {
        readonly EditorDocument m_document;
        int m_offset;

        public EditPointImpl(EditorDocument document, int offset)
        {
            m_document = document;
            m_offset = offset;
        }

        TextLinesImpl Lines { get { return m_document.View.Lines; } }

        int LineIndex
        {
            get
            {
                int line = 0, column = 0;
                m_document.Ide.Ui(() => Lines.LineColumn(m_offset, out line, out column));
                return line;
            }
        }

        public int Line { get { return LineIndex + 1; } }

        public int LineCharOffset
        {
            get
            {
                int line = 0, column = 0;
                m_document.Ide.Ui(() => Lines.LineColumn(m_offset, out line, out column));
                return column + 1;
            }
        }

        public EditPoint CreateEditPoint()
        {
            return ComProxy.Wrap<EditPoint>(new EditPointImpl(m_document, m_offset), typeof(TextPoint));
        }

        public void LineUp(int Count)
        {
            m_offset = Lines.Position(Math.Max(0, LineIndex - Count), LineCharOffset - 1);
        }

        /// <summary>Inserts the text here; the point moves past it.</summary>
        public void Insert(string Text)
        {
            string text = Text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            Lines.Replace(m_offset, m_offset, text);
            m_offset += text.Length;
        }

        /// <summary>Indents the lines from this point's to the other point's as the language's editor does.</summary>
        public void SmartFormat(TextPoint Point)
        {
            var other = (EditPointImpl)ComProxy.Unwrap(Point);
            int first = Math.Min(LineIndex, other.LineIndex), last = Math.Max(LineIndex, other.LineIndex);
            // Visual Studio formats through the language's editor and the user's tab settings;
            // this stub rewrites the whole editor text with counted depths, four spaces a level or
            // one tab for C++.
            m_document.Ide.Ui(() =>
            {
                string[] lines = m_document.Editor.Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
                bool vb = FileCodeModelImpl.LanguageOf(m_document.FullName) == CodeModelLanguageConstants.vsCMLanguageVB;
                int[] depths = vb ? CodeParser.DepthsVB(lines) : CodeParser.DepthsBraces(lines);
                string unit = FileCodeModelImpl.LanguageOf(m_document.FullName) == CodeModelLanguageConstants.vsCMLanguageVC ? "\t" : "    ";
                for (int i = first; i <= last && i < lines.Length; i++)
                {
                    string code = lines[i].Trim();
                    lines[i] = code.Length == 0 ? "" : string.Concat(Enumerable.Repeat(unit, Math.Max(0, depths[i]))) + code;
                }
                int keep = m_offset - Lines.Position(LineIndex, 0);
                int line = LineIndex;
                m_document.Editor.Text = string.Join("\r\n", lines);
                m_offset = Lines.Position(line, keep);
            });
        }

        /// <summary>Shows the place in its editor with the caret on it.</summary>
        public bool TryToShow(vsPaneShowHow How, object PointOrCount)
        {
            // How and PointOrCount are ignored and the result is always true; Visual Studio uses
            // How to place the point in the window.
            m_document.Show();
            m_document.Ide.Ui(() =>
            {
                m_document.Editor.Select(Math.Min(m_offset, m_document.Editor.TextLength), 0);
                m_document.Editor.ScrollToCaret();
            });
            return true;
        }
    }

    /// <summary>Finds namespaces and classes in source text, and the indentation depth of its lines.</summary>
    public static class CodeParser
    {
        static readonly Regex QualifiedName = new Regex(@"\G\s*([A-Za-z_]\w*(?:\s*(?:\.|::)\s*[A-Za-z_]\w*)*)");

        /// <summary>C# and C++: namespaces and classes by their braces; comments, strings and directives skipped.</summary>
        public static List<CodeSpan> ParseBraces(string text)
        {
            var spans = new List<CodeSpan>();
            var open = new Stack<CodeSpan>();         // one entry per open brace: its element, or null
            CodeSpan pending = null;
            string lastWord = null;
            char lastToken = ' ';
            Scan(text, (i, token) =>
            {
                if (char.IsLetter(token[0]) || token[0] == '_')
                {
                    // Only namespace and class start an element, so a struct, interface or enum,
                    // which Visual Studio's code model reports, is not found.
                    if (pending == null && (token == "namespace" || (token == "class" && lastWord != "enum" && lastToken != '<' && lastToken != ',')))
                    {
                        Match name = QualifiedName.Match(text, i + token.Length);
                        if (name.Success)
                            pending = new CodeSpan { Kind = token == "class" ? vsCMElement.vsCMElementClass : vsCMElement.vsCMElementNamespace, Name = Regex.Replace(name.Groups[1].Value, @"\s+", "").Replace("::", ".") };
                    }
                    lastWord = token;
                    lastToken = 'w';
                    return;
                }
                if (token == "{")
                {
                    if (pending != null)
                    {
                        pending.BodyStart = i + 1;
                        pending.Parent = open.FirstOrDefault(s => s != null);
                        pending.Index = spans.Count;
                        spans.Add(pending);
                    }
                    open.Push(pending);
                    pending = null;
                }
                else if (token == "}")
                {
                    CodeSpan closed = open.Count > 0 ? open.Pop() : null;
                    if (closed != null)
                    {
                        closed.BodyEnd = i;
                        closed.End = i + 1;
                    }
                    pending = null;
                }
                else if (";()*&=".Contains(token) && !(token == "(" && lastWord == "new") && !(token == ")" && lastToken == '('))
                    pending = null;         // a declaration or parameter of the class type, not the class

                lastWord = null;
                lastToken = token[0];
            });
            return spans;
        }

        /// <summary>Calls back for each word and each other character outside comments, strings and preprocessor lines.</summary>
        static void Scan(string text, Action<int, string> token)
        {
            int n = text.Length;
            for (int i = 0; i < n; )
            {
                char c = text[i];
                char next = i + 1 < n ? text[i + 1] : '\0';
                if (c == '/' && next == '/')
                    i = LineEnd(text, i);
                else if (c == '/' && next == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                }
                else if (c == '#' && AtLineStart(text, i))
                    i = LineEnd(text, i);
                else if (c == '"' || c == '\'')
                {
                    bool verbatim = c == '"' && i > 0 && text[i - 1] == '@';
                    int j = i + 1;
                    while (j < n && text[j] != c && text[j] != '\n')
                        j += !verbatim && text[j] == '\\' ? 2 : 1;
                    if (verbatim)
                        while (j + 1 < n && text[j + 1] == '"')
                            j = text.IndexOf('"', j + 2) < 0 ? n : text.IndexOf('"', j + 2);
                    i = j + 1;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int j = i;
                    while (j < n && (char.IsLetterOrDigit(text[j]) || text[j] == '_'))
                        j++;
                    token(i, text.Substring(i, j - i));
                    i = j;
                }
                else
                {
                    if (!char.IsWhiteSpace(c))
                        token(i, c.ToString());
                    i++;
                }
            }
        }

        static bool AtLineStart(string text, int i)
        {
            int j = i - 1;
            while (j >= 0 && (text[j] == ' ' || text[j] == '\t'))
                j--;
            return j < 0 || text[j] == '\n';
        }

        static int LineEnd(string text, int i)
        {
            int end = text.IndexOf('\n', i);
            return end < 0 ? text.Length : end;
        }

        static readonly Regex VbClass = new Regex(@"^(?:(?:Public|Private|Friend|Protected|Partial|MustInherit|NotInheritable|Shadows)\s+)*Class\s+([A-Za-z_]\w*)", RegexOptions.IgnoreCase);
        static readonly Regex VbNamespace = new Regex(@"^Namespace\s+([\w.]+)", RegexOptions.IgnoreCase);
        static readonly Regex VbEnd = new Regex(@"^End\s+(Class|Namespace)\b", RegexOptions.IgnoreCase);

        /// <summary>VB: Namespace and Class blocks by their End lines.</summary>
        public static List<CodeSpan> ParseVB(string text)
        {
            var spans = new List<CodeSpan>();
            var open = new Stack<CodeSpan>();
            int start = 0;
            // Only Namespace and Class lines open an element; Module, Structure and Interface
            // blocks, which Visual Studio reports for VB, are not found.
            foreach (string line in text.Split('\n'))
            {
                int next = start + line.Length + 1;
                string code = VbCode(line);
                Match m;
                if ((m = VbClass.Match(code)).Success || (m = VbNamespace.Match(code)).Success)
                {
                    var span = new CodeSpan
                    {
                        Kind = m.Value.TrimStart().StartsWith("Namespace", StringComparison.OrdinalIgnoreCase) ? vsCMElement.vsCMElementNamespace : vsCMElement.vsCMElementClass,
                        Name = m.Groups[1].Value,
                        BodyStart = Math.Min(next, text.Length),
                        Parent = open.Count > 0 ? open.Peek() : null,
                        Index = spans.Count,
                    };
                    spans.Add(span);
                    open.Push(span);
                }
                else if (VbEnd.IsMatch(code) && open.Count > 0)
                {
                    CodeSpan closed = open.Pop();
                    closed.BodyEnd = start;
                    closed.End = start + line.TrimEnd('\r').Length;
                }
                start = next;
            }
            return spans;
        }

        /// <summary>A VB line without its comment and outer blanks.</summary>
        static string VbCode(string line)
        {
            bool inString = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    inString = !inString;
                else if (line[i] == '\'' && !inString)
                    return line.Substring(0, i).Trim();
            }
            string code = line.Trim();
            return Regex.IsMatch(code, @"^REM\b", RegexOptions.IgnoreCase) ? "" : code;
        }

        /// <summary>C# and C++: each line's depth of open braces; a closing brace or an access label goes one back.</summary>
        public static int[] DepthsBraces(string[] lines)
        {
            string text = string.Join("\n", lines);
            var lineStarts = new List<int> { 0 };
            for (int i = 0; i < text.Length; i++)
                if (text[i] == '\n')
                    lineStarts.Add(i + 1);
            var delta = new int[text.Length + 1];
            Scan(text, (i, token) =>
            {
                if (token == "{") delta[i]++;
                else if (token == "}") delta[i]--;
            });
            var depths = new int[lines.Length];
            int depth = 0, pos = 0;
            for (int l = 0; l < lines.Length; l++)
            {
                for (; pos < lineStarts[l]; pos++)
                    depth += delta[pos];
                string code = lines[l].Trim();
                bool back = code.StartsWith("}") || Regex.IsMatch(code, @"^(public|private|protected|internal)\s*:(?!:)");
                depths[l] = depth - (back ? 1 : 0);
            }
            return depths;
        }

        static readonly Regex VbModifiers = new Regex(@"^(?:(?:Public|Private|Friend|Protected|Partial|MustInherit|NotInheritable|Shadows|Shared|Overrides|Overridable|Overloads|NotOverridable|ReadOnly|WriteOnly|Default|Static|Async|Iterator|Widening|Narrowing)\s+)*", RegexOptions.IgnoreCase);
        static readonly Regex VbOpen = new Regex(@"^(Namespace|Class|Module|Structure|Interface|Enum|Sub|Function|Operator|Get|Set|AddHandler|RemoveHandler|RaiseEvent|For|Do|While|Try|Using|With|SyncLock)\b|^If\b.*\bThen$", RegexOptions.IgnoreCase);
        static readonly Regex VbClose = new Regex(@"^(End\s+\w+|Next|Loop|Wend)\b", RegexOptions.IgnoreCase);
        static readonly Regex VbMiddle = new Regex(@"^(Else|ElseIf|Catch|Finally|Case)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// VB: each line's depth of open blocks. End, Next and Loop close one; Else, Catch and Case sit
        /// one back; Select Case opens two (its Case lines and their statements); members of an
        /// interface, MustOverride ones and a Property without Get or Set open none.
        /// </summary>
        public static int[] DepthsVB(string[] lines)
        {
            var depths = new int[lines.Length];
            var blocks = new Stack<KeyValuePair<string, int>>();
            int depth = 0;
            for (int l = 0; l < lines.Length; l++)
            {
                string code = VbCode(lines[l]);
                string bare = VbModifiers.Replace(code, "");
                if (VbClose.IsMatch(bare))
                {
                    if (blocks.Count > 0)
                        depth -= blocks.Pop().Value;
                    depths[l] = depth;
                    continue;
                }
                depths[l] = VbMiddle.IsMatch(bare) ? depth - 1 : depth;
                string word = bare.Split(' ', '(')[0].ToLowerInvariant();
                int opens = 0;
                if (Regex.IsMatch(bare, @"^Select\s+Case\b", RegexOptions.IgnoreCase))
                    opens = 2;
                else if (word == "property")
                {
                    string following = lines.Skip(l + 1).Select(VbCode).FirstOrDefault(c => c.Length > 0) ?? "";
                    opens = Regex.IsMatch(VbModifiers.Replace(following, ""), @"^(Get|Set)\b", RegexOptions.IgnoreCase) ? 1 : 0;
                }
                else if (VbOpen.IsMatch(bare) && !Regex.IsMatch(code, @"\bMustOverride\b", RegexOptions.IgnoreCase)
                    && !(blocks.Count > 0 && blocks.Peek().Key == "interface" && word != "interface"))
                    opens = 1;
                if (opens > 0)
                {
                    blocks.Push(new KeyValuePair<string, int>(word, opens));
                    depth += opens;
                }
            }
            return depths;
        }
    }
}
