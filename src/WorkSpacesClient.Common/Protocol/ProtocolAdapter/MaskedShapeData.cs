namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    /// <summary>A monochrome cursor split into its AND and XOR masks (1 bit per pixel, rows padded to 16 bits).</summary>
    public class MaskedShapeData : ShapeData
    {
        public MaskedShapeData(ShapeData shapeData) : base(shapeData)
        {
        }

        public byte[] AndData { get; set; }

        public byte[] XorData { get; set; }

        /// <summary>Whether each mask row carries padding to a 16-bit boundary that must be dropped.</summary>
        public bool ApplyEdgeBuffer { get; set; }
    }
}
