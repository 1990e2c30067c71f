/*
 * Holds one extension's number, name, type, registration and current call details, plus a lazily
 * created shared instance.
 */
namespace TaldeLia
{
    public class BLFDataModel
    {
        private static BLFDataModel _instance;
        public static BLFDataModel Instance
        {
            get
            {
                // The first read creates it; later reads return that same object, separate from
                // any made with new.
                if (_instance == null)
                {
                    _instance = new BLFDataModel();
                }
                return _instance;
            }
        }
        public int Id { get; set; }
        public string Number  { get; set; }
        public string Name    { get; set; }
        public string ExtensionType { get; set; }
        public string Direction { get; set; }
        public string RegistrationStatus { get; set; }
        public string ActiveCallId { get; set; }
        public string CallStatus { get; set; }
        public string RemoteParty { get; set; }
    }
}
