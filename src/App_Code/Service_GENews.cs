/*
 * Reports to a remote SOAP service which application version is active or inactive on a numbered
 * server, and which database version that server uses. Each report has two methods under the same
 * operation name. The blocking method sends the message through Invoke. The Begin method starts
 * the same call through BeginInvoke and returns at once. BeginInvoke finds the operation by that
 * name among the attributed blocking methods, so the two must keep the same name.
 */
namespace NewsReference
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>Client of the news service, which is told the versions that the sites run.</summary>
    [WebServiceBinding(Name = "Service_GENewsSoap", Namespace = "http://tempuri.org/")]
    public partial class Service_GENews : SoapHttpClientProtocol
    {
        /// <summary>
        /// The action URI in the attribute becomes the SOAPAction of the request, and the operation
        /// is named after the method, which is the name passed to Invoke.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/LogActiveApplicationVersion")]
        public void LogActiveApplicationVersion(int serverNumber, string applId, string applVersion)
        {
            // Invoke maps the array onto the method's parameters by position, so the values must
            // stay in signature order.
            this.Invoke("LogActiveApplicationVersion", new object[] { serverNumber, applId, applVersion });
        }

        /// <summary>
        /// Returns as soon as the request has started; the callback and state are handed to
        /// BeginInvoke unchanged.
        /// </summary>
        public IAsyncResult BeginLogActiveApplicationVersion(int serverNumber, string applId, string applVersion, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("LogActiveApplicationVersion", new object[] { serverNumber, applId, applVersion }, callback, asyncState);
        }

        [SoapDocumentMethod("http://tempuri.org/LogInactiveApplicationVersion")]
        public void LogInactiveApplicationVersion(int serverNumber, string applId, string applVersion)
        {
            this.Invoke("LogInactiveApplicationVersion", new object[] { serverNumber, applId, applVersion });
        }

        public IAsyncResult BeginLogInactiveApplicationVersion(int serverNumber, string applId, string applVersion, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("LogInactiveApplicationVersion", new object[] { serverNumber, applId, applVersion }, callback, asyncState);
        }

        /// <summary>
        /// The database report has no application id: only the server number and the version text
        /// go in the message.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/LogDatabaseVersion")]
        public void LogDatabaseVersion(int serverNumber, string dbVersion)
        {
            this.Invoke("LogDatabaseVersion", new object[] { serverNumber, dbVersion });
        }

        public IAsyncResult BeginLogDatabaseVersion(int serverNumber, string dbVersion, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("LogDatabaseVersion", new object[] { serverNumber, dbVersion }, callback, asyncState);
        }
    }
}
