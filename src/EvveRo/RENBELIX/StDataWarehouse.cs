namespace EvveRo.RENBELIX
{
    /// <summary>One row of the metadata table DataWarehouse, as the warehouse list shows it. A struct: a new CTDataWSQL (Add New) is left with the empty value.</summary>
    public struct StDataWarehouse
    {
        public string DataWarehouse_key { get; set; }
        public string ServerName { get; set; }
        public string DBName { get; set; }
        public string Schema { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int AuthenticationType { get; set; }
        public string Enabled { get; set; }
        public string MultiTenant { get; set; }
    }
}
