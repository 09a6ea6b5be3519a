namespace System.Runtime.Versioning
{
    // The fixture's own TargetFrameworkAttribute, which the build's generated assembly attribute
    // binds to (warning CS0436), so the report finds it by its constructor's MethodDef. The enum
    // before it has no methods and so shares its MethodDef list start.
    public enum FrameworkProfile
    {
        Full
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class TargetFrameworkAttribute : Attribute
    {
        public TargetFrameworkAttribute(string frameworkName) { }

        public string FrameworkDisplayName { get; set; }
    }
}
