namespace EvveRo.RENBELIX.Model
{
    /// <summary>The P&amp;L attributes of an entity (metadata table zEntityAttribute).</summary>
    public class zEntityAttribute
    {
        public int Entity_Key { get; set; }
        public string EntityID { get; set; }
        public string PnLType { get; set; }
        public int FYrStart_Int2 { get; set; }
        public string CYE_Value { get; set; }
        public int ReportingDateSelection { get; set; }
    }
}
