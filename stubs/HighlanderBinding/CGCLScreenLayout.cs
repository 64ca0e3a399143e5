// Stands in for the WSP SDK's CGCLScreenLayout struct.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLScreenLayout
    {
        public uint number_of_screens { get; set; }

        public uint flags { get; set; }

        public CGCLScreen[] screens { get; set; }
    }
}
