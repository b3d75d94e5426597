using Lunacy.License;

namespace NewElrevo.Services
{
    public class MsStoreService : DummyStoreService
    {
        public MsStoreService()
        {

        }
    }
}
