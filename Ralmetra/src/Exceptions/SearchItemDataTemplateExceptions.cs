namespace Ralmetra.Exceptions
{
    /// <summary>
    /// A search list was asked for the template of a null row (for the error report).
    /// </summary>
    public class SearchItemDataTemplateException : Exception
    {
        public SearchItemDataTemplateException()
            : base("A search list row is null.")
        {
        }
    }

    /// <summary>
    /// A search list row is of a type that no template is chosen for (for the error report).
    /// </summary>
    public class SearchItemDataTemplateUnknownTypeException : Exception
    {
        public SearchItemDataTemplateUnknownTypeException(object item)
            : base($"No search list template for {item.GetType().FullName}.")
        {
        }
    }
}
