/*
 * Naming lookup contract: Resolve returns a string and outputs a ConnectionOption for a TNS name,
 * with instance and server arguments defaulting to null.
 */
using System.Collections;


namespace OracleInternal.Network
{
    internal interface INamingAdapter
    {
        string ID { get; }


        Hashtable Map { get; }

        string Resolve(string TNSname, out ConnectionOption CO, string InstanceName = null,
            string ServerIs = null);

        void Refresh();
    }
}
