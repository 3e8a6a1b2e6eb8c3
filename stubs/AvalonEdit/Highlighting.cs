// AvalonEdit の代役: ICSharpCode.AvalonEdit.Highlighting。XSHD を読んで名前を持つ定義を返す（色分けはしない）。
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public sealed class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();

        private HighlightingManager()
        {
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private static readonly XName Root = XName.Get("SyntaxDefinition", "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008");

        // XSHD（2008年形式）でなければ XmlException
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            XElement root = XDocument.Load(reader).Root;
            if (root.Name != Root)
                throw new XmlException("XSHD ではありません: " + root.Name);
            // The resolver is ignored here, whereas AvalonEdit's loader uses it to resolve
            // references to other definitions.
            return new XshdHighlightingDefinition((string)root.Attribute("name"));
        }

        private sealed record XshdHighlightingDefinition(string Name) : IHighlightingDefinition;
    }
}
