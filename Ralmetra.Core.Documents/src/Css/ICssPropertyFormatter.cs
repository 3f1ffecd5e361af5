using System.Text;

namespace Ralmetra.Core.Documents.Css
{
    /// <summary>
    /// 	CSS Rule formatter. Used to differentiate property prefixes (for xml:space or css parsing)
    /// </summary>
    public interface ICssPropertyFormatter
    {
        /// <summary>
        /// CssRule.ToString calls these in order: the name once, each property, then the end.
        /// </summary>
        void AppendRuleName(StringBuilder sb, string name);
        void AppendRule(StringBuilder sb, string name, string value);
        void AppendRuleEnd(StringBuilder sb);
    }
}
