/*
 * Plain data holder that pairs an alias and a URL with a public key string; the properties carry
 * no checks.
 */
namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    public class DSPublicKey
    {
        public string Alias
        {
            get;
            set;
        }
        public string URL
        {
            get;
            set;
        }
        public string PublicKey
        {
            get;
            set;
        }
    }
}
