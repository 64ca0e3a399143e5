/*
 * Holds a proxy's settings; Empty returns a new, disabled instance on every read, so changing one
 * affects no other.
 */
namespace WorkSpacesClient.Common.Entity
{
    public class Proxy
    {
        public static Proxy Empty => new Proxy();

        public bool Enabled { get; set; }
        public string Address { get; set; }
        public bool BypassOnLocal { get; set; }
        public string BypassList { get; set; }
        public string AutoConfigURL { get; set; }
    }
}
