/*
 * Returns one data source's metadata as JSON text. Each request stores the entity key in Default,
 * calls Default.GetRegister, reloads the cache for that single data source through
 * DSControlMetaData.LoadMetadataObject, and serializes the cached GenericRoot. A shared static
 * lock lets only one request run at a time, because every request writes the same static Default
 * state.
 */
using System.Web.Script.Serialization;

namespace EvveRo.RENBELIX.Model
{
    public class DSSourceTable     {
        private static readonly object requestLock = new object();
        public string GetTablesFromSource(int vDataSource_Key, int vEntity_Key)
        {
            lock (requestLock)
            {
                JavaScriptSerializer jsonSerializer = StartEnvironment(vEntity_Key);

                DSControlMetaData.LoadMetadataObject(true, "",new int[] { vDataSource_Key });
                string jsonCode = string.Empty;
                // If loading left no entry for the key, the result is an empty string.
                if(Default.metadataObj.ContainsKey(vDataSource_Key))
                    jsonCode = jsonSerializer.Serialize(Default.metadataObj[vDataSource_Key]);
                return jsonCode;
            }
        }
        public string GetTablesAndColumnsFromSource(int vDataSource_Key, int vEntity_Key, string tableName)
        {
            lock (requestLock)
            {
                JavaScriptSerializer jsonSerializer = StartEnvironment(vEntity_Key);
            
                // Same as GetTablesFromSource but passes false and the table name to the loader.
                DSControlMetaData.LoadMetadataObject(false, tableName, new int[] { vDataSource_Key });
                string jsonCode = string.Empty;
                if (Default.metadataObj.ContainsKey(vDataSource_Key))
                    jsonCode = jsonSerializer.Serialize(Default.metadataObj[vDataSource_Key]);
                return jsonCode;
            }
        }
        private static JavaScriptSerializer StartEnvironment(int vEntity_Key)
        {
            // Sets the shared entity key before GetRegister, so it must stay inside the lock.
            Default.vEntity_Key = vEntity_Key.ToString();
            Default.GetRegister(true, 0, "");
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer;
        }
    }
}
