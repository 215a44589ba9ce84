/*
 * Order id and payment page URL returned when an order is created.
 */
namespace RMLauncher.Pages.Recharge;

public class PaymentOrder
{
    public string Order { get; set; } = "";
    public string Url { get; set; } = "";
}
