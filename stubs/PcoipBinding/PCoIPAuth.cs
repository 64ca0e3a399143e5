// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPAuth
    {
    }
}
