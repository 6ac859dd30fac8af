/*
 * Calls the same remote operations as the signed data client: SQL reads and writes, sequence
 * numbers and file storage. Each operation takes the same parameters in the same order, so either
 * client can serve the same calls. It derives from the plain SOAP client protocol. Each method
 * sends its arguments through Invoke and casts element 0 of the reply, which holds the return
 * value.
 */
namespace WsGESubstitute
{
    using System.Configuration;
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>Client of the back-end data service without WSE, used when UseWsSubstitude is "true".</summary>
    [WebServiceBinding(Name = "Service_SubstituteSoap", Namespace = "http://tempuri.org/")]
    public partial class Service_Substitute : SoapHttpClientProtocol
    {
        public Service_Substitute()
        {
            // The endpoint has its own appSettings key, separate from the signed client's, so the
            // two clients can point at different servers.
            this.Url = ConfigurationManager.AppSettings["WsGESubstitute.Service_Substitute"];
        }

        [SoapDocumentMethod("http://tempuri.org/ConnectedToDB")]
        public string ConnectedToDB()
        {
            object[] results = this.Invoke("ConnectedToDB", new object[0]);
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/Get")]
        public DataSet Get(string sql, string hash)
        {
            object[] results = this.Invoke("Get", new object[] { sql, hash });
            return ((DataSet)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetMultiple")]
        public DataSet GetMultiple(string[] sql, string hash)
        {
            object[] results = this.Invoke("GetMultiple", new object[] { sql, hash });
            // One DataSet comes back for the whole array of statements.
            return ((DataSet)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/Set")]
        public int Set(string sql, string hash)
        {
            object[] results = this.Invoke("Set", new object[] { sql, hash });
            // The unboxing cast needs an int in the reply.
            return ((int)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetSeq_no")]
        public string GetSeq_no(string tableName, string hash)
        {
            object[] results = this.Invoke("GetSeq_no", new object[] { tableName, hash });
            // The sequence number comes back as text, not as a number.
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/SaveFileToDB")]
        public bool SaveFileToDB(string sql, byte[] filebinaryarray, string hash)
        {
            object[] results = this.Invoke("SaveFileToDB", new object[] { sql, filebinaryarray, hash });
            return ((bool)(results[0]));
        }
    }
}
