using System.ServiceModel;

namespace DCT.UpdateService
{
    /// <summary>
    /// Client of the update server's UpdateAgent web service (SOAP 1.1 over HTTP).
    /// </summary>
    public class UpdateAgentSoapClient : ClientBase<UpdateAgentSoap>, UpdateAgentSoap
    {
        /// <summary>
        /// Addressed at the first configured update server; callers point Endpoint.Address at the
        /// server they ask.
        /// </summary>
        public UpdateAgentSoapClient()
            : base(new BasicHttpBinding(), new EndpointAddress(DCT.Updater.UpdateServerSettings.Servers[0]))
        {
        }

        public UpdateAgentSoapClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public UpdateInfo GetUpdateInfo(string vendor, string name, string brandID, string version)
        {
            return Channel.GetUpdateInfo(vendor, name, brandID, version);
        }

        public int GetServiceVersion(InputData input)
        {
            return Channel.GetServiceVersion(input);
        }

        public PackageUpdateInfo GetPackageUpdateInfos(InputData input)
        {
            return Channel.GetPackageUpdateInfos(input);
        }
    }
}
