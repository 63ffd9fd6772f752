/*
 * Holds a queue message's body text and its receipt handle.
 */
namespace Dalrobex.Components.QueueManager
{
    public class QueueMessage
    {
        public string Body { get; set; }
        public string ReceiptHandle { get; set; }
    }
}
