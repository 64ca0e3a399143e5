// Stands in for the WSP SDK's CGCLScreen struct: one screen of a layout, in logical pixels.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLScreen
    {
        public int x { get; set; }

        public int y { get; set; }

        public int width { get; set; }

        public int height { get; set; }

        /// <summary>Clockwise rotation in degrees: 0, 90, 180 or 270.</summary>
        public int rotation { get; set; }
    }
}
