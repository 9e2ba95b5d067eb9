/*
 * Two plain carriers of an order's id and sum, the same in shape but separate types.
 */
namespace WebPAv2.Models.Payment
{
    public class Order
    {
        public string Id { get; set; }

        public decimal Sum { get; set; }
    }

    public class OrderModel
    {
        public string OrderId { get; set; }

        public decimal Sum { get; set; }
    }
}
