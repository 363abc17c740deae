namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that code is being compiled for an embedded scenario. This attribute can be used in source code being embedded into another assembly.
    /// </summary>
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        /// <summary>
        /// Marker attribute with no state; the parameterless constructor is all it needs.
        /// </summary>
        public EmbeddedAttribute() { }
    }
}
