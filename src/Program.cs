/*
 * Runs the five jobs of one Batch_EOD one after another, in the order listed; args is never read.
 */
namespace BATCHSHIPMENTS_EOD
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Batch_EOD eod = new Batch_EOD();
            eod.CreateBatchPurchaseInvoiceNew();
            eod.CreatePurchaseInvoiceNew();
            eod.CreatePurchaseInvoiceUPdatedByGroup();
            eod.CreateBatchPurchaseInvoiceEDI();
            eod.CreatePurchaseInvoicebyEDI();
            
        }
    }
}
