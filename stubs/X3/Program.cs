// Stand-in for the X3 ERP SOAP web service: answers the `run` calls (publicName, inputXml) that Batch_EOD
// posts, on any path of 127.0.0.1:<port>, and writes each call (path, publicName, inputXml) to its output.
// Invoice calls get an invoice number of their own in the messages; ZPWPODET answers from PurchaseOrders.xml;
// every other call gets back the lines it was sent.
// Usage: X3 <port>
namespace X3
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml;

    public class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("X3 stand-in listening on 127.0.0.1:" + args[0]);
            int invoices = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    XmlDocument envelope = new XmlDocument();
                    envelope.Load(context.Request.InputStream);
                    string publicName = envelope.GetElementsByTagName("publicName")[0].InnerText.Trim();
                    string inputXml = envelope.GetElementsByTagName("inputXml")[0].InnerText.Trim();
                    Console.WriteLine("=== " + context.Request.Url.PathAndQuery + " " + publicName);
                    Console.WriteLine(inputXml);

                    string message = "";
                    string resultXml = inputXml;
                    if (publicName == "ZPWPIH" || publicName == "ZPW_PIHBT" || publicName == "ZPWUPD")
                    {
                        invoices++;
                        message = "|Creation of PI" + invoices.ToString("D7");
                    }
                    else if (publicName == "ZPWPODET")
                    {
                        resultXml = PurchaseOrder(inputXml);
                    }
                    answer = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                        + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">"
                        + "<soapenv:Body><wss:runResponse><runReturn>"
                        + "<messages><message>" + message + "</message></messages>"
                        + "<resultXml><![CDATA[" + resultXml + "]]></resultXml>"
                        + "<status>1</status>"
                        + "</runReturn></wss:runResponse></soapenv:Body></soapenv:Envelope>";
                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("=== error: " + ex.Message);
                    answer = ex.Message;
                    context.Response.StatusCode = 500;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml;charset=UTF-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // The PO's RESULT from PurchaseOrders.xml; a PO not in the file gets an empty TAB.
        private static string PurchaseOrder(string inputXml)
        {
            XmlDocument param = new XmlDocument();
            param.LoadXml(inputXml);
            string po = param.SelectSingleNode("PARAM/FLD[@NAME='ZPO']").InnerText.Trim();
            XmlDocument orders = new XmlDocument();
            orders.Load(Path.Combine(AppContext.BaseDirectory, "PurchaseOrders.xml"));
            foreach (XmlElement order in orders.SelectNodes("ORDERS/RESULT"))
            {
                if (order.GetAttribute("PO") == po)
                    return order.OuterXml;
            }
            return "<RESULT><TAB/></RESULT>";
        }
    }
}
