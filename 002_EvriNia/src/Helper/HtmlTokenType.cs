/*
 * Token kinds for tag boundaries, names, atoms, text, comments and an EOF marker.
 */
namespace EvriNia.Helper
{
    enum HtmlTokenType
    {
        OpeningTagStart, ClosingTagStart, TagEnd, EmptyTagEnd, EqualSign, Name, Atom, Text, Comment, EOF
    };
}
