/*
 * Client proxy for a SOAP file-upload web service. The constructor turns a host string into the
 * service endpoint URL. Get fetches a string and Save sends an id, a byte array and a date string,
 * each with a blocking form and a Begin/End asynchronous pair. Get and Save attach
 * WebServiceAuthenticationValue as a SOAP header, so its password has to be set before either
 * call.
 */
namespace FileUpload
{
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceSoap", Namespace="http://www.dravator.com/webservices/")]
    public class WebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Password header sent with every Get and Save call, including the asynchronous forms.
        /// </summary>
        public WebServiceAuthentication WebServiceAuthenticationValue;
        
        public WebService(string url) {

            if (!url.ToLower().StartsWith("http")) {

                url = "http://" + url;
            }

            if (!url.EndsWith("/")) {

                url += "/";
            }

            this.Url = url + "FileUpload/WebService.asmx";
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/Get", RequestNamespace="http://www.dravator.com/webservices/", ResponseNamespace="http://www.dravator.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Get() {
            // Invoke returns the response values in order; the string return value is the first
            // element.
            object[] results = this.Invoke("Get", new object[0]);
            return ((string)(results[0]));
        }

        public System.IAsyncResult BeginGet(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Get", new object[0], callback, asyncState);
        }

        /// <summary>
        /// Takes the IAsyncResult from BeginGet and yields the same string Get would return.
        /// </summary>
        public string EndGet(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/Save", RequestNamespace="http://www.dravator.com/webservices/", ResponseNamespace="http://www.dravator.com/webservices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Save(int id, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] source, string date) {
            // Argument order must match the service parameters id, source, date.
            this.Invoke("Save", new object[] {
                        id,
                        source,
                        date});
        }
        
        public System.IAsyncResult BeginSave(int id, byte[] source, string date, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Save", new object[] {
                        id,
                        source,
                        date}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a BeginSave call; any failure of the remote call surfaces here.
        /// </summary>
        public void EndSave(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }

    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.dravator.com/webservices/", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.dravator.com/webservices/")]
    public class WebServiceAuthentication : System.Web.Services.Protocols.SoapHeader {
        
        public string Password;
    }
}
