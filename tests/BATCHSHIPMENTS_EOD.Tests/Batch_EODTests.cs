// The jobs of Batch_EOD against the database, X3 and mail stand-ins that stubs/start.sh starts
// (its env.sh gives the settings). Tests run one at a time: they share one database and working folder.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BATCHSHIPMENTS_EOD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BATCHSHIPMENTS_EOD.Tests
{
    public class Batch_EODTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for every test, so a test that points X3Url or
        /// X3LegacyUrl elsewhere changes only its own Batch_EOD.
        /// </summary>
        private readonly Batch_EOD eod = new Batch_EOD();

        /// <summary>
        /// Runs before every test: the five tables are emptied so rows left by an earlier test
        /// never reach the next job.
        /// </summary>
        public Batch_EODTests()
        {
            Exec("delete from XCARRIER_SUPPLIER_BATCH_SHIPMENTS; delete from XCARRIER_SUPPLIER_SHIPMENTS; delete from XCARRIER_SUPPLIER_PACKAGE_MASTER; "
                + "delete from XCARRIER_SUPPLIER_PACKINGITEMS_MASTER; delete from XCARRIER_EDI_BATCH_STANDARD");
            // The jobs' C:\Quabenix paths appear here as plain file names in the working folder,
            // backslashes included, so they are matched and deleted by name prefix; this also
            // empties the query log 1.txt that two tests read.
            foreach (string file in Directory.GetFiles("."))
                if (Path.GetFileName(file).StartsWith(@"C:\Quabenix"))
                    File.Delete(file);
        }

        private void Exec(string sql, params object[] values)
        {
            SqlConnection connection = new SqlConnection(eod.ConnString);
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            connection.Open();
            command.ExecuteNonQuery();
            connection.Close();
        }

        // The first column of every row, joined by commas.
        private string Values(string sql)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(sql, new SqlConnection(eod.ConnString)).Fill(ds);
            // Only the first result table is read, and a NULL column prints as an empty string, so
            // rows holding NULL, 'X' and NULL give ",X,".
            return string.Join(",", ds.Tables[0].Rows.Cast<DataRow>().Select(row => row[0].ToString()));
        }

        private static string DaysAgo(int days)
        {
            // Local time, formatted as the job tables store it; tests use 0 for rows a job should
            // pick up today and 5 for the shipment that must be left out.
            return DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss");
        }

        // What a stand-in wrote to its log while the job ran, one entry a call or message.
        private static string[] Received(string logVariable, Action job)
        {
            string path = Environment.GetEnvironmentVariable(logVariable);
            // Only text appended after this mark belongs to the job, since the log file keeps
            // growing across tests.
            long mark = new FileInfo(path).Length;
            job();
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(mark, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd().Split("=== ", StringSplitOptions.RemoveEmptyEntries);
            }
        }

        // The one X3 call of that publicName that holds the text.
        private static string Call(string[] calls, string publicName, string text)
        {
            // The first line of an X3 entry ends in " publicName", so EndsWith matches the whole
            // name and ZPWPIH never matches ZPW_PIHBT; Assert.Single fails on zero or on several
            // matching calls.
            return Assert.Single(calls, call => call.Split('\n')[0].EndsWith(" " + publicName) && call.Contains(text));
        }

        private static string Fld(string name, string value)
        {
            // Builds a field exactly as the jobs write it, with a space before ">": Fld("ZITMREF",
            // "MAT1") gives <FLD NAM="ZITMREF" >MAT1</FLD>; tests join several with "\n" to check
            // that the fields come next to each other and in that order.
            return "<FLD NAM=\"" + name + "\" >" + value + "</FLD>";
        }

        private void Shipment(string shippingNum, string deliveryNum, string tracking, string manifestId, int daysAgo)
        {
            // @p4 fills both MANIFEST_DATETIME and SHIP_DATE, and deliveryNum holds the PO number
            // that the invoice calls later carry as ZPOHNUM.
            Exec("insert into XCARRIER_SUPPLIER_SHIPMENTS (SHIPPING_NUM, DELIVERY_NUM, TRACKING_NUMBER, MANIFEST_ID, MANIFEST_DATETIME, SHIP_DATE, SHIPMENT_STATUS) "
                + "values (@p0, @p1, @p2, @p3, @p4, @p4, 'Shipped')", shippingNum, deliveryNum, tracking, manifestId, DaysAgo(daysAgo));
        }

        private void PackedItem(string shippingNum, string handlingUnit, string tracking, string item, string line, string quantity)
        {
            // The package row and the item row share the handling unit; line goes to PRODUCT_NUM,
            // and each call in the tests uses a handling unit of its own.
            Exec("insert into XCARRIER_SUPPLIER_PACKAGE_MASTER (HANDLING_UNIT, SHIPPING_NUM, TRACKING_NUM) values (@p0, @p1, @p2)", handlingUnit, shippingNum, tracking);
            Exec("insert into XCARRIER_SUPPLIER_PACKINGITEMS_MASTER (HANDLING_UNIT, ITEMNUM, PRODUCT_NUM, PARTIAL_QUANTITY) values (@p0, @p1, @p2, @p3)", handlingUnit, item, line, quantity);
        }

        private void BatchLine(string batch, string material, string line, string quantity, string tracking, string htsCode)
        {
            // REQUESTNO is always PO100 and the line number sits in SHIPTOADDRESSLINE3; a line
            // belongs to a shipment through its tracking number, and an HTSCODE of MANIFESTEDUP
            // marks it as done, while null leaves it still to invoice.
            Exec("insert into XCARRIER_SUPPLIER_BATCH_SHIPMENTS (SCANNEDBATCHID, REQUESTNO, MATERIALID, SHIPTOADDRESSLINE3, QTY, SHIPDATE, STATUS, ECS_SHIPPINGNO, TRACKING_NO, HTSCODE) "
                + "values (@p0, 'PO100', @p1, @p2, @p3, @p4, 'Shipped', 'ECS1', @p5, @p6)", batch, material, line, quantity, DaysAgo(0), tracking, htsCode);
        }

        // A scanned batch of two shipped lines on a manifested shipment, and a third line already marked.
        private void ScannedBatch()
        {
            Shipment("S1", "PO100", "TRK1", "M1", 0);
            BatchLine("B1", "MAT1", "10", "2", "TRK1", null);
            BatchLine("B1", "MAT2", "20", "3", "TRK1", null);
            BatchLine("B1", "MAT3", "30", "4", "TRK1", "MANIFESTEDUP");
        }

        private void EdiLine(string batch, string po, string invoice, string item, string line, string quantity)
        {
            // TRACKINGNO is always TRK9; a null batch, and a null or empty invoice, choose which
            // EDI job takes the row and what it sends.
            Exec("insert into XCARRIER_EDI_BATCH_STANDARD (BATCHNO, PONO, INVOICENO, ITEMNO, LINE_NO, QUANTITY, TRACKINGNO) values (@p0, @p1, @p2, @p3, @p4, @p5, 'TRK9')",
                batch, po, invoice, item, line, quantity);
        }

        [Fact]
        public void TextCleanersEscapeOrDropTheirCharacters()
        {
            // Trace: the surrounding spaces are trimmed, & < > ' and " become entities, the
            // parentheses and the hyphen of "(E-F)" are dropped to give "EF", and the backslash
            // stays.
            Assert.Equal("A&amp;B &lt;C&gt; &apos;D&apos; EF 1\\2 &quot;G&quot;", eod.ReplaceSpecialCharacters("  A&B <C> 'D' (E-F) 1\\2 \"G\"  "));
            // Each of & < > " ' ! % * ^ # is dropped and the letters stay in order.
            Assert.Equal("abcdefghijk", eod.removespecialcharacters("a&b<c>d\"e'f!g%h*i^j#k"));
        }

        [Fact]
        public void MainRunsTheJobsFromTheFirstToTheLast()
        {
            ScannedBatch();
            EdiLine(null, "PO900", "", "I9", "10", "4");

            // All three batch lines end up marked, the third having been marked already, and the
            // EDI row gets PISTATUS True, so both the batch job and the EDI PO job ran.
            Program.Main(new string[0]);

            Assert.Equal("MANIFESTEDUP,MANIFESTEDUP,MANIFESTEDUP", Values("select HTSCODE from XCARRIER_SUPPLIER_BATCH_SHIPMENTS"));
            Assert.Equal("True", Values("select PISTATUS from XCARRIER_EDI_BATCH_STANDARD"));
        }

        [Fact]
        public void BatchJobInvoicesTheUnmarkedLinesOfManifestedShipmentsAndMarksThem()
        {
            ScannedBatch();
            // S2 has an empty manifest id, so MAT4 on TRK2 must stay out of the invoice, and MAT3
            // stays out because it is already marked.
            Shipment("S2", "PO200", "TRK2", "", 0);
            BatchLine("B1", "MAT4", "40", "5", "TRK2", null);

            string[] calls = Received("EOD_X3_LOG", eod.CreateBatchPurchaseInvoiceNew);

            string invoice = Call(calls, "ZPW_PIHBT", Fld("ZITMREF", "MAT1"));
            Assert.Contains(Fld("ZITMREF", "MAT2") + "\n" + Fld("ZITMLIN", "20") + "\n" + Fld("ZITMQTY", "3"), invoice);
            Assert.DoesNotContain("MAT3", invoice);
            Assert.DoesNotContain("MAT4", invoice);
            string tracking = Call(calls, "ZPW_INBTRK", Fld("ZTRACKCODE", "TRK1"));
            Assert.Contains("MAT2", tracking);
            // Ordered MAT1 to MAT4: the first two are newly marked, MAT3 was marked before, and
            // MAT4 stays NULL, which gives the trailing empty place.
            Assert.Equal("MANIFESTEDUP,MANIFESTEDUP,MANIFESTEDUP,", Values("select HTSCODE from XCARRIER_SUPPLIER_BATCH_SHIPMENTS order by MATERIALID"));
        }

        [Fact]
        public void JobsMarkNothingAndGoOnToTheNextRowWhenX3CannotBeReached()
        {
            ScannedBatch();
            BatchLine("B2", "MAT5", "50", "1", "TRK1", null);
            PackedItem("S1", "HU11", "TRK11", "ITEMA", "10", "1");
            Shipment("S3", "PO300", "TRK3", "M3", 0);
            PackedItem("S3", "HU31", "TRK31", "ITMX", "10", "2");
            EdiLine("B7", "PO700", "INV7", "I7", "10", "1");
            EdiLine("B8", "PO800", null, "I8", "20", "2");
            EdiLine(null, "PO900", "", "I9", "10", "4");
            EdiLine(null, "PO901", "", "I9", "10", "4");
            // Port 0 makes the OS choose a free port, and stopping the listener at once leaves
            // nothing on it, so every X3 call is refused.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            eod.X3Url = eod.X3LegacyUrl = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
            closed.Stop();

            eod.CreatePurchaseInvoiceNew();
            // The query log was emptied by the constructor, and splitting on the marker gives one
            // part more than its count, so exactly two ZPWPIH requests were logged.
            Assert.Equal(2, File.ReadAllText(@"C:\Quabenix\PurchaseInvoice\1.txt").Split(">ZPWPIH<").Length - 1);
            eod.CreateBatchPurchaseInvoiceNew();
            eod.CreatePurchaseInvoiceUPdatedByGroup();
            eod.CreateBatchPurchaseInvoiceEDI();
            eod.CreatePurchaseInvoicebyEDI();

            string[] files = Directory.GetFiles(".").Select(Path.GetFileName).ToArray();
            // A request file is still written before each failing call, one per batch (B1, B2, B7,
            // B8) and one per PO (PO100, PO300, PO900, PO901).
            foreach (string request in new[] { @"PurchaseInvoice\request\create_PI_request_B1_", @"PurchaseInvoice\request\create_PI_request_B2_",
                @"request\create_PI_PO_request_PO100", @"request\create_PI_PO_request_PO300", @"PurchaseInvoice\request\create_PI_request_B7_",
                @"PurchaseInvoice\request\create_PI_request_B8_", @"request\create_PI_PO_request_PO900", @"request\create_PI_PO_request_PO901" })
                Assert.Contains(files, file => file.StartsWith(@"C:\Quabenix\" + request));
            // Ordered MAT1, MAT2, MAT3, MAT5: only MAT3, marked beforehand, has the mark, so a
            // failed call marks nothing.
            Assert.Equal(",,MANIFESTEDUP,", Values("select HTSCODE from XCARRIER_SUPPLIER_BATCH_SHIPMENTS order by MATERIALID"));
            // Neither S1 nor S3 gets its LATITUDE mark, and two NULLs print as ",".
            Assert.Equal(",", Values("select LATITUDE from XCARRIER_SUPPLIER_SHIPMENTS"));
            // None of the four EDI rows gets a PISTATUS.
            Assert.Equal(",,,", Values("select PISTATUS from XCARRIER_EDI_BATCH_STANDARD"));
        }

        [Fact]
        public void ShipmentJobPostsPackedItemsToTheLegacyEndpointAndMarksTheShipment()
        {
            Shipment("S1", "PO100", "TRK1", "M1", 0);
            PackedItem("S1", "HU1", "TRK1", "ITEMA", "10", "1");
            PackedItem("S1", "HU2", "TRK1", "ITEMB", "20", "2");
            // Manifested five days ago and with no packed items, S2 must produce no call at all.
            Shipment("S2", "PO200", "TRK2", "M2", 5);

            string[] calls = Received("EOD_X3_LOG", eod.CreatePurchaseInvoiceNew);

            string invoice = Call(calls, "ZPWPIH", Fld("ZPOHNUM", "PO100"));
            // Every entry starts with the request path, so this shows the call went to the legacy
            // endpoint.
            Assert.StartsWith("/adxwsvc/", invoice);
            Assert.Contains(Fld("ZITMREF", "ITEMA") + "\n" + Fld("ZITMLIN", "10") + "\n" + Fld("ZITMQTY", "1"), invoice);
            Assert.Contains(Fld("ZITMREF", "ITEMB"), invoice);
            Assert.DoesNotContain(calls, call => call.Contains("PO200"));
            Call(calls, "ZPWPOTRACK", Fld("ZTRACKCODE", "TRK1"));
            // LATITUDE is the shipment's done mark: S1 is marked and S2 stays NULL.
            Assert.Equal("MANIFESTEDUP,", Values("select LATITUDE from XCARRIER_SUPPLIER_SHIPMENTS order by SHIPPING_NUM"));
        }

        [Fact]
        public void GroupJobSumsItemsOverHandlingUnitsAndResolvesAutoThroughThePurchaseOrder()
        {
            Shipment("S2", "PO200", "TRK2", "M2", 0);
            Shipment("S3", "PO300", "TRK3", "M3", 0);
            PackedItem("S3", "HU31", "TRK31", "ITMX", "10", "2");
            // Same item and line in two handling units: 2 + 3 must arrive as one line with
            // quantity 5.
            PackedItem("S3", "HU32", "TRK32", "ITMX", "10", "3");
            Shipment("S4", "PO100", "TRK4", "M4", 0);
            PackedItem("S4", "HU41", "TRK41", "Auto", "", "1");

            string[] calls = Received("EOD_X3_LOG", eod.CreatePurchaseInvoiceUPdatedByGroup);

            string summed = Call(calls, "ZPWPIH", Fld("ZPOHNUM", "PO300"));
            Assert.Contains(Fld("ZITMREF", "ITMX") + "\n" + Fld("ZITMLIN", "10") + "\n" + Fld("ZITMQTY", "5"), summed);
            // Splitting on "<LIN " gives one part before the first line and then one per line, so
            // after Skip(1) exactly one line must remain.
            Assert.Single(summed.Split("<LIN ").Skip(1));
            Call(calls, "ZPWPODET", ">PO100<");
            string auto = Call(calls, "ZPWPIH", Fld("ZPOHNUM", "PO100"));
            Assert.Contains(Fld("ZITMREF", "ITM100") + "\n" + Fld("ZITMLIN", "1000") + "\n" + Fld("ZITMQTY", "4"), auto);
            // This call writes its fields without the space before ">", so Fld would not match
            // here.
            Call(calls, "ZPWPOTRACK", "<FLD NAM=\"ZPOPLIN\">1000</FLD>");
            // S2, which has no packed items, stays unmarked, while S3 and S4 are marked.
            Assert.Equal(",MANIFESTEDUP,MANIFESTEDUP", Values("select LATITUDE from XCARRIER_SUPPLIER_SHIPMENTS order by SHIPPING_NUM"));
            Assert.False(File.Exists(@"C:\Quabenix\PurchaseInvoice\Exception\exceptionresult.xml"));
        }

        [Fact]
        public void EdiBatchJobSendsTheSupplierInvoiceWhereTheBatchHasOneAndWritesItsFiles()
        {
            EdiLine("B7", "PO700", "INV7", "I7", "10", "1");
            EdiLine("B8", "PO800", null, "I8", "20", "2");

            string[] calls = Received("EOD_X3_LOG", eod.CreateBatchPurchaseInvoiceEDI);

            // B7 has supplier invoice INV7, so it goes out as ZPWUPD carrying ZBPRVCR.
            Assert.Contains(Fld("ZBPRVCR", "INV7"), Call(calls, "ZPWUPD", Fld("ZPOHNUM", "PO700")));
            // B8 has no invoice, so it goes out as ZPW_PIHBT without ZBPRVCR, followed by the
            // ZPW_INBTRK tracking call checked next.
            Assert.DoesNotContain("ZBPRVCR", Call(calls, "ZPW_PIHBT", Fld("ZPOHNUM", "PO800")));
            Call(calls, "ZPW_INBTRK", Fld("ZITMREF", "I8"));
            Assert.Equal("True,True", Values("select PISTATUS from XCARRIER_EDI_BATCH_STANDARD"));
            string[] files = Directory.GetFiles(".").Select(Path.GetFileName).ToArray();
            Assert.Contains(files, file => file.StartsWith(@"C:\Quabenix\PurchaseInvoice\request\create_PI_request_B7_"));
            Assert.Contains(@"C:\Quabenix\BatchTrackNo\response\Create_BatchTrack_Response_B8.xml", files);
        }

        [Fact]
        public void EdiPoJobSendsThePoNumberAsSupplierInvoiceWhenThereIsNone()
        {
            EdiLine(null, "PO900", "", "I9", "10", "4");
            // PO901 has a batch, so this job leaves it alone; only the row without a batch, PO900,
            // is sent, with its PO number as ZBPRVCR since its invoice is empty.
            EdiLine("B9", "PO901", "", "I9", "10", "4");

            string[] calls = Received("EOD_X3_LOG", eod.CreatePurchaseInvoicebyEDI);

            Assert.Contains(Fld("ZBPRVCR", "PO900"), Call(calls, "ZPWUPD", Fld("ZITMQTY", "4")));
            Call(calls, "ZPWPOTRACK", Fld("ZTRACKCODE", "TRK9"));
            Assert.DoesNotContain(calls, call => call.Contains("PO901"));
            // Ordered by PONO: PO900 is marked True, and PO901 stays NULL.
            Assert.Equal("True,", Values("select PISTATUS from XCARRIER_EDI_BATCH_STANDARD order by PONO"));
            Assert.True(File.Exists(@"C:\Quabenix\request\create_PI_PO_request_PO900.xml"));
        }

        [Fact]
        public void MailCustomerSendsTheFailureNoticeToTheNamedServer()
        {
            string[] messages = Received("EOD_SMTP_LOG",
                () => eod.MailCustomer("Invoice PO100 rejected", "localhost", Environment.GetEnvironmentVariable("EOD_SMTP_PORT"), "", "", "B7"));

            string message = Assert.Single(messages);
            Assert.Contains("Subject: Purchase Invoice Creation Failure for Batch#B7", message);
            Assert.Contains("<b>Invoice PO100 rejected</b>", message);
        }

        [Fact]
        public void QueryLogMasksThePasswordOfASoapCall()
        {
            // Whatever stands between the password tags is replaced by **** before the query is
            // written to 1.txt.
            eod.addquery("<callContext><password xsi:type=\"xsd:string\">S3cret-42</password></callContext>");

            string log = File.ReadAllText(@"C:\Quabenix\PurchaseInvoice\1.txt");
            Assert.Contains("<password xsi:type=\"xsd:string\">****</password>", log);
            Assert.DoesNotContain("S3cret-42", log);
        }
    }
}
