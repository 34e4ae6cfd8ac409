/*
 * Plain holder of five settable string properties; each defaults to null and nothing validates
 * them.
 */
namespace EvveRo
{
    public class EntityPart
    {
        public string name { get; set; }
        public string id { get; set; }
        public string pk { get; set; }
        public string actualIdx { get; set; }
        public string version { get; set; }
    }
}
