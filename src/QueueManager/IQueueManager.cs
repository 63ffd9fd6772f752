/*
 * Queue operations addressed by queue name: enqueue an object or a string payload, receive a list
 * of QueueMessage items, delete an item by its receipt handle, read a count, and check health.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalrobex.Components.QueueManager
{
    public interface IQueueManager
    {
        Task AddItemToProcessingQueueAsync(object messagePayload, string queueName);
        Task AddItemToProcessingQueueAsync(string messagePayload, string queueName);
        /// <summary>
        /// A receipt handle comes from a received message, so deleting an item follows
        /// ReceiveMessageFromQueueAsync.
        /// </summary>
        Task DeleteQueueItemAsync(string queueName, string messageReceiptHandle);
        Task<List<QueueMessage>> ReceiveMessageFromQueueAsync(string queueName);
        Task<int> GetQueueCountAsync(string queueName);
        (bool ServiceHealth, string ErrorMessage) CheckServiceHealth();
    }
}
