// Part of the stand-in IDE (stubs/Ide), which stands in for Visual Studio: a document's text as
// EnvDTE.TextDocument, and the code model of a file of the solution.
using EnvDTE;

namespace CalteBex.Ide
{
    public class TextDocumentImpl
    {
        readonly EditorDocument m_document;

        public TextDocumentImpl(EditorDocument document)
        {
            m_document = document;
        }

        public Document Parent { get { return m_document.Document; } }
    }
}
