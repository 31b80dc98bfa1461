namespace JSON.GTA.Entity
{
    /// <summary>
    /// A product of an order list row.
    /// </summary>
    public class MsOrderProductSimple
    {
        public string PorudctId { get; set; }
        public string ProductImageUrl { get; set; }
        public string ProductUrl { get; set; }
    }
}
