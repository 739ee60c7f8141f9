using System.ServiceModel;
using System.ServiceModel.Web;

namespace RadioHubCommon
{
    /// <summary>
    /// The Radio Hub Server's REST contract, served under the configured MyServiceUrl.
    /// </summary>
    [ServiceContract]
    public interface IRadioHubService
    {
        /// <summary>
        /// Names the server and its program's version.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "status")]
        string GetStatus();
    }
}
