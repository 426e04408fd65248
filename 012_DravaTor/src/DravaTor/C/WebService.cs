/*
 * Client for a SOAP web service. WebService builds its endpoint from a base URL and exposes each
 * remote operation as a synchronous method plus a Begin/End pair. Each of these passes the
 * operation name and an argument array, in wire order, to SoapHttpClientProtocol's Invoke,
 * BeginInvoke or EndInvoke. A reply comes back as an object array: the return value is first, then
 * any ref or out values in declaration order, and each method casts these back to its declared
 * types. Every synchronous operation is marked to send the WebServiceAuthenticationValue field as
 * a SOAP header, so that field, with its Password, is read at call time and should be set before
 * calling. An End method must receive the IAsyncResult that its matching Begin returned.
 */
namespace DravaTor.C {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Data;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "WebServiceSoap", Namespace = "http://www.dravator.com/webservices/")]
    public class WebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Each operation's SoapHeader attribute refers to this field by name. Its value when a
        /// call starts is serialized into that request's envelope, so assigning a new instance or
        /// changing its Password between calls changes what the next call sends.
        /// </summary>
        public WebServiceAuthentication WebServiceAuthenticationValue;
        
        /// <remarks/>
        public WebService(string url) {
            // A separator is added only if the base lacks one, so a base of svc/app and one of
            // svc/app/ both end up as svc/app/WebService.asmx. A null url throws here, because
            // EndsWith is called on it.
            if (!url.EndsWith("/")) {
                url += "/";
            }
            // Url is the endpoint that every Invoke and BeginInvoke below posts to.
            this.Url = (url + "WebService.asmx");
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/AuthenticateRequest", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AuthenticateRequest() {
            // Sends an empty argument array. With no return value, a failure surfaces only as an
            // exception from Invoke, for example a SoapException when the service answers with a
            // fault.
            this.Invoke("AuthenticateRequest", new object[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAuthenticateRequest(System.AsyncCallback callback, object asyncState) {
            // BeginInvoke finds the operation's metadata by this name string, not by this method's
            // name. The string must therefore match the synchronous method's name exactly, and the
            // header and namespaces declared on that method also apply to the asynchronous call.
            return this.BeginInvoke("AuthenticateRequest", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public void EndAuthenticateRequest(System.IAsyncResult asyncResult) {
            // EndInvoke waits for the reply if it has not yet arrived, and rethrows any failure
            // from the call, so exceptions appear here rather than in the Begin method.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/ddl_Fill", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ddl_Fill(out System.Data.DataSet dsAppGroups, out System.Data.DataSet dsApps, out System.Data.DataSet dsForms) {
            // The request carries no arguments. The reply array has four slots: the string return
            // value at index 0, then the three out DataSets at 1 to 3 in the order they are
            // declared.
            object[] results = this.Invoke("ddl_Fill", new object[0]);
            dsAppGroups = ((System.Data.DataSet)(results[1]));
            dsApps = ((System.Data.DataSet)(results[2]));
            dsForms = ((System.Data.DataSet)(results[3]));
            // Index 0 holds the return value even though it is read last, after every out
            // parameter has been assigned.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginddl_Fill(System.AsyncCallback callback, object asyncState) {
            // The Begin form has no out parameters; the three DataSets become available only from
            // Endddl_Fill.
            return this.BeginInvoke("ddl_Fill", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string Endddl_Fill(System.IAsyncResult asyncResult, out System.Data.DataSet dsAppGroups, out System.Data.DataSet dsApps, out System.Data.DataSet dsForms) {
            // Same reply layout as the synchronous call: the string at 0, then dsAppGroups, dsApps
            // and dsForms at 1, 2 and 3.
            object[] results = this.EndInvoke(asyncResult);
            dsAppGroups = ((System.Data.DataSet)(results[1]));
            dsApps = ((System.Data.DataSet)(results[2]));
            dsForms = ((System.Data.DataSet)(results[3]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/AppGroup", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int AppGroup(int form) {
            // A single int goes out as the only argument, and the int in slot 0 of the reply is
            // unboxed directly, so the reply must carry an int there.
            object[] results = this.Invoke("AppGroup", new object[] {
                        form});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAppGroup(int form, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AppGroup", new object[] {
                        form}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndAppGroup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/App", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int App(int form) {
            // Same shape as AppGroup: one int argument, with the int result taken from slot 0 of
            // the reply.
            object[] results = this.Invoke("App", new object[] {
                        form});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginApp(int form, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("App", new object[] {
                        form}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndApp(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/Forms", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        public System.Data.DataSet Forms(int app) {
            // Slot 0 arrives already deserialized as a DataSet, together with its schema, so the
            // cast only checks its type.
            object[] results = this.Invoke("Forms", new object[] {
                        app});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginForms(int app, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Forms", new object[] {
                        app}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Data.DataSet EndForms(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/Columns", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        public System.Data.DataSet Columns(int form, bool onlyDB) {
            // Arguments are matched to the request's elements by position, form first and then
            // onlyDB. Reordering this array without reordering the parameters would send each
            // value under the wrong element.
            object[] results = this.Invoke("Columns", new object[] {
                        form,
                        onlyDB});
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginColumns(int form, bool onlyDB, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Columns", new object[] {
                        form,
                        onlyDB}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Data.DataSet EndColumns(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/MaxID", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int MaxID(string dbname) {
            // dbname is the only argument. The reply's slot 0 is unboxed straight to int.
            object[] results = this.Invoke("MaxID", new object[] {
                        dbname});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMaxID(string dbname, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MaxID", new object[] {
                        dbname}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndMaxID(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/ReserveRow", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReserveRow(string dbname, int id, int pform, int pid) {
            // Four arguments go out in the order dbname, id, pform, pid. Nothing is returned, so
            // only an exception from Invoke signals failure.
            this.Invoke("ReserveRow", new object[] {
                        dbname,
                        id,
                        pform,
                        pid});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReserveRow(string dbname, int id, int pform, int pid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReserveRow", new object[] {
                        dbname,
                        id,
                        pform,
                        pid}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndReserveRow(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/ReserveTemp", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ReserveTemp() {
            // No arguments; the int result comes from slot 0 of the reply.
            object[] results = this.Invoke("ReserveTemp", new object[0]);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReserveTemp(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReserveTemp", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public int EndReserveTemp(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/SaveRow_withoutFile", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        public bool SaveRow_withoutFile(int id, int pform, int pid, int owner, ref int id2, ref int pid2, int dataset, int size, string user, bool created) {
            // id2 and pid2 are ref parameters: their current values go out as the fifth and sixth
            // arguments, and the values the service returns overwrite them. For example, a caller
            // passing id2 = 0 that gets 57 back finds its own variable set to 57 after the call.
            object[] results = this.Invoke("SaveRow_withoutFile", new object[] {
                        id,
                        pform,
                        pid,
                        owner,
                        id2,
                        pid2,
                        dataset,
                        size,
                        user,
                        created});
            // Slot 0 holds the bool return value, so the returned ref values sit at 1 and 2.
            id2 = ((int)(results[1]));
            pid2 = ((int)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveRow_withoutFile(int id, int pform, int pid, int owner, int id2, int pid2, int dataset, int size, string user, bool created, System.AsyncCallback callback, object asyncState) {
            // Here the ref values become plain inputs. The updated id2 and pid2 come back only
            // through the out parameters of EndSaveRow_withoutFile.
            return this.BeginInvoke("SaveRow_withoutFile", new object[] {
                        id,
                        pform,
                        pid,
                        owner,
                        id2,
                        pid2,
                        dataset,
                        size,
                        user,
                        created}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndSaveRow_withoutFile(System.IAsyncResult asyncResult, out int id2, out int pid2) {
            // Same layout as the synchronous reply: the bool at 0, then id2 and pid2 at 1 and 2.
            object[] results = this.EndInvoke(asyncResult);
            id2 = ((int)(results[1]));
            pid2 = ((int)(results[2]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/TempSize", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int TempSize(int temp) {
            // One int argument; the int in slot 0 is the result.
            object[] results = this.Invoke("TempSize", new object[] {
                        temp});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTempSize(int temp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TempSize", new object[] {
                        temp}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndTempSize(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/WriteTemp", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        public void WriteTemp(int temp, [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")] byte[] buffer, int count) {
            // buffer travels as base64 text inside the XML, so it takes four characters for every
            // three bytes. A 3000-byte buffer, for example, becomes 4000 characters of request
            // body. count is sent as a separate argument and is not compared with buffer.Length on
            // this side.
            this.Invoke("WriteTemp", new object[] {
                        temp,
                        buffer,
                        count});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginWriteTemp(int temp, byte[] buffer, int count, System.AsyncCallback callback, object asyncState) {
            // The array is serialized when the request is written, so the caller should not change
            // buffer before EndWriteTemp returns.
            return this.BeginInvoke("WriteTemp", new object[] {
                        temp,
                        buffer,
                        count}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndWriteTemp(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/DeleteTemp", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteTemp(int temp) {
            // One int argument and no result; a failure appears only as an exception.
            this.Invoke("DeleteTemp", new object[] {
                        temp});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteTemp(int temp, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteTemp", new object[] {
                        temp}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDeleteTemp(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/SaveRow", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveRow(int id, int pform, int pid, int owner, ref int id2, ref int pid2, int temp, string user, bool created) {
            // This operation returns void, so its reply has no return slot: id2 sits at index 0
            // and pid2 at index 1. This is one position earlier than in SaveRow_withoutFile, and
            // copying that method's indexes here would read the wrong values.
            object[] results = this.Invoke("SaveRow", new object[] {
                        id,
                        pform,
                        pid,
                        owner,
                        id2,
                        pid2,
                        temp,
                        user,
                        created});
            id2 = ((int)(results[0]));
            pid2 = ((int)(results[1]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveRow(int id, int pform, int pid, int owner, int id2, int pid2, int temp, string user, bool created, System.AsyncCallback callback, object asyncState) {
            // As with BeginSaveRow_withoutFile, the ref values are sent as plain inputs; the
            // updated ones are returned by EndSaveRow.
            return this.BeginInvoke("SaveRow", new object[] {
                        id,
                        pform,
                        pid,
                        owner,
                        id2,
                        pid2,
                        temp,
                        user,
                        created}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSaveRow(System.IAsyncResult asyncResult, out int id2, out int pid2) {
            // Reads id2 from slot 0 and pid2 from slot 1, because this reply has no return value
            // ahead of them.
            object[] results = this.EndInvoke(asyncResult);
            id2 = ((int)(results[0]));
            pid2 = ((int)(results[1]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/DeleteRow", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        public void DeleteRow(string dbname, int id, string user) {
            // Three arguments in order: dbname, id, user. No result is returned.
            this.Invoke("DeleteRow", new object[] {
                        dbname,
                        id,
                        user});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteRow(string dbname, int id, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteRow", new object[] {
                        dbname,
                        id,
                        user}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndDeleteRow(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/MaxID2", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int MaxID2(string dbname, string column, int id, int pform, int pid, string exmax1_Column, object exmax1_Value) {
            // exmax1_Value is typed object, so its runtime type is written into the request along
            // with the value. It must be a type the XML serializer can handle without extra
            // declarations, such as a string or a primitive number; otherwise serialization fails
            // before anything is sent.
            object[] results = this.Invoke("MaxID2", new object[] {
                        dbname,
                        column,
                        id,
                        pform,
                        pid,
                        exmax1_Column,
                        exmax1_Value});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMaxID2(string dbname, string column, int id, int pform, int pid, string exmax1_Column, object exmax1_Value, System.AsyncCallback callback, object asyncState) {
            // The seven arguments must stay in the same order as in MaxID2, because the shared
            // operation name maps them to the same request elements.
            return this.BeginInvoke("MaxID2", new object[] {
                        dbname,
                        column,
                        id,
                        pform,
                        pid,
                        exmax1_Column,
                        exmax1_Value}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndMaxID2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/SaveMax", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveMax(string dbname, string column, int id, int max) {
            // Four arguments, with max last; there is no reply value to read.
            this.Invoke("SaveMax", new object[] {
                        dbname,
                        column,
                        id,
                        max});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSaveMax(string dbname, string column, int id, int max, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SaveMax", new object[] {
                        dbname,
                        column,
                        id,
                        max}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSaveMax(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("WebServiceAuthenticationValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.dravator.com/webservices/SynchronizeForm", RequestNamespace = "http://www.dravator.com/webservices/", ResponseNamespace = "http://www.dravator.com/webservices/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SynchronizeForm([System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")] byte[] buffer, int form, int lform) {
            // buffer is the first argument and is base64-encoded in the request like WriteTemp's,
            // followed by the two int form numbers.
            this.Invoke("SynchronizeForm", new object[] {
                        buffer,
                        form,
                        lform});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSynchronizeForm(byte[] buffer, int form, int lform, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SynchronizeForm", new object[] {
                        buffer,
                        form,
                        lform}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndSynchronizeForm(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.dravator.com/webservices/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.dravator.com/webservices/", IsNullable = false)]
    public class WebServiceAuthentication : System.Web.Services.Protocols.SoapHeader {
        
        /// <remarks/>
        public string Password;

    }
}
