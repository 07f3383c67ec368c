// Stand-in for Microsoft.Practices.Prism.Logging (Prism's logging types, not served here): the
// category and priority that the product's log calls pass.
namespace Microsoft.Practices.Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }
}
