// Stand-in for the B1SLayer client of the SAP Business One Service Layer (not served; SAP is a host that is not rebuilt).
// Only the members ServiceLayerApi calls: the constructor and LoginAsync. It refuses an empty address, company or user.
namespace B1SLayer
{
    public class SLLoginResponse
    {
        public string SessionId { get; set; }
        public string Version { get; set; }
        public int SessionTimeout { get; set; }
    }

    public class SLConnection(string serviceLayerRoot, string companyDB, string userName, string password)
    {
        public Task<SLLoginResponse> LoginAsync()
        {
            if (string.IsNullOrWhiteSpace(serviceLayerRoot) || !Uri.IsWellFormedUriString(serviceLayerRoot, UriKind.Absolute))
                throw new ArgumentException($"Service Layer address is not valid: [{serviceLayerRoot}]");
            if (string.IsNullOrWhiteSpace(companyDB) || string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException("Company database and user name are required to log in to the Service Layer");

            return Task.FromResult(new SLLoginResponse
            {
                SessionId = Guid.NewGuid().ToString(),
                Version = "1000000",
                SessionTimeout = 30
            });
        }
    }
}
