namespace EvleNia.android
{
    /// <summary>The framework's resource ids; it has none of its own.</summary>
    public partial class Resource
    {
    }
}
