/*
 * Moves shipment and EDI data from a SQL Server database to a SOAP web service as purchase-invoice
 * requests and tracking-number requests, then marks the sent rows so later runs skip them. Each
 * public Create method queries pending rows, builds an envelope by string concatenation, posts it
 * with HTTP Basic authentication, and on an HTTP 200 reply updates a status column before posting
 * a second, tracking envelope built from the same rows. addquery appends queries, envelopes and
 * replies to a local log file with passwords masked, and most failures are swallowed or written to
 * fixed exception files. strLineItem, strLineNo and strLineQty are shared state: GETPO_InboundSAGE
 * fills them and CreatePurchaseInvoiceUPdatedByGroup reads them right after calling it.
 */
namespace BATCHSHIPMENTS_EOD
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net;
    using System.Net.Mail;
    using System.Text;
    using System.Xml;

   
    /// <summary>
    /// Holds the connection settings and the three shared line-item fields used by the worker
    /// methods. The Create methods share the log file, the exception files and those fields. Two
    /// methods running at once on one instance would overwrite each other's strLineItem, strLineNo
    /// and strLineQty values.
    /// </summary>
    public class Batch_EOD
    {
        /// <summary>
        /// Deletes ten punctuation characters outright instead of escaping them. For example,
        /// "A&amp;B #5's" becomes "AB 5s". There is no catch here, so a null argument makes the
        /// first Replace throw NullReferenceException back to the caller.
        /// </summary>
        public string removespecialcharacters(string strvalue)
        {
            string str= "";

            str = strvalue;
            // Each Replace returns a new string and only deletes characters, so the order of these
            // calls does not change the result. Every listed character is removed wherever it
            // occurs.
            str = str.Replace("&", "");
            str = str.Replace("<", "");
            str = str.Replace(">", "");
            str = str.Replace("\"", "");
            str = str.Replace("'", "");
            str = str.Replace("!", "");
            str = str.Replace("%", "");
            str = str.Replace("*", "");
            str = str.Replace("^", "");
            str = str.Replace("#", "");
            return str;
        }

        /// <summary>
        /// Escapes the five XML-reserved characters so a value can sit inside an element built by
        /// string concatenation, then deletes parentheses and hyphens and trims. Example: "
        /// (A&amp;B)-1 " becomes " (A&amp;amp;B)-1 " after escaping and "A&amp;amp;B1" after the
        /// deletions and Trim. On null input the first Replace throws, the catch returns the
        /// argument, and the caller gets null.
        /// </summary>
        public string ReplaceSpecialCharacters(string TempString)
        {
            try
            {
                // The ampersand must be replaced first. If it came after the other replacements,
                // the & at the start of "&lt;", "&gt;" and the other new entities would be escaped
                // again into "&amp;lt;" and so on.
                TempString = TempString.Replace("&", "&amp;");
                TempString = TempString.Replace("<", "&lt;");
                TempString = TempString.Replace(">", "&gt;");
                TempString = TempString.Replace("\"", "&quot;");
                TempString = TempString.Replace("'", "&apos;");

                // These deletions run after escaping and never alter the entities produced above,
                // because none of them contains a parenthesis or a hyphen.
                TempString = TempString.Replace("(", "");
                TempString = TempString.Replace(")", "");
                TempString = TempString.Replace("-", "");
                TempString = TempString.Trim();
                return TempString;
            }
            catch (System.Exception ex)
            {
                // Returns the string with whatever replacements had already been applied. The
                // practical case is a null argument, which comes back as null.
                return TempString;
            }

        }
        /// <summary>
        /// Looks up one purchase order through the ZPWPODET service and returns its lines as a
        /// Response/ITEM XML string, one CONFITEM per LIN row in the reply. As a side effect it
        /// sets strLineItem, strLineNo and strLineQty from the last line.
        /// CreatePurchaseInvoiceUPdatedByGroup relies only on that side effect and ignores the
        /// returned string. Any failure, including an empty or unreachable service, yields an empty
        /// string or the part built before the error.
        /// </summary>
        private string GETPO_InboundSAGE(string PO, string ACTION)
        {
            // res is declared outside the try so the catch can return the text built so far.
            string res = "";
            try
            {
               
                string soap = "";
                   // The envelope is a wss:run call. callContext carries the user, password,
                   // language and pool alias, publicName selects the server-side program, and
                   // inputXml wraps a PARAM block in CDATA so the inner document travels as plain
                   // text.
                   soap += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">";
				
				soap += "<soapenv:Header/>";
				soap += "<soapenv:Body>";
				
					soap += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">";
						soap += "<callContext xsi:type=\"wss:CAdxCallContext\">";
							soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
							soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
							soap += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>";
							soap += "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>";
							soap += "<poolId xsi:type=\"xsd:string\"></poolId>";
							soap += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>";
						soap += "</callContext>";
						soap += "<publicName xsi:type=\"xsd:string\">ZPWPODET</publicName>";
						soap += "<inputXml xsi:type=\"xsd:string\"><![CDATA[<PARAM>";
                        // The PO value is inserted as given. This request uses the FLD attribute
                        // NAME, while the envelopes built by the Create methods use NAM.
                        soap += "<FLD NAME=\"ZPO\">" + PO + "</FLD>";
                    soap += "</PARAM> ]]>";
						soap += "</inputXml>";
					soap += "</wss:run>";

				soap += "</soapenv:Body>";
			soap += "</soapenv:Envelope>";
                

                // The request is written to a fixed local file before sending. Each call
                // overwrites it, so only the most recent lookup's request is kept.
                string path1 = @"C:\Quabenix\BackUp\Inbound Request.XML";

                using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(path1))
                {

                    outputFile.Write(soap);
                }


                string result = "";




                // The same user and password that appear in the envelope's callContext are also
                // sent in an HTTP Basic header, built below.
                string User1 = "ws.user";
                string pws = "YOUR_X3_PASSWORD";
                // X3Url is resolved when the instance is constructed, from EOD_X3_URL if that
                // variable is set and from the default otherwise.
                System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                // Builds the Basic header value by hand: the "user:password" text is turned into
                // ISO-8859-1 bytes and then into Base64, and the header carries "Basic " followed
                // by that text.
                string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                httpWRequest.Headers.Add("soapAction", ("\""));
                httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                httpWRequest.PreAuthenticate = true;
                httpWRequest.Method = "POST";
                httpWRequest.ContentType = "text/xml;charset=UTF-8";
                // A failure while opening or writing the request body is ignored. The code still
                // goes on to GetResponse, and any error there is the one recorded.
                try
                {
                    System.IO.Stream os = httpWRequest.GetRequestStream();
                    // The body is encoded as UTF-8, matching the charset declared in ContentType.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                    os.Write(bytes, 0, bytes.Length);
                    os.Close();
                }
                catch (Exception)
                { }
                
                    HttpWebResponse response = null;

                    // GetResponse throws a WebException for error status codes as well as for
                    // network failures. In both cases response stays null, and only the exception
                    // message is written to a fixed file, which each failure overwrites.
                    try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                    catch (Exception ex)
                    {
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(@"C:\Quabenix\BackUp\testresp.xml"))
                    {

                        outputFile.Write(ex.Message);
                    }
                }
               
                // A non-success status has already thrown above, so in practice the null check is
                // what gates this block. A successful status other than 200, such as 202, would
                // also skip it.
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    System.IO.Stream s = response.GetResponseStream();
                    System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                    string Response = loResponseStream.ReadToEnd();

                    // The raw reply is saved to a fixed file that every call replaces.
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(@"C:\Quabenix\BackUp\InboundResponse.xml"))
                    {

                        outputFile.Write(Response);
                    }


                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(Response.ToString());
                    // The service's own result arrives as escaped text inside the resultXml
                    // element. InnerText unescapes it, and that text is parsed as a second
                    // document below. If resultXml is missing, the [0] lookup returns null and the
                    // property access throws into the catch.
                    result = xmlDoc.GetElementsByTagName("resultXml")[0].InnerText;


                }
                // When the call failed, result is still empty, so loading it throws an
                // XmlException and the catch returns the still-empty res.
                string xml_out = result.ToString();
                XmlDocument xDoc = new XmlDocument();
                XmlTextReader xReader = new XmlTextReader(new System.IO.StringReader(xml_out));
                xDoc.Load(xReader);
                // Each LIN under RESULT/TAB is one purchase-order line. Its FLD children are read
                // by position, not by name, so every index below depends on the field order the
                // service returns.
                XmlNodeList nodes_LIN = xDoc.SelectNodes("RESULT/TAB/LIN");

                if (nodes_LIN.Count > 0)
                {

                    // The header-group fields are used only for the invoice amount, which is taken
                    // from the fifteenth FLD (index 14).
                    XmlNodeList nodes_GRP = xDoc.SelectNodes("RESULT/GRP/FLD");


                    res += "<Response>";
                    res += "<ITEM>";
                    // The shared fields are cleared before the loop. A failure on the first line
                    // leaves them empty, and a failure on a later line leaves them holding the
                    // previous line of this same order, never values from an earlier call.
                    strLineItem = "";
                    strLineNo = "";
                    strLineQty = "";
                    for (int i = 0; i < nodes_LIN.Count; i++)
                    {
                        res += "<CONFITEM>";
                        // Child positions read here: 1 supplier, 2 item, 3 text, 4 total quantity,
                        // 5 quantity (written twice, the second time as delivery quantity), 8
                        // weight, 11 price, 13 serial. An index beyond the child count yields null
                        // and throws, which ends the method through the catch.
                        res += "<PO_ITEM>" + nodes_LIN[i].ChildNodes[2].InnerXml + "</PO_ITEM>";
                        // Every value except PO_ITEM passes through ReplaceSpecialCharacters, so
                        // reserved characters are escaped and hyphens and parentheses disappear.
                        // For example, a serial "SN-01" is written as "SN01".
                        res += "<SHORT_TEXT>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[3].InnerXml) + "</SHORT_TEXT>";
                        res += "<TOTAL_QTY>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[4].InnerXml) + "</TOTAL_QTY>";
                        res += "<QUANTITY>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[5].InnerXml) + "</QUANTITY>";
                        res += "<DELIVERY_QTY>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[5].InnerXml) + "</DELIVERY_QTY>";
                        res += "<ITEM_WEIGHT>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[8].InnerXml) + "</ITEM_WEIGHT>";
                        res += "<SUPPLIER_ID>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[1].InnerXml) + "</SUPPLIER_ID>";
                        res += "<NET_PRICE>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[11].InnerXml) + "</NET_PRICE>";
                        // INV_AMT reads the Value of the first child of the fifteenth header FLD,
                        // so every CONFITEM repeats the same amount. If that FLD has no child
                        // node, the access throws and the catch returns the partial text.
                        res += "<INV_AMT>" + ReplaceSpecialCharacters(nodes_GRP[14].ChildNodes[0].Value) + "</INV_AMT>";
                        res += "<SERIAL_NUM>" + ReplaceSpecialCharacters(nodes_LIN[i].ChildNodes[13].InnerXml) + "</SERIAL_NUM>";
                        res += "</CONFITEM>";
                        // Only the final iteration's assignments survive, so for a three-line
                        // order these fields describe the third LIN. strLineNo takes child 13, the
                        // same field written as SERIAL_NUM, and strLineQty takes child 4, the
                        // total quantity.
                        strLineItem = nodes_LIN[i].ChildNodes[2].InnerXml;
                        strLineNo = nodes_LIN[i].ChildNodes[13].InnerXml;
                        strLineQty = nodes_LIN[i].ChildNodes[4].InnerXml;

                    }
                    res += "</ITEM>";
                   res += "</Response>";
                    return res;
                }
                else
                {
                    // An order with no LIN rows returns an empty string and does not touch the
                    // shared fields.
                    return "";
                }

            }
            catch (System.Exception ex)
            {
                // Returns the part of the response built before the failure, which may be an
                // unclosed fragment.
                return res;
            }
           
           

        }
        /// <summary>
        /// Appends a log entry to a fixed file after masking any password element: a line break, a
        /// row of asterisks, a line break, then the text. It always returns an empty string and
        /// swallows every error, so a logging failure does not reach the caller. Example:
        /// &lt;password xsi:type="xsd:string"&gt;abc&lt;/password&gt; becomes &lt;password
        /// xsi:type="xsd:string"&gt;****&lt;/password&gt;.
        /// </summary>
        public string addquery(string query)
        {
            try
            {
                // The capture group keeps the element's attributes, and only the content is
                // replaced. The lazy .*? masks two password elements on one line separately.
                // Without Singleline mode, a password whose content spans a line break is not
                // matched.
                if (query != null)
                    query = System.Text.RegularExpressions.Regex.Replace(query, "<password([^>]*)>.*?</password>", "<password$1>****</password>");

                string logFile = @"C:\Quabenix\PurchaseInvoice\1.txt";
                // The file is opened in append mode, so the log grows across runs rather than
                // being replaced.
                System.IO.StreamWriter outputFile = new System.IO.StreamWriter(logFile, true);

                // A null query skips the regex but still writes the separator, because
                // concatenating null yields an empty string.
                outputFile.WriteLine(System.Environment.NewLine
                + "************************************************************************"
                + System.Environment.NewLine + query);

                outputFile.Close();

               
            }
            catch (System.Exception ex) { }
            return "";
        }
        /// <summary>
        /// Sends a high-priority HTML email whose subject names the batch and whose body shows the
        /// exception text in bold. The FromMail and ToMail arguments are overwritten with fixed
        /// addresses, so only SMTPServer, Port, strException and batch affect the message. Send
        /// failures are swallowed, but a bad Port throws before the guarded send.
        /// </summary>
        public void MailCustomer(string strException, string SMTPServer, string Port, string FromMail, string ToMail, string batch)
        {
            string EmailBody = "";
            FromMail = "notifications@mailer.example";
            MailAddress objFromMail = new System.Net.Mail.MailAddress(FromMail, "xCarrier Email Notification");
            System.Net.Mail.MailMessage objMsg = new System.Net.Mail.MailMessage();
            objMsg.From = objFromMail;
            ToMail = "orders@customer.example";
            objMsg.To.Add(ToMail);

            objMsg.Subject = "Purchase Invoice Creation Failure for Batch#" + batch;
            objMsg.Priority = System.Net.Mail.MailPriority.High;
            EmailBody = "<html><font size='2' face='verdana'>";
            EmailBody = EmailBody + "<b>" + strException + "</b><br />";
            EmailBody = EmailBody + "<br />";



            EmailBody = EmailBody + "<br />";
            EmailBody = EmailBody + "<font></html>";
            objMsg.Body = EmailBody;
            objMsg.IsBodyHtml = true;
            // The client is set to skip default credentials and then given explicit fixed
            // credentials, with SSL enabled.
            System.Net.Mail.SmtpClient objSMTPClient = new System.Net.Mail.SmtpClient();
            // Create the credentials
            objSMTPClient.UseDefaultCredentials = false;
            objSMTPClient.Host = SMTPServer;
            System.Net.NetworkCredential yourCreds = new System.Net.NetworkCredential();
            yourCreds.UserName = "notifications@mailer.example";
            yourCreds.Password = "YOUR_SMTP_PASSWORD";
            // Convert.ToInt32 turns a null Port into 0, which SmtpClient rejects with
            // ArgumentOutOfRangeException. Non-numeric text throws FormatException. Either
            // exception escapes the method, because this line is outside the try.
            objSMTPClient.Port = Convert.ToInt32(Port);
            objSMTPClient.EnableSsl = true;
            objSMTPClient.Credentials = yourCreds;
            try
            {
                // Only the send is guarded. A failed send is dropped with no retry and no log
                // entry.
                objSMTPClient.Send(objMsg);

            }
            catch (System.Exception exMail) { }
        }
       
       
        public System.Xml.XmlDocument myXML = new System.Xml.XmlDocument();
        /// <summary>
        /// strLineItem, strLineNo and strLineQty carry one purchase-order line from
        /// GETPO_InboundSAGE to CreatePurchaseInvoiceUPdatedByGroup, which reads them immediately
        /// after the call to build its "Auto" lines.
        /// </summary>
        public string strLineItem = "";
        public string strLineNo = "";
        public string strLineQty = "";
        /// <summary>
        /// Uses EOD_CONNSTRING when that variable is set, otherwise the default string.
        /// MultipleActiveResultSets lets one connection hold more than one open result at a time.
        /// </summary>
        public string ConnString = Environment.GetEnvironmentVariable("EOD_CONNSTRING") ?? "MultipleActiveResultSets=True;Data Source=sqlqa.example\\EMQA;Initial Catalog=XCarrier;User ID=QuabeNix;Password=YOUR_DB_PASSWORD";
        /// <summary>
        /// X3Url is the endpoint for every SOAP call in the class except those in
        /// CreatePurchaseInvoiceNew, which use X3LegacyUrl. Both URLs are read once per instance.
        /// </summary>
        public string X3Url = Environment.GetEnvironmentVariable("EOD_X3_URL") ?? "http://x3.example:8124/soap-generic/syracuse/collaboration/syracuse/CAdxWebServiceXmlCC";
        public string X3LegacyUrl = Environment.GetEnvironmentVariable("EOD_X3_LEGACY_URL") ?? "http://x3-legacy.example:28880/adxwsvc/services/CAdxWebServiceXmlCC?wsdl";
        /// <summary>
        /// Sends purchase-invoice requests grouped by scanned batch for shipments shipped in the
        /// last 30 days. For each batch it selects shipped, unmarked rows whose tracking number
        /// belongs to a manifested shipment. It posts one ZPW_PIHBT envelope with a line per row,
        /// marks those rows on an HTTP 200, then posts a ZPW_INBTRK tracking envelope for the same
        /// rows. It writes the JOB STARTED log marker; the JOB ENDED marker comes from
        /// CreatePurchaseInvoiceUPdatedByGroup.
        /// </summary>
        public void CreateBatchPurchaseInvoiceNew()
        {
            // The time parts are not zero-padded. A start at 09:05:07.042 appears after the date
            // as ":9:5:7 42", and there is no space between "AT" and the date.
            addquery("JOB STARTED AT" + DateTime.Today.ToString("yyyy-MM-dd") + ":" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + " " + DateTime.Now.Millisecond.ToString());
            try
            {
                
                string result = "";
                string soap = "";
                // The window runs from midnight 30 days before today to 23:59:59 today. Both
                // bounds are sent as text literals that SQL Server converts to compare with
                // SHIPDATE.
                DateTime fromdate = DateTime.Today.AddDays(-30);
                string fdate = fromdate.ToString("yyyy-MM-dd");
                string From_time = "00:00:00";
                string To_time = "23:59:59";
                string todate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                try
                {
                    // Two connections use the same string. myconn serves only the data adapters,
                    // which open and close it around each Fill. cnx serves only the updates, which
                    // open it when it is closed and close it after each command.
                    SqlConnection myconn = new SqlConnection(ConnString);
                    SqlConnection cnx = new SqlConnection(ConnString);
                    // DISTINCT returns each batch id once, even when the batch spans many shipment
                    // rows in the window.
                    string str = "select distinct(scannedbatchid) from XCARRIER_SUPPLIER_BATCH_SHIPMENTS where (SHIPDATE >='" + fdate + " " + From_time + "' and SHIPDATE <='" + todate + " " + To_time + "')";
                    SqlDataAdapter da = new SqlDataAdapter(str, myconn);
                    DataSet ds = new DataSet();
                    Console.Write(str);
                    addquery(str);
                    // Fill runs the query and creates Tables[0]. If it throws, the inner catch
                    // records the message and no batch is processed.
                    da.Fill(ds);
                    Console.Write(ds.Tables[0].Rows.Count.ToString());
                    addquery(ds.Tables[0].Rows.Count.ToString());
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                        {
                            // A row qualifies only if it has a shipping number, belongs to this
                            // batch, falls in the window, is Shipped, has a null HTSCODE, and
                            // carries a tracking number found among manifested, shipped shipments
                            // in the same window. The null-HTSCODE test is what makes reruns skip
                            // rows already set to MANIFESTEDUP below.
                            SqlDataAdapter da1 = new SqlDataAdapter("select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID=@ScannedBatchID and (SHIPDATE >='" + fdate + " " + From_time + "' and SHIPDATE <='" + todate + " " + To_time + "') and status='Shipped' and HTSCODE is null and TRACKING_NO in (select TRACKING_NUMBER from xcarrier_supplier_shipments where MANIFEST_ID<>'' and (SHIP_DATE >='" + fdate + " " + From_time + "' and SHIP_DATE <='" + todate + " " + To_time + "') and SHIPMENT_STATUS='Shipped')", myconn);
                            // Only the batch id is bound as a parameter. The date bounds are
                            // concatenated into the SQL text.
                            da1.SelectCommand.Parameters.AddWithValue("@ScannedBatchID", ds.Tables[0].Rows[j]["ScannedBatchID"].ToString());
                            DataSet ds1 = new DataSet();
                            Console.Write("select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID='" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + "' and (SHIPDATE >='" + fdate + " " + From_time + "' and SHIPDATE <='" + todate + " " + To_time + "') and status='Shipped' and HTSCODE is null and Requestno in (select delivery_num from xcarrier_supplier_shipments where MANIFEST_ID<>'')");
                            da1.Fill(ds1);
                            // The logged text inlines the batch id so the entry can be read as a
                            // complete query. The executed command binds the id as a parameter
                            // instead.
                            addquery("select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID='" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + "' and (SHIPDATE >='" + fdate + " " + From_time + "' and SHIPDATE <='" + todate + " " + To_time + "') and status='Shipped' and HTSCODE is null and TRACKING_NO in (select TRACKING_NUMBER from xcarrier_supplier_shipments where MANIFEST_ID<>'' and (SHIP_DATE >='" + fdate + " " + From_time + "' and SHIP_DATE <='" + todate + " " + To_time + "') and SHIPMENT_STATUS='Shipped')");
                            Console.Write(ds1.Tables[0].Rows.Count.ToString());
                            addquery(ds1.Tables[0].Rows.Count.ToString());
                            // A batch with no qualifying rows sends nothing and leaves its rows
                            // untouched.
                            if (ds1.Tables[0].Rows.Count > 0)
                            {
                                soap = "";
                                // The envelope begins with an XML declaration. The user and
                                // password elements are appended without trailing newlines, which
                                // affects only the layout.
                                soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                // This is the element addquery masks when the envelope is logged.
                                soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                soap = soap + "</callContext>" + System.Environment.NewLine;
                                // ZPW_PIHBT is the server-side program this envelope runs. Its
                                // lines go into a TAB with ID GRP1.
                                soap = soap + "<publicName xsi:type=\"xsd:string\">ZPW_PIHBT</publicName>" + System.Environment.NewLine;
                                soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                // lineno gives each LIN a 1-based NUM in query order, so three
                                // rows produce LIN 1, 2 and 3.
                                int lineno = 1;


                                for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                {



                                    soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                    // Fields are mapped as REQUESTNO to ZPOHNUM, MATERIALID to
                                    // ZITMREF, SHIPTOADDRESSLINE3 to ZITMLIN and QTY to ZITMQTY. A
                                    // DBNull value becomes an empty element, because
                                    // DBNull.ToString() returns an empty string.
                                    soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds1.Tables[0].Rows[ii]["REQUESTNO"].ToString() + "</FLD>" + System.Environment.NewLine;

                                    soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["MATERIALID"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZITMLIN\" >" + ds1.Tables[0].Rows[ii]["SHIPTOADDRESSLINE3"].ToString()  + "</FLD>" + System.Environment.NewLine;  
                                    soap = soap + "<FLD NAM=\"ZITMQTY\" >" + ds1.Tables[0].Rows[ii]["QTY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "</LIN>" + System.Environment.NewLine;
                                    lineno++;
                                }
                                soap = soap + "</TAB>" + System.Environment.NewLine;
                                // Closing the CDATA section after </PARAM> keeps the whole inner
                                // document as one text value of inputXml.
                                soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                soap = soap + "</wss:run>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                // The full envelope is logged through addquery, which masks the
                                // password before writing.
                                addquery(soap);
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\request";

                                    // The request file name combines the batch id and the loop
                                    // index. For example, batch B7 at index 2 gives
                                    // create_PI_request_B7_2.xml. Any failure to write the file is
                                    // swallowed and does not stop the send.
                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\create_PI_request_" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + "_" + j.ToString() + ".xml"))
                                    {

                                        outputFile.Write(soap);
                                    }

                                }
                                catch (Exception ex)
                                {
                                }




                                string User1 = "ws.user";
                                string pws = "YOUR_X3_PASSWORD";
                                // A new HttpWebRequest is created for each batch, because a
                                // request object can be sent only once.
                                System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                httpWRequest.Headers.Add("soapAction", ("\""));
                                httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                                httpWRequest.PreAuthenticate = true;
                                httpWRequest.Method = "POST";
                                httpWRequest.KeepAlive = true;
                                httpWRequest.ContentType = "text/xml;charset=UTF-8";
                                try
                                {
                                    // If opening or writing the request stream fails, the error is
                                    // swallowed here and the failure shows up when the response is
                                    // requested.
                                    System.IO.Stream os = httpWRequest.GetRequestStream();
                                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                    os.Write(bytes, 0, bytes.Length);
                                    os.Close();
                                }
                                catch (Exception ex)
                                { }
                                HttpWebResponse response = null;


                                // Network errors and error status codes both throw here. Only the
                                // latest message survives in the exception file, because each
                                // failure overwrites it.
                                try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\DeliveryEXCreatePI.xml"))
                                        {

                                            outputFile.Write(ex.Message.ToString());
                                        }
                                    }
                                    catch (Exception exx)
                                    { }

                                }

                                // Saving the reply, marking the rows and sending the tracking
                                // request all happen only when a response was obtained with status
                                // 200. The reply's content is not inspected to decide this.
                                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    System.IO.Stream s = response.GetResponseStream();
                                    System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                                    string Response = loResponseStream.ReadToEnd();

                                    XmlDocument xmlDoc = new XmlDocument();
                                    // LoadXml only checks that the reply is well-formed; the
                                    // parsed document is not used afterwards. Malformed text
                                    // throws, and through the inner catch it stops every remaining
                                    // batch before any rows are marked.
                                    xmlDoc.LoadXml(Response.ToString());
                                    addquery(Response.ToString());
                                    try
                                    {
                                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\response";
                                        // The response file uses the same batch-and-index naming
                                        // as the request file, so the two can be paired.
                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_PI_Response_" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + "_" + j.ToString() + ".xml"))
                                        {

                                            outputFile.Write(Response.ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                       
                                    // Each row is updated by its own command. A failing update is
                                    // skipped without stopping the others.
                                    for (int ij = 0; ij < ds1.Tables[0].Rows.Count; ij++)
                                    {
                                        try
                                        {
                                            // Setting HTSCODE to MANIFESTEDUP removes the row from
                                            // the null-HTSCODE filter on later runs. The match
                                            // uses four row values plus the batch id, so two
                                            // identical rows in a batch are both updated by either
                                            // command.
                                            SqlCommand myComm = new SqlCommand("UPDATE XCARRIER_SUPPLIER_BATCH_SHIPMENTS SET HTSCODE='MANIFESTEDUP' WHERE REQUESTNO=@REQUESTNO AND MATERIALID=@MATERIALID AND SHIPTOADDRESSLINE3=@SHIPTOADDRESSLINE3 AND QTY=@QTY and scannedbatchid=@ScannedBatchID", cnx);
                                            myComm.Parameters.AddWithValue("@REQUESTNO", ds1.Tables[0].Rows[ij]["REQUESTNO"].ToString());
                                            myComm.Parameters.AddWithValue("@MATERIALID", ds1.Tables[0].Rows[ij]["MATERIALID"].ToString());
                                            myComm.Parameters.AddWithValue("@SHIPTOADDRESSLINE3", ds1.Tables[0].Rows[ij]["SHIPTOADDRESSLINE3"].ToString());
                                            myComm.Parameters.AddWithValue("@QTY", ds1.Tables[0].Rows[ij]["QTY"].ToString());
                                            myComm.Parameters.AddWithValue("@ScannedBatchID", ds.Tables[0].Rows[j]["ScannedBatchID"].ToString());
                                            addquery("UPDATE XCARRIER_SUPPLIER_BATCH_SHIPMENTS SET HTSCODE='MANIFESTEDUP' WHERE REQUESTNO='" + ds1.Tables[0].Rows[ij]["REQUESTNO"].ToString() + "' AND MATERIALID='" + ds1.Tables[0].Rows[ij]["MATERIALID"].ToString() + "' AND SHIPTOADDRESSLINE3='" + ds1.Tables[0].Rows[ij]["SHIPTOADDRESSLINE3"].ToString() + "' AND QTY='" + ds1.Tables[0].Rows[ij]["QTY"].ToString() + "' and scannedbatchid='" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + "'");                                            
                                            // cnx is opened only when closed and is closed after
                                            // every update, so each row costs an open and a close.
                                            // Connection pooling keeps the reopen from creating a
                                            // new physical connection.
                                            if (cnx.State == ConnectionState.Closed)
                                                cnx.Open();
                                            myComm.ExecuteNonQuery();
                                            cnx.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                    // The tracking envelope is rebuilt from the rows fetched
                                    // before the update, not re-read from the database.
                                    soap = "";
                                    soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                    soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                    soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                    soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                    soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                    soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                    soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                    soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                    soap = soap + "</callContext>" + System.Environment.NewLine;
                                    // For each row, ZPW_INBTRK receives the request number,
                                    // material, tracking number and quantity, plus an empty ZBATCH
                                    // field.
                                    soap = soap + "<publicName xsi:type=\"xsd:string\">ZPW_INBTRK</publicName>" + System.Environment.NewLine;
                                    soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                    soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                    soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                    for (int ij = 0; ij < ds1.Tables[0].Rows.Count; ij++)
                                    {
                                        // NUM is the loop index plus one, which gives the same
                                        // numbering lineno produced in the invoice envelope.
                                        soap = soap + "<LIN NUM=\"" + (ij + 1).ToString() + "\">" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds1.Tables[0].Rows[ij]["REQUESTNO"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ij]["MATERIALID"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds1.Tables[0].Rows[ij]["TRACKING_NO"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + ds1.Tables[0].Rows[ij]["QTY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZBATCH\"></FLD>" + System.Environment.NewLine;
                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                    }
                                    soap = soap + "</TAB>" + System.Environment.NewLine;
                                    soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                    soap = soap + "</wss:run>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                    addquery(soap);
                                    try
                                    {
                                         string webFolder1 = @"C:\Quabenix\BatchTrackNo\request";

                                        // This file is named by batch id alone. The DISTINCT query
                                        // keeps that id unique within a run, and a later run
                                        // overwrites the file.
                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_BatchTrack_Request_" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + ".xml"))
                                        {

                                            outputFile.Write(soap);
                                        }
                                    }
                                    catch (Exception ex) { Console.Write(ex.Message); }
                                    
                                     User1 = "ws.user";
                                     pws = "YOUR_X3_PASSWORD";
                                    // A separate request object is needed because httpWRequest has
                                    // already been sent.
                                    HttpWebRequest httpWRequest1 = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                     svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                    httpWRequest1.Headers.Add("soapAction", ("\""));
                                    httpWRequest1.Headers.Add("Authorization", "Basic " + svcCredentials);
                                    httpWRequest1.PreAuthenticate = true;
                                    httpWRequest1.Method = "POST";
                                    httpWRequest1.KeepAlive = true;
                                    httpWRequest1.ContentType = "text/xml;charset=UTF-8";

                                    try
                                    {
                                        System.IO.Stream os = httpWRequest1.GetRequestStream();
                                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                        os.Write(bytes, 0, bytes.Length);
                                        os.Close();
                                    }
                                    catch (Exception ex)
                                    { }

                                    HttpWebResponse response1 = null;


                                    // Unlike the invoice call, a failed tracking call leaves no
                                    // file entry. The rows stay marked either way, so the tracking
                                    // request is not resent on a later run.
                                    try { response1 = (HttpWebResponse)httpWRequest1.GetResponse(); }
                                    catch (Exception ex)
                                    { }
                                    if (response1 != null && response1.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        System.IO.Stream s1 = response1.GetResponseStream();
                                        System.IO.StreamReader loResponseStream1 = new System.IO.StreamReader(s1);
                                        string Response1 = loResponseStream1.ReadToEnd();

                                        XmlDocument xmlDoc1 = new XmlDocument();
                                        xmlDoc1.LoadXml(Response1.ToString());
                                        addquery(Response1.ToString());
                                        // Only the unescaped resultXml text is kept and written to
                                        // file. A reply without that element throws and ends the
                                        // run through the inner catch.
                                        result = xmlDoc1.GetElementsByTagName("resultXml")[0].InnerText;
                                        try
                                        {
                                            string webFolder1 = @"C:\Quabenix\BatchTrackNo\response";

                                            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_BatchTrack_Response_" + ds.Tables[0].Rows[j]["ScannedBatchID"].ToString() + ".xml"))
                                            {

                                                outputFile.Write(result.ToString());
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        }
                       
                    }

                  
                catch (Exception e)
                {
                    // The inner catch wraps the whole batch loop, so one exception stops all
                    // remaining batches. Its message replaces the content of a fixed exception
                    // file that the other Create methods also write.
                    try
                    {
                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                        {

                            outputFile.Write(e.Message.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }

            }
            catch (Exception exc)
            {
                // The outer catch guards the date setup before the inner try and writes to the
                // same exception file.
                try
                {
                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                    {

                        outputFile.Write(exc.Message.ToString());
                    }
                }
                catch (Exception ex)
                {
                }
            }

   
        }
        /// <summary>
        /// Sends one ZPWPIH purchase-invoice envelope per shipment shipped in the last three days
        /// that is manifested, Shipped and still has a null LATITUDE, with one line per packed
        /// item. Both of its calls go to X3LegacyUrl, and it writes log entries but no request or
        /// response files. On a 200 reply it sets LATITUDE to MANIFESTEDUP and sends a ZPWPOTRACK
        /// envelope with each item's package tracking number.
        /// </summary>
        public void CreatePurchaseInvoiceNew()
        {
            try {

                string result = "";
                string soap = "";
                // The window covers four calendar dates: from midnight three days before today
                // through 23:59:59 today, compared with SHIP_DATE.
                DateTime fromdate = DateTime.Today.AddDays(-3);
                string fdate = fromdate.ToString("yyyy-MM-dd");
                string From_time = "00:00:00";
                string To_time = "23:59:59";
                string todate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                try {
                    SqlConnection myconn = new SqlConnection(ConnString);
                    SqlConnection cnx = new SqlConnection(ConnString);
                    string str = "";
                    // LATITUDE serves as the sent marker. Only rows where it is still null are
                    // picked, and the update below fills it.
                    str = "SELECT * FROM XCARRIER_SUPPLIER_SHIPMENTS where (XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE >='" + fdate + " " + From_time + "' and XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE <='" + todate + " " + To_time + "') and not XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_ID is null and XCARRIER_SUPPLIER_SHIPMENTS.SHIPMENT_STATUS='Shipped' and XCARRIER_SUPPLIER_SHIPMENTS.LATITUDE is null";
                    SqlDataAdapter da = new SqlDataAdapter(str, myconn);
                    DataSet ds = new DataSet();
                    Console.Write(str);
                    // Here the query is logged after Fill, so a failing query is not logged. The
                    // exception file holds its error message instead.
                    da.Fill(ds);
                    addquery(str);
                    Console.Write(ds.Tables[0].Rows.Count.ToString());
                    addquery(ds.Tables[0].Rows.Count.ToString());
                    if (ds.Tables[0].Rows.Count > 0) {
                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++) {
                            // The envelope is started before the items are fetched. A shipment
                            // with no packed items still sends an envelope with an empty GRP1
                            // table.
                            soap = "";
                            soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                            soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                            soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                            soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                            soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                            soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                            soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                            soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                            soap = soap + "</callContext>" + System.Environment.NewLine;
                             soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWPIH</publicName>" + System.Environment.NewLine;
                            soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                            soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                            soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                            int lineno = 1;
                            DataSet ds1 = new DataSet();
                            try {
                                string query = "";
                                // The join goes from shipment to package by SHIPPING_NUM and from
                                // package to packing item by HANDLING_UNIT. It returns one row per
                                // item per package, each carrying that package's tracking number.
                                query = "SELECT dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.HANDLING_UNIT, dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.TRACKING_NUM, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.ITEMNUM,dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.PRODUCT_NUM, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.ITEM_DESCRIPTION,dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.PARTIAL_QUANTITY, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.SERIAL_NUM FROM dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER INNER JOIN dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER ON dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.HANDLING_UNIT = dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.HANDLING_UNIT INNER JOIN dbo.XCARRIER_SUPPLIER_SHIPMENTS ON dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.SHIPPING_NUM = dbo.XCARRIER_SUPPLIER_SHIPMENTS.SHIPPING_NUM where dbo.XCARRIER_SUPPLIER_SHIPMENTS.SHIPPING_NUM=@SHIPPING_NUM";
                                SqlDataAdapter da1 = new SqlDataAdapter(query, myconn);
                                da1.SelectCommand.Parameters.AddWithValue("@SHIPPING_NUM", ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString());
                               
                                // If this fetch fails, the error is swallowed and ds1 holds no
                                // table. Tables[0] below then throws IndexOutOfRangeException, and
                                // the inner catch ends the whole run.
                                da1.Fill(ds1);
                            }
                            catch (Exception lk) {
                            }
                            for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++) {
                                soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                // Every line carries the shipment's DELIVERY_NUM as ZPOHNUM. The
                                // item fields come from the joined rows: ITEMNUM to ZITMREF,
                                // PRODUCT_NUM to ZITMLIN, PARTIAL_QUANTITY to ZITMQTY. An item
                                // packed into two packages therefore produces two lines, one per
                                // partial quantity.
                                soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                soap = soap + "<FLD NAM=\"ZITMLIN\" >" + ds1.Tables[0].Rows[ii]["PRODUCT_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                soap = soap + "<FLD NAM=\"ZITMQTY\" >" + ds1.Tables[0].Rows[ii]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                soap = soap + "</LIN>" + System.Environment.NewLine;
                                lineno++;
                            }
                            soap = soap + "</TAB>" + System.Environment.NewLine;
                            soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                            soap = soap + "</wss:run>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                            addquery(soap);

                            string User1 = "ws.user";
                            string pws = "YOUR_X3_PASSWORD";
                            // This method is the only place that posts to X3LegacyUrl.
                            System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3LegacyUrl);

                            string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                            httpWRequest.Headers.Add("soapAction", ("\""));
                            httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                            httpWRequest.PreAuthenticate = true;
                            httpWRequest.Method = "POST";
                            httpWRequest.KeepAlive = true;
                            httpWRequest.ContentType = "text/xml;charset=UTF-8";
                            try {
                                System.IO.Stream os = httpWRequest.GetRequestStream();
                                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                os.Write(bytes, 0, bytes.Length);
                                os.Close();
                            }
                            catch (Exception ex)
                            { }
                            HttpWebResponse response = null;


                            // An error status or network failure leaves response null and skips
                            // both the marking and the tracking call. The shipment is then picked
                            // up again on the next run, as long as it is still inside the date
                            // window.
                            try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                            catch (Exception ex) { 
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                                   
                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\DeliveryEXCreatePI.xml"))
                                    {

                                        outputFile.Write(ex.Message.ToString());
                                    }
                                }
                                catch (Exception exx)
                                { }

                            }
                            
                            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK) {
                                System.IO.Stream s = response.GetResponseStream();
                                System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                                string Response = loResponseStream.ReadToEnd();

                                XmlDocument xmlDoc = new XmlDocument();
                                // The reply is parsed only to confirm it is well-formed. A parse
                                // failure ends the run through the inner catch before LATITUDE is
                                // set.
                                xmlDoc.LoadXml(Response.ToString());
                                addquery(Response.ToString());
                                try
                                {
                                    // The update matches this shipment's DELIVERY_NUM and
                                    // SHIPPING_NUM. If it fails, the error is swallowed and the
                                    // tracking call below still goes out, while the shipment
                                    // remains pending for the next run.
                                    SqlCommand myComm = new SqlCommand("UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM=@DELIVERY_NUM and SHIPPING_NUM=@SHIPPING_NUM", cnx);
                                    myComm.Parameters.AddWithValue("@DELIVERY_NUM", ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString());
                                    myComm.Parameters.AddWithValue("@SHIPPING_NUM", ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString());
                                    addquery("UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM='" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "' and SHIPPING_NUM='" + ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString() + "'");
                                    if (cnx.State == ConnectionState.Closed)
                                        cnx.Open();
                                    myComm.ExecuteNonQuery();
                                    cnx.Close();
                                }
                                catch (Exception ex) {
                                }
                                    // The tracking envelope reuses ds1 from the invoice step, so
                                    // it lists the same items in the same order.
                                    soap = "";
                                    soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                    soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                    soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                    soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                    soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                    soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                    soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                    soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                    soap = soap + "</callContext>" + System.Environment.NewLine;
                                    soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + System.Environment.NewLine;
                                    soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                    soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                    soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                    for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                    {
                                        // NUM is the 1-based row position. ZTRACKCODE takes the
                                        // package tracking number from the join, and ZPOPLIN
                                        // repeats the PRODUCT_NUM that was sent as ZITMLIN in the
                                        // invoice envelope.
                                        soap = soap + "<LIN NUM=\"" + (ii + 1).ToString() + "\">" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds1.Tables[0].Rows[ii]["TRACKING_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + ds1.Tables[0].Rows[ii]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOPLIN\">" + ds1.Tables[0].Rows[ii]["PRODUCT_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                    }
                                    soap = soap + "</TAB>" + System.Environment.NewLine;
                                    soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                    soap = soap + "</wss:run>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                    addquery(soap);
                                    User1 = "ws.user";
                                    pws = "YOUR_X3_PASSWORD";
                                     // httpWRequest is reassigned to a fresh request, because the
                                     // first one has already been sent.
                                     httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3LegacyUrl);

                                    svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                    httpWRequest.Headers.Add("soapAction", ("\""));
                                    httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                                    httpWRequest.PreAuthenticate = true;
                                    httpWRequest.Method = "POST";
                                    httpWRequest.KeepAlive = true;
                                    httpWRequest.ContentType = "text/xml;charset=UTF-8";

                                    try
                                    {
                                        System.IO.Stream os = httpWRequest.GetRequestStream();
                                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                        os.Write(bytes, 0, bytes.Length);
                                        os.Close();
                                    }
                                    catch (Exception ex)
                                    { }

                                    HttpWebResponse response1 = null;


                                    // Tracking failures are ignored entirely. Since the shipment
                                    // is already marked, its tracking request is not sent again.
                                    try { response1 = (HttpWebResponse)httpWRequest.GetResponse(); }
                                    catch (Exception ex)
                                    { }
                                    if (response1 != null && response1.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        System.IO.Stream s1 = response1.GetResponseStream();
                                        System.IO.StreamReader loResponseStream1 = new System.IO.StreamReader(s1);
                                        string Response1 = loResponseStream1.ReadToEnd();

                                        XmlDocument xmlDoc1 = new XmlDocument();
                                        xmlDoc1.LoadXml(Response1.ToString());
                                        addquery(Response1.ToString());
                                        // A reply without a resultXml element throws here and ends
                                        // the run through the inner catch.
                                        result = xmlDoc1.GetElementsByTagName("resultXml")[0].InnerText;
                                    }

                            }
                        }
                    }
                }
                catch (Exception exx)
                {
                    // One exception from any shipment stops all the rest. The message overwrites
                    // the exception file shared with the other Create methods.
                    try
                    {
                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                        
                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                        {

                            outputFile.Write(exx.Message.ToString());
                        }
                    }
                    catch (Exception ex)
                    { }

                   
                }


            }
            catch (Exception exc)
            {
                // The outer catch covers only the date setup and writes to the same exception
                // file.
                try {
                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                  
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                    {

                        outputFile.Write(exc.Message.ToString());
                    }
                }
                catch (Exception exa) { }
               
            }

        }
        /// <summary>
        /// Sends one ZPWPIH invoice envelope per shipment manifested in the last three days, with
        /// each item's quantities summed across all of the shipment's packages. On a 200 reply it
        /// sets LATITUDE to MANIFESTEDUP and sends a ZPWPOTRACK envelope. Rows whose ITEMNUM is
        /// "Auto" are resolved through GETPO_InboundSAGE, which must run before the shared fields
        /// are read. Shipments with no packages are skipped. The method ends by logging the JOB
        /// ENDED marker.
        /// </summary>
        public void CreatePurchaseInvoiceUPdatedByGroup()
        {
            try
            {

                string result = "";
                string soap = "";
                string recordcheck = "";
                // This uses the same three-day window as CreatePurchaseInvoiceNew, but tests it
                // against MANIFEST_DATETIME rather than SHIP_DATE.
                DateTime fromdate = DateTime.Today.AddDays(-3);
                string fdate = fromdate.ToString("yyyy-MM-dd");
                string From_time = "00:00:00";
                string To_time = "23:59:59";
                string todate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                try
                {
                    SqlConnection myconn = new SqlConnection(ConnString);
                    SqlConnection cnx = new SqlConnection(ConnString);
                    string str = "";
                    str = "SELECT * FROM XCARRIER_SUPPLIER_SHIPMENTS where (XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_DATETIME >='" + fdate + " " + From_time + "' and XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_DATETIME <='" + todate + " " + To_time + "') and not XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_ID is null and XCARRIER_SUPPLIER_SHIPMENTS.SHIPMENT_STATUS='Shipped' and XCARRIER_SUPPLIER_SHIPMENTS.LATITUDE is null";
                    SqlDataAdapter da = new SqlDataAdapter(str, myconn);
                    DataSet ds = new DataSet();
                    Console.Write(str);
                    // The query is logged both before and after Fill, so a successful run shows it
                    // twice and a failing one shows it once.
                    addquery(str);
                    da.Fill(ds);
                    addquery(str);
                    Console.Write(ds.Tables[0].Rows.Count.ToString());
                    addquery(ds.Tables[0].Rows.Count.ToString());
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                        {
                            // The shared fields are cleared for each shipment. If
                            // GETPO_InboundSAGE fails, an "Auto" line therefore gets empty values
                            // rather than a previous shipment's lookup.
                            strLineItem = "";
                            strLineNo = "";
                            strLineQty = "";

                            recordcheck = "";
                            soap = "";
                            soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                            soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                            soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                            soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                            soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                            soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                            soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                            soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                            soap = soap + "</callContext>" + System.Environment.NewLine;
                            soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWPIH</publicName>" + System.Environment.NewLine;
                            soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                            soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                            soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                            int lineno = 1;
                            DataSet ds1 = new DataSet();
                            DataSet ds2 = new DataSet();
                            DataSet ds3 = new DataSet();
                            string HandlingUnitParams = "";
                            try
                            {
                                string query = "";
                                // ds3 lists the shipment's packages. It supplies the handling
                                // units for the queries below and, by position, the tracking codes
                                // for the second envelope.
                                query = "SELECT * FROM XCARRIER_SUPPLIER_PACKAGE_MASTER where SHIPPING_NUM=@SHIPPING_NUM";
                                SqlDataAdapter da3 = new SqlDataAdapter(query, myconn);
                                da3.SelectCommand.Parameters.AddWithValue("@SHIPPING_NUM", ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString());
                                da3.Fill(ds3);

                                if (ds3.Tables[0].Rows.Count > 0)
                                {
                                    for (int qq = 0; qq <= ds3.Tables[0].Rows.Count - 1; qq++)
                                    {
                                        // Builds one parameter name per package. For example,
                                        // three packages give "@HU0,@HU1,@HU2,", and the Substring
                                        // below drops the trailing comma, leaving "@HU0,@HU1,@HU2"
                                        // for the IN list.
                                        HandlingUnitParams = HandlingUnitParams + "@HU" + qq.ToString() + ",";
                                    }
                                    HandlingUnitParams = HandlingUnitParams.Substring(0, HandlingUnitParams.Length - 1);
                                }
                                else
                                    continue;
                                string queryq1;
                                queryq1 = "";
                                // Quantities are summed per ITEMNUM and PRODUCT_NUM across all
                                // packages. An item split as 2 and 3 across two packages yields
                                // one row with PARTIAL_QUANTITY 5.
                                queryq1 = "select distinct ITEMNUM, sum(PARTIAL_QUANTITY)as PARTIAL_QUANTITY,PRODUCT_NUM from XCARRIER_SUPPLIER_PACKINGITEMS_MASTER where HANDLING_UNIT in (" + HandlingUnitParams + ") group by ITEMNUM,PRODUCT_NUM";
                                SqlDataAdapter da1 = new SqlDataAdapter(queryq1, myconn);
                                // Each @HUn is bound to the HANDLING_UNIT of package n, matching
                                // the names built above. The values are bound again for the second
                                // adapter, because a parameter object belongs to a single command.
                                for (int qq = 0; qq < ds3.Tables[0].Rows.Count; qq++)
                                    da1.SelectCommand.Parameters.AddWithValue("@HU" + qq.ToString(), ds3.Tables[0].Rows[qq]["HANDLING_UNIT"].ToString());
                                da1.Fill(ds1);
                                string queryq2 = "";
                                queryq2 = "select TRACKING_NUM,* from XCARRIER_SUPPLIER_PACKAGE_MASTER where  HANDLING_UNIT in  (" + HandlingUnitParams + ")";
                                SqlDataAdapter da2 = new SqlDataAdapter(queryq2, myconn);
                                for (int qq = 0; qq < ds3.Tables[0].Rows.Count; qq++)
                                    da2.SelectCommand.Parameters.AddWithValue("@HU" + qq.ToString(), ds3.Tables[0].Rows[qq]["HANDLING_UNIT"].ToString());
                                da2.Fill(ds2);
                            }
                            catch (Exception)
                            {
                                // Rethrowing passes any query failure to the method's inner catch,
                                // which ends the whole run.
                                throw;
                            }
                            for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                            {
                                // A row whose ITEMNUM is the literal "Auto" is replaced by a line
                                // from the purchase-order lookup, but only when it is the first
                                // grouped row. An "Auto" row at any other position adds no line.
                                if (ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() == "Auto")
                                {
                                    if (ii == 0)
                                    {
                                        // The returned XML is discarded; the call is made for its
                                        // effect on strLineItem, strLineNo and strLineQty, which
                                        // the next lines read. If the lookup fails, those stay
                                        // empty and a line with empty values is sent.
                                        GETPO_InboundSAGE(ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString(), "");
                                        soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + strLineItem + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMLIN\" >" + strLineNo + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMQTY\" >" + strLineQty + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                        // lineno advances only when a line is written, so the
                                        // numbering stays contiguous. For example, rows Auto, X, Y
                                        // give LIN 1 from the lookup, then LIN 2 and LIN 3.
                                        lineno++;
                                    }
                                }
                                else
                                {
                                    soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    // For ordinary rows, the grouped values go straight into the
                                    // line: ITEMNUM, PRODUCT_NUM and the summed PARTIAL_QUANTITY.
                                    soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZITMLIN\" >" + ds1.Tables[0].Rows[ii]["PRODUCT_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZITMQTY\" >" + ds1.Tables[0].Rows[ii]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "</LIN>" + System.Environment.NewLine;
                                    lineno++;
                                }
                            }
                            soap = soap + "</TAB>" + System.Environment.NewLine;
                            soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                            soap = soap + "</wss:run>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                            addquery(soap);
                            try
                            {
                                string webFolder1 = @"C:\Quabenix\request";

                                // The request file is named by DELIVERY_NUM, so two shipments for
                                // the same delivery write to the same file, and the later one
                                // replaces the earlier.
                                using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\create_PI_PO_request_" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + ".xml"))
                                {

                                    outputFile.Write(soap);
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            string User1 = "ws.user";
                            string pws = "YOUR_X3_PASSWORD";
                            System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                            string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                            httpWRequest.Headers.Add("soapAction", ("\""));
                            httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                            httpWRequest.PreAuthenticate = true;
                            httpWRequest.Method = "POST";
                            httpWRequest.KeepAlive = true;
                            httpWRequest.ContentType = "text/xml;charset=UTF-8";
                            try
                            {
                                System.IO.Stream os = httpWRequest.GetRequestStream();
                                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                os.Write(bytes, 0, bytes.Length);
                                os.Close();
                            }
                            catch (Exception ex)
                            { }
                            HttpWebResponse response = null;


                            // As in the other methods, an error status throws here and leaves
                            // response null. The shipment is then neither marked nor tracked, and
                            // stays pending.
                            try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                            catch (Exception ex)
                            {
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\DeliveryEXCreatePI.xml"))
                                    {

                                        outputFile.Write(ex.Message.ToString());
                                    }
                                }
                                catch (Exception exx)
                                { }

                            }

                            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                System.IO.Stream s = response.GetResponseStream();
                                System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                                string Response = loResponseStream.ReadToEnd();

                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(Response.ToString());
                                addquery(Response.ToString());

                                // Extracts the text after "|Creation of " in the raw reply. It
                                // takes 22 characters starting at the marker and removes the
                                // 13-character prefix, leaving 9. Example: "|Creation of ABC123456
                                // ..." yields "ABC123456". If fewer than 22 characters remain
                                // after the marker, Substring throws and the inner catch ends the
                                // run before the shipment is marked.
                                if (Response.Contains("|Creation of"))
                                {
                                    string stringToCheck = "|Creation of";
                                    string pOvalue = string.Empty;
                                    int index = Response.IndexOf(stringToCheck);
                                    if (index >= 0)
                                    {
                                        pOvalue = Response.Substring(index, 22); 
                                        pOvalue = pOvalue.Replace("|Creation of ", "");
                                    }
                                    recordcheck = pOvalue;
                                }
                                try
                                {                                 
                                    // The shipment is marked on any 200 reply, whether or not the
                                    // creation text was found.
                                    SqlCommand myComm = new SqlCommand("UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM=@DELIVERY_NUM and SHIPPING_NUM=@SHIPPING_NUM", cnx);
                                    myComm.Parameters.AddWithValue("@DELIVERY_NUM", ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString());
                                    myComm.Parameters.AddWithValue("@SHIPPING_NUM", ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString());
                                    addquery("UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM='" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "' and SHIPPING_NUM='" + ds.Tables[0].Rows[j]["SHIPPING_NUM"].ToString() + "'");
                                    if (cnx.State == ConnectionState.Closed)
                                        cnx.Open();
                                    myComm.ExecuteNonQuery();
                                    cnx.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                soap = "";
                                soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                soap = soap + "</callContext>" + System.Environment.NewLine;
                                soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + System.Environment.NewLine;
                                soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                // The tracking loop follows the same "Auto" rule as the invoice
                                // loop, but NUM is the row position plus one, so a skipped row
                                // leaves a gap. For example, rows X, Auto, Y give LIN 1 and LIN 3.
                                for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                {
                                    if (ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() == "Auto")
                                    {
                                        if (ii == 0)
                                        {
                                            soap = soap + "<LIN NUM=\"" + (ii + 1).ToString() + "\">" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            // For the looked-up line, strLineQty fills ZTDLQTY and
                                            // strLineNo fills ZPOPLIN. In the invoice envelope
                                            // these two values went to ZITMQTY and ZITMLIN.
                                            soap = soap + "<FLD NAM=\"ZITMREF\" >" + strLineItem + "</FLD>" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + strLineQty + "</FLD>" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZPOPLIN\">" + strLineNo + "</FLD>" + System.Environment.NewLine;
                                            try
                                            {
                                                // Tracking codes are matched to item rows by
                                                // position in the package list. For example, with
                                                // two packages and three item rows, rows 0 and 1 use
                                                // package tracking numbers. Row 2 throws
                                                // IndexOutOfRangeException, and the catch uses the
                                                // shipment's TRACKING_NUMBER instead.
                                                soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds3.Tables[0].Rows[ii]["TRACKING_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            }
                                            catch (Exception ex)
                                            { soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds.Tables[0].Rows[j]["TRACKING_NUMBER"].ToString() + "</FLD>" + System.Environment.NewLine; }
                                            soap = soap + "</LIN>" + System.Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                            soap = soap + "<LIN NUM=\"" + (ii + 1).ToString() + "\">" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ITEMNUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            // Ordinary rows send the summed PARTIAL_QUANTITY as
                                            // ZTDLQTY and PRODUCT_NUM as ZPOPLIN.
                                            soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + ds1.Tables[0].Rows[ii]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            soap = soap + "<FLD NAM=\"ZPOPLIN\">" + ds1.Tables[0].Rows[ii]["PRODUCT_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            try
                                            {
                                                soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds3.Tables[0].Rows[ii]["TRACKING_NUM"].ToString() + "</FLD>" + System.Environment.NewLine;
                                            }
                                            catch (Exception ex)
                                            { soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds.Tables[0].Rows[j]["TRACKING_NUMBER"].ToString() + "</FLD>" + System.Environment.NewLine; }
                                            soap = soap + "</LIN>" + System.Environment.NewLine;
                                    }
                                   
                                }
                                soap = soap + "</TAB>" + System.Environment.NewLine;
                                soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                soap = soap + "</wss:run>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                addquery(soap);
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\request";

                                    // This file is named by DELIVERY_NUM, like the invoice request
                                    // file, but with a different prefix, so the two do not
                                    // collide.
                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_PO_Track_Request_" + ds.Tables[0].Rows[j]["DELIVERY_NUM"].ToString() + ".xml"))
                                    {

                                        outputFile.Write(soap);
                                    }
                                }
                                catch (Exception ex) { Console.Write(ex.Message); }
                                 User1 = "ws.user";
                                 pws = "YOUR_X3_PASSWORD";
                                System.Net.HttpWebRequest httpWRequest1 = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                 svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                httpWRequest1.Headers.Add("soapAction", ("\""));
                                httpWRequest1.Headers.Add("Authorization", "Basic " + svcCredentials);
                                httpWRequest1.PreAuthenticate = true;
                                httpWRequest1.Method = "POST";
                                httpWRequest1.KeepAlive = true;
                                httpWRequest1.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    System.IO.Stream os = httpWRequest1.GetRequestStream();
                                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                    os.Write(bytes, 0, bytes.Length);
                                    os.Close();
                                }
                                catch (Exception ex)
                                { }

                                HttpWebResponse response1 = null;


                                // Tracking call errors are dropped. The shipment is already
                                // marked, so it will not be resent.
                                try { response1 = (HttpWebResponse)httpWRequest1.GetResponse(); }
                                catch (Exception ex)
                                { }
                                if (response1 != null && response1.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    System.IO.Stream s1 = response1.GetResponseStream();
                                    System.IO.StreamReader loResponseStream1 = new System.IO.StreamReader(s1);
                                    string Response1 = loResponseStream1.ReadToEnd();

                                    XmlDocument xmlDoc1 = new XmlDocument();
                                    xmlDoc1.LoadXml(Response1.ToString());
                                    addquery(Response1.ToString());
                                    // A reply lacking resultXml throws here. That stops the
                                    // remaining shipments and also skips nothing beyond the end
                                    // marker, which is still logged.
                                    result = xmlDoc1.GetElementsByTagName("resultXml")[0].InnerText;
                                }
                            }
                        }
                    }
                }
                catch (Exception exx)
                {
                    // Any exception in the shipment loop lands here, ending processing for the
                    // remaining shipments. Its message overwrites the shared exception file.
                    try
                    {
                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                        {

                            outputFile.Write(exx.Message.ToString());
                        }
                    }
                    catch (Exception ex)
                    { }


                }



            }
            catch (Exception exc)
            {
                try
                {
                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                    {

                        outputFile.Write(exc.Message.ToString());
                    }
                }
                catch (Exception exa) { }

            }
            // The end marker uses the same unpadded time format as the start marker. It is written
            // even after a failure, because both catches fall through to this line.
            addquery("JOB ENDED AT" + DateTime.Today.ToString("yyyy-MM-dd") + ":" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + " " + DateTime.Now.Millisecond.ToString());
        }
        /// <summary>
        /// Sends invoice envelopes for EDI rows that have a BatchNo and no PIStatus, one envelope
        /// per distinct BatchNo and InvoiceNo pair. It uses ZPWUPD when the pair has an invoice
        /// number and ZPW_PIHBT otherwise. On a 200 reply it sets PIStatus to True for the whole
        /// batch and posts a ZPW_INBTRK tracking envelope. There is no date window; PIStatus alone
        /// decides what is pending.
        /// </summary>
        public void CreateBatchPurchaseInvoiceEDI()
        {
            try
            {

                string result = "";
                string soap = "";
                try
                {
                    SqlConnection myconn = new SqlConnection(ConnString);
                    SqlConnection cnx = new SqlConnection(ConnString);
                    // Grouping by InvoiceNo and BatchNo gives one outer row per pair. Example:
                    // batch B with invoices I1 and I2 yields two outer rows. The per-batch query
                    // below ignores InvoiceNo, so the first pass sends all of B's rows, and once a
                    // 200 reply marks B, the second pass finds none and sends nothing.
                    string str = "select distinct BatchNo, InvoiceNo from XCARRIER_EDI_BATCH_STANDARD where  PIStatus is NULL and not BatchNo is NULL group by InvoiceNo , batchno";
                    SqlDataAdapter da = new SqlDataAdapter(str, myconn);
                    DataSet ds = new DataSet();
                    Console.Write(str);
                    addquery(str);
                    da.Fill(ds);
                    Console.Write(ds.Tables[0].Rows.Count.ToString());
                    addquery(ds.Tables[0].Rows.Count.ToString());
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                        {
                            // Selects every pending row of the batch, regardless of which invoice
                            // number it carries.
                            SqlDataAdapter da1 = new SqlDataAdapter("select * from XCARRIER_EDI_BATCH_STANDARD where BatchNo=@BatchNo and PIStatus is NULL", myconn);
                            da1.SelectCommand.Parameters.AddWithValue("@BatchNo", ds.Tables[0].Rows[j]["BatchNo"].ToString());
                            DataSet ds1 = new DataSet();
                            da1.Fill(ds1);
                            Console.Write(ds1.Tables[0].Rows.Count.ToString());
                            // A batch with no pending rows left, for example because an earlier
                            // pair in this run already marked it, is skipped.
                            if (ds1.Tables[0].Rows.Count > 0)
                            {
                                soap = "";
                                soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                soap = soap + "</callContext>" + System.Environment.NewLine;
                                // InvoiceNo selects the program: a non-empty value chooses ZPWUPD
                                // and adds ZBPRVCR to each line. A NULL reads as empty through
                                // DBNull.ToString() and chooses ZPW_PIHBT.
                                if (ds.Tables[0].Rows[j]["InvoiceNo"].ToString() != "")
                                    soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + System.Environment.NewLine;
                                else
                                    soap = soap + "<publicName xsi:type=\"xsd:string\">ZPW_PIHBT</publicName>" + System.Environment.NewLine;
                                soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                int lineno = 1;


                                for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                {



                                    soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                    // Fields are mapped as PONo to ZPOHNUM, ItemNo to ZITMREF,
                                    // Line_No to ZITMLIN and Quantity to ZITMQTY, numbered from 1
                                    // in query order.
                                    soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds1.Tables[0].Rows[ii]["PONo"].ToString() + "</FLD>" + System.Environment.NewLine;

                                    soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ItemNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZITMLIN\" >" + ds1.Tables[0].Rows[ii]["Line_No"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "<FLD NAM=\"ZITMQTY\" >" + ds1.Tables[0].Rows[ii]["Quantity"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    if (ds.Tables[0].Rows[j]["InvoiceNo"].ToString() != "")
                                        soap = soap + "<FLD NAM=\"ZBPRVCR\" >" + ds1.Tables[0].Rows[ii]["InvoiceNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                    soap = soap + "</LIN>" + System.Environment.NewLine;
                                    lineno++;
                                }
                                soap = soap + "</TAB>" + System.Environment.NewLine;
                                soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                soap = soap + "</wss:run>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                addquery(soap);
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\request";

                                    // The request file name combines BatchNo and the loop index. A
                                    // batch that appears twice in the outer list therefore gets
                                    // two distinct file names.
                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\create_PI_request_" + ds.Tables[0].Rows[j]["BatchNo"].ToString() + "_" + j.ToString() + ".xml"))
                                    {

                                        outputFile.Write(soap);
                                    }

                                }
                                catch (Exception ex)
                                {
                                }




                                string User1 = "ws.user";
                                string pws = "YOUR_X3_PASSWORD";
                                System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                httpWRequest.Headers.Add("soapAction", ("\""));
                                httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                                httpWRequest.PreAuthenticate = true;
                                httpWRequest.Method = "POST";
                                httpWRequest.KeepAlive = true;
                                httpWRequest.ContentType = "text/xml;charset=UTF-8";
                                try
                                {
                                    System.IO.Stream os = httpWRequest.GetRequestStream();
                                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                    os.Write(bytes, 0, bytes.Length);
                                    os.Close();
                                }
                                catch (Exception ex)
                                { }
                                HttpWebResponse response = null;


                                // Network errors and error statuses both throw here. The message
                                // overwrites the same fixed exception file used by the other
                                // invoice calls.
                                try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\DeliveryEXCreatePI.xml"))
                                        {

                                            outputFile.Write(ex.Message.ToString());
                                        }
                                    }
                                    catch (Exception exx)
                                    { }

                                }

                                // The batch is marked and tracked only when a 200 reply arrived.
                                // Otherwise it stays pending and is sent again on the next run.
                                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    System.IO.Stream s = response.GetResponseStream();
                                    System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                                    string Response = loResponseStream.ReadToEnd();

                                    XmlDocument xmlDoc = new XmlDocument();
                                    // A malformed reply throws here and, through the inner catch,
                                    // ends the run before the batch is marked.
                                    xmlDoc.LoadXml(Response.ToString());
                                    addquery(Response.ToString());
                                    try
                                    {
                                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\response";
                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_PI_Response_" + ds.Tables[0].Rows[j]["BatchNo"].ToString() + "_" + j.ToString() + ".xml"))
                                        {

                                            outputFile.Write(Response.ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    try
                                    {
                                       
                                        // PIStatus is set to 'True' on every row of the batch,
                                        // whatever its invoice number, which removes all of them
                                        // from both pending queries.
                                        SqlCommand myComm = new SqlCommand("UPDATE XCARRIER_EDI_BATCH_STANDARD SET PIStatus='True' WHERE BatchNo=@BatchNo", cnx);
                                        myComm.Parameters.AddWithValue("@BatchNo", ds.Tables[0].Rows[j]["BatchNo"].ToString());
                                        if (cnx.State == ConnectionState.Closed)
                                            cnx.Open();
                                        myComm.ExecuteNonQuery();
                                        cnx.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    soap = "";
                                    soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                    soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                    soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                    soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                    soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                    soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                    soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                    soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                    soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                    soap = soap + "</callContext>" + System.Environment.NewLine;
                                    // The tracking envelope is built from the rows fetched before
                                    // the update, so it lists exactly the lines that were just
                                    // invoiced.
                                    soap = soap + "<publicName xsi:type=\"xsd:string\">ZPW_INBTRK</publicName>" + System.Environment.NewLine;
                                    soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                    soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                    soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                                    for (int ij = 0; ij < ds1.Tables[0].Rows.Count; ij++)
                                    {
                                        soap = soap + "<LIN NUM=\"" + (ij + 1).ToString() + "\">" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds1.Tables[0].Rows[ij]["PONo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ij]["ItemNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        // Each line sends the row's TrackingNo and Quantity, plus
                                        // an empty ZBATCH field.
                                        soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds1.Tables[0].Rows[ij]["TrackingNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + ds1.Tables[0].Rows[ij]["Quantity"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZBATCH\"></FLD>" + System.Environment.NewLine;
                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                    }
                                    soap = soap + "</TAB>" + System.Environment.NewLine;
                                    soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                    soap = soap + "</wss:run>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                    soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                    addquery(soap);
                                    try
                                    {
                                        string webFolder1 = @"C:\Quabenix\BatchTrackNo\request";

                                        // This file is named by BatchNo only. When a batch appears
                                        // twice in the outer list, the second pass sends nothing,
                                        // so in practice one file is written per batch per run.
                                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_BatchTrack_Request_" + ds.Tables[0].Rows[j]["BatchNo"].ToString() + ".xml"))
                                        {

                                            outputFile.Write(soap);
                                        }
                                    }
                                    catch (Exception ex) { Console.Write(ex.Message); }

                                    User1 = "ws.user";
                                    pws = "YOUR_X3_PASSWORD";
                                    System.Net.HttpWebRequest httpWRequest1 = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                    svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                    httpWRequest1.Headers.Add("soapAction", ("\""));
                                    httpWRequest1.Headers.Add("Authorization", "Basic " + svcCredentials);
                                    httpWRequest1.PreAuthenticate = true;
                                    httpWRequest1.Method = "POST";
                                    httpWRequest1.KeepAlive = true;
                                    httpWRequest1.ContentType = "text/xml;charset=UTF-8";

                                    try
                                    {
                                        System.IO.Stream os = httpWRequest1.GetRequestStream();
                                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                        os.Write(bytes, 0, bytes.Length);
                                        os.Close();
                                    }
                                    catch (Exception ex)
                                    { }

                                    HttpWebResponse response1 = null;


                                    // Tracking failures are dropped without a record. The batch is
                                    // already marked, so the tracking request is not retried.
                                    try { response1 = (HttpWebResponse)httpWRequest1.GetResponse(); }
                                    catch (Exception ex)
                                    { }
                                    if (response1 != null && response1.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        System.IO.Stream s1 = response1.GetResponseStream();
                                        System.IO.StreamReader loResponseStream1 = new System.IO.StreamReader(s1);
                                        string Response1 = loResponseStream1.ReadToEnd();

                                        XmlDocument xmlDoc1 = new XmlDocument();
                                        xmlDoc1.LoadXml(Response1.ToString());
                                        addquery(Response1.ToString());
                                        // Only the unescaped resultXml text is written to the
                                        // response file. A reply without that element throws and
                                        // ends the run.
                                        result = xmlDoc1.GetElementsByTagName("resultXml")[0].InnerText;
                                        try
                                        {
                                            string webFolder1 = @"C:\Quabenix\BatchTrackNo\response";

                                            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_BatchTrack_Response_" + ds.Tables[0].Rows[j]["BatchNo"].ToString() + ".xml"))
                                            {

                                                outputFile.Write(result.ToString());
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }

                }


                catch (Exception e)
                {
                    // A single exception stops all remaining batches, and its message overwrites
                    // the shared exception file.
                    try
                    {
                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                        {

                            outputFile.Write(e.Message.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }

            }
            catch (Exception exc)
            {
                try
                {
                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";
                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                    {

                        outputFile.Write(exc.Message.ToString());
                    }
                }
                catch (Exception ex)
                {
                }
            }


        }
        /// <summary>
        /// Handles EDI rows that have no BatchNo, sending one ZPWUPD envelope per distinct PONo and
        /// InvoiceNo pair, with a line per pending row of that PO. On a 200 reply it sets PIStatus
        /// to True for every row of the PO and posts a ZPWPOTRACK tracking envelope. Like the batch
        /// variant, it has no date window.
        /// </summary>
        public void CreatePurchaseInvoicebyEDI()
        {
            try
            {

                string result = "";
               
                string soap = "";
                string recordcheck = "";
                try
                {
                    SqlConnection myconn = new SqlConnection(ConnString);
                    SqlConnection cnx = new SqlConnection(ConnString);
                    string str = "";
                    // This works like the batch variant but is keyed by PONo. A PO with two
                    // invoice numbers appears twice, and the per-PO query ignores InvoiceNo. After
                    // a successful first pass, the second pass finds no pending rows and sends an
                    // envelope with an empty GRP1 table, since nothing here checks the row count
                    // before sending.
                    str = "select distinct PONo,InvoiceNo from XCARRIER_EDI_BATCH_STANDARD where  PIStatus is NULL and  BatchNo is NULL Group by PONo, InvoiceNo ";

                    SqlDataAdapter da = new SqlDataAdapter(str, myconn);
                    DataSet ds = new DataSet();
                    Console.Write(str);
                    da.Fill(ds);
                    addquery(str);
                    Console.Write(ds.Tables[0].Rows.Count.ToString());
                    addquery(ds.Tables[0].Rows.Count.ToString());
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                        {
                            // The shared fields are cleared for each PO, although this method
                            // builds its lines only from the EDI rows.
                            strLineItem = "";
                            strLineNo = "";
                            strLineQty = "";

                            recordcheck = "";
                            soap = "";
                            soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                            soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                            soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                            soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                            soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                            soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                            soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                            soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                            soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                            soap = soap + "</callContext>" + System.Environment.NewLine;
                            // Both branches choose ZPWUPD, so InvoiceNo affects only the ZBPRVCR
                            // value below.
                            if (ds.Tables[0].Rows[j]["InvoiceNo"].ToString() != "") 
                                soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + System.Environment.NewLine;
                            else
                                soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + System.Environment.NewLine;
                            soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                            soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                            soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                            int lineno = 1;
                            DataSet ds1 = new DataSet();
                            try
                            {
                                string query = "";
                                  // Matches the PO only among unbatched, pending rows, so rows of
                                  // the same PO that belong to a batch are left to
                                  // CreateBatchPurchaseInvoiceEDI.
                                  query = "select * from XCARRIER_EDI_BATCH_STANDARD where PONo=@PONo and PIStatus is NULL and  BatchNo is NULL ";

                                SqlDataAdapter da1 = new SqlDataAdapter(query, myconn);
                                da1.SelectCommand.Parameters.AddWithValue("@PONo", ds.Tables[0].Rows[j]["PONo"].ToString());
                                da1.Fill(ds1);
                                if (ds1.Tables[0].Rows.Count > 0)
                                {
                                    for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                    {
                                        soap = soap + "<LIN NUM=\"" + lineno.ToString() + "\">" + System.Environment.NewLine;
                                        // "PoNo" finds the PONo column, because DataTable column
                                        // lookup falls back to a case-insensitive match when there
                                        // is no exact one.
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["PoNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ItemNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMLIN\" >" + ds1.Tables[0].Rows[ii]["Line_No"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMQTY\" >" + ds1.Tables[0].Rows[ii]["Quantity"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        // ZBPRVCR is the row's InvoiceNo when the pair has one,
                                        // and the PO number otherwise. For example, PO P1 with no
                                        // invoice sends P1 as ZBPRVCR on every line.
                                        if (ds.Tables[0].Rows[j]["InvoiceNo"].ToString() != "")
                                            soap = soap + "<FLD NAM=\"ZBPRVCR\" >" + ds1.Tables[0].Rows[ii]["InvoiceNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        else
                                            soap = soap + "<FLD NAM=\"ZBPRVCR\" >" + ds.Tables[0].Rows[j]["PoNo"].ToString() + "</FLD>" + System.Environment.NewLine;

                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                        lineno++;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Rethrowing passes a failed PO query to the inner catch, which
                                // ends the run.
                                throw;
                            }
                                                       
                            soap = soap + "</TAB>" + System.Environment.NewLine;
                            soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                            soap = soap + "</wss:run>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                            soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                            addquery(soap);
                            try
                            {
                                string webFolder1 = @"C:\Quabenix\request";

                                // The request file is named by PONo, and the same file name is
                                // used by CreatePurchaseInvoiceUPdatedByGroup for delivery
                                // numbers. The same value in both would share a file.
                                using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\create_PI_PO_request_" + ds.Tables[0].Rows[j]["PONo"].ToString() + ".xml"))
                                {

                                    outputFile.Write(soap);
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            string User1 = "ws.user";
                            string pws = "YOUR_X3_PASSWORD";
                            System.Net.HttpWebRequest httpWRequest = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                            string svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                            httpWRequest.Headers.Add("soapAction", ("\""));
                            httpWRequest.Headers.Add("Authorization", "Basic " + svcCredentials);
                            httpWRequest.PreAuthenticate = true;
                            httpWRequest.Method = "POST";
                            httpWRequest.KeepAlive = true;
                            httpWRequest.ContentType = "text/xml;charset=UTF-8";
                            try
                            {
                                System.IO.Stream os = httpWRequest.GetRequestStream();
                                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                os.Write(bytes, 0, bytes.Length);
                                os.Close();
                            }
                            catch (Exception ex)
                            { }
                            HttpWebResponse response = null;


                            // As in the other calls, a failed request leaves response null, and
                            // the PO stays pending for the next run.
                            try { response = (HttpWebResponse)httpWRequest.GetResponse(); }
                            catch (Exception ex)
                            {
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\DeliveryEXCreatePI.xml"))
                                    {

                                        outputFile.Write(ex.Message.ToString());
                                    }
                                }
                                catch (Exception exx)
                                { }

                            }

                            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                System.IO.Stream s = response.GetResponseStream();
                                System.IO.StreamReader loResponseStream = new System.IO.StreamReader(s);
                                string Response = loResponseStream.ReadToEnd();

                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(Response.ToString());
                                addquery(Response.ToString());

                                // Extracts the same 9-character value after "|Creation of " as
                                // CreatePurchaseInvoiceUPdatedByGroup. A reply with fewer than 22
                                // characters from the marker onward throws, ending the run before
                                // marking.
                                if (Response.Contains("|Creation of"))
                                {
                                    string stringToCheck = "|Creation of";
                                    string pOvalue = string.Empty;
                                    int index = Response.IndexOf(stringToCheck);
                                    if (index >= 0)
                                    {
                                        pOvalue = Response.Substring(index, 22);
                                        pOvalue = pOvalue.Replace("|Creation of ", "");
                                    }
                                    recordcheck = pOvalue;
                                }

                                try
                                {
                                    // Marks every pending or already-sent row of this PO, whatever
                                    // its invoice or batch values, since the update matches PONo
                                    // alone.
                                    SqlCommand myComm = new SqlCommand("UPDATE XCARRIER_EDI_BATCH_STANDARD SET PIStatus='True' WHERE PONo=@PONo", cnx);
                                    myComm.Parameters.AddWithValue("@PONo", ds.Tables[0].Rows[j]["PONo"].ToString());
                                    if (cnx.State == ConnectionState.Closed)
                                        cnx.Open();
                                    myComm.ExecuteNonQuery();
                                    cnx.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                soap = "";
                                soap = soap + "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Header/>" + System.Environment.NewLine;
                                soap = soap + "<soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + System.Environment.NewLine;
                                soap = soap + "<callContext xsi:type=\"wss:CAdxCallContext\">" + System.Environment.NewLine;
                                soap = soap + "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + System.Environment.NewLine;
                                soap += "<codeUser xsi:type=\"xsd:string\">ws.user</codeUser>";
                                soap += "<password xsi:type=\"xsd:string\">YOUR_X3_PASSWORD</password>";
                                soap = soap + "<poolAlias xsi:type=\"xsd:string\">XCARRIERTEST</poolAlias>" + System.Environment.NewLine;
                                soap = soap + "<poolId xsi:type=\"xsd:string\"></poolId>" + System.Environment.NewLine;
                                soap = soap + "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + System.Environment.NewLine;
                                soap = soap + "</callContext>" + System.Environment.NewLine;
                                soap = soap + "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + System.Environment.NewLine;
                                soap = soap + "<inputXml xsi:type=\"xsd:string\">" + System.Environment.NewLine;
                                soap = soap + "<![CDATA[<PARAM>" + System.Environment.NewLine;
                                soap = soap + "<TAB ID=\"GRP1\">" + System.Environment.NewLine;
                               
                                    // Each line carries PONo, ItemNo, Quantity as ZTDLQTY, Line_No
                                    // as ZPOPLIN and the row's own TrackingNo. NUM is the row
                                    // position plus one.
                                    for (int ii = 0; ii < ds1.Tables[0].Rows.Count; ii++)
                                    {
                                        soap = soap + "<LIN NUM=\"" + (ii + 1).ToString() + "\">" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOHNUM\" >" + ds.Tables[0].Rows[j]["PONo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZITMREF\" >" + ds1.Tables[0].Rows[ii]["ItemNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZTDLQTY\" >" + ds1.Tables[0].Rows[ii]["Quantity"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        soap = soap + "<FLD NAM=\"ZPOPLIN\">" + ds1.Tables[0].Rows[ii]["Line_No"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        try
                                        {
                                            soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds1.Tables[0].Rows[ii]["TrackingNo"].ToString() + "</FLD>" + System.Environment.NewLine;
                                        }
                                        catch (Exception ex)
                                        { soap = soap + "<FLD NAM=\"ZTRACKCODE\" >" + ds1.Tables[0].Rows[j]["TrackingNo"].ToString() + "</FLD>" + System.Environment.NewLine; }
                                        soap = soap + "</LIN>" + System.Environment.NewLine;
                                    }
                                
                                soap = soap + "</TAB>" + System.Environment.NewLine;
                                soap = soap + "</PARAM>]]></inputXml>" + System.Environment.NewLine;
                                soap = soap + "</wss:run>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Body>" + System.Environment.NewLine;
                                soap = soap + "</soapenv:Envelope>" + System.Environment.NewLine;
                                addquery(soap);
                                try
                                {
                                    string webFolder1 = @"C:\Quabenix\request";

                                    // The tracking request file is named by PONo, so a PO that
                                    // appears twice in one run has its first file replaced by the
                                    // second.
                                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\Create_PO_Track_Request_" + ds.Tables[0].Rows[j]["PONo"].ToString() + ".xml"))
                                    {

                                        outputFile.Write(soap);
                                    }
                                }
                                catch (Exception ex) { Console.Write(ex.Message); }
                                User1 = "ws.user";
                                pws = "YOUR_X3_PASSWORD";
                                System.Net.HttpWebRequest httpWRequest1 = (HttpWebRequest)System.Net.WebRequest.Create(X3Url);

                                svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(User1 + ":" + pws));
                                httpWRequest1.Headers.Add("soapAction", ("\""));
                                httpWRequest1.Headers.Add("Authorization", "Basic " + svcCredentials);
                                httpWRequest1.PreAuthenticate = true;
                                httpWRequest1.Method = "POST";
                                httpWRequest1.KeepAlive = true;
                                httpWRequest1.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    System.IO.Stream os = httpWRequest1.GetRequestStream();
                                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(soap);
                                    os.Write(bytes, 0, bytes.Length);
                                    os.Close();
                                }
                                catch (Exception ex)
                                { }

                                HttpWebResponse response1 = null;


                                // Tracking call errors are dropped, and the PO is already marked,
                                // so nothing is resent.
                                try { response1 = (HttpWebResponse)httpWRequest1.GetResponse(); }
                                catch (Exception ex)
                                { }
                                if (response1 != null && response1.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    System.IO.Stream s1 = response1.GetResponseStream();
                                    System.IO.StreamReader loResponseStream1 = new System.IO.StreamReader(s1);
                                    string Response1 = loResponseStream1.ReadToEnd();

                                    XmlDocument xmlDoc1 = new XmlDocument();
                                    xmlDoc1.LoadXml(Response1.ToString());
                                    addquery(Response1.ToString());
                                    // A reply without resultXml throws here and ends the run
                                    // through the inner catch.
                                    result = xmlDoc1.GetElementsByTagName("resultXml")[0].InnerText;
                                }
                            }
                        }
                    }

                  }


                catch (Exception exx)
                {
                    // Any exception in the PO loop ends processing of the remaining POs and
                    // overwrites the shared exception file with its message.
                    try
                    {
                        string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                        using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                        {

                            outputFile.Write(exx.Message.ToString());
                        }
                    }
                    catch (Exception ex)
                    { }


                }



            }
            catch (Exception exc)
            {
                // The outer catch adds no handling beyond the inner one and writes to the same
                // exception file.
                try
                {
                    string webFolder1 = @"C:\Quabenix\PurchaseInvoice\Exception";

                    using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(webFolder1 + "\\exceptionresult.xml"))
                    {

                        outputFile.Write(exc.Message.ToString());
                    }
                }
                catch (Exception exa) { }

            }

        }
    }
}
