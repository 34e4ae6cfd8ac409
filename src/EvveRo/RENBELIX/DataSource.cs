/*
 * Describes one data source by key, type, node name and connection string, and sorts by
 * DataSource_Key.
 */
using System;

namespace EvveRo.RENBELIX
{
    public class DataSource : IComparable<DataSource>
    {
        public int DataSource_Key;
        public int TypeId;
        public string Node_Name_Datasource;
        public string Datasource_ConnStr;

        /// <summary>
        /// Explicit implementation, so it is reached only through IComparable&lt;DataSource&gt;, as
        /// in List.Sort. A null other returns 1, which places null entries before all others.
        /// </summary>
        int IComparable<DataSource>.CompareTo(DataSource other)
        {
            if (other == null)
            {
                return 1;
            }
            else
            {
                return this.DataSource_Key.CompareTo(other.DataSource_Key);
            }
        }
    }
}
