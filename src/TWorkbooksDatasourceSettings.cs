/*
 * Holds the deserialised Workbooks API key and chosen contact lists.
 */
namespace BrivoRa
{
    public class TWorkbooksDatasourceSettings
    {
        public string Api_Key { get; set; }
        public bool Organisations { get; set; }
        public bool People { get; set; }
    }
}
