// Stand-in for Web Services Enhancements 3.0 (Microsoft.Web.Services3.dll), which no package registry
// serves: the base class of the data service client. SetPolicy keeps the policy's name and signs nothing.
// start.sh compiles it into src/bin/Microsoft.Web.Services3.dll.
using System.Web.Services.Protocols;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private string policyName;

        public void SetPolicy(string policyName)
        {
            this.policyName = policyName;
        }
    }
}
