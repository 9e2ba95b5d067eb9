/*
 * Copies an Order's Id and Sum into an OrderModel and renders the Index view with that model, or
 * answers 404 Not Found when the order is null.
 */
using System;
using System.Web;
using System.Web.Mvc;
using WebPAv2.Models.Payment;

namespace WebPAv2.Controllers
{
    public class PaymentController : Controller
    {
        // GET: Payment
        public ActionResult Index()
        {
            var order = new Order() {Id = "777",Sum = 7777};

            if (order != null)
            {
                // Only Id and Sum reach the view.
                var model = new OrderModel {OrderId = order.Id,Sum = order.Sum};
                return View(model);
            }
            return HttpNotFound();
        }

    }
}
