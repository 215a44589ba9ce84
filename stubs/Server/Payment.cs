// Stand-in for the payment server that the launcher's upgrade (PaymentEnglish) reaches through the
// setting PaymentUrl. It takes no payment: an order can only be cancelled on its page, and its query
// never answers "Ok".
using System.Collections.Concurrent;
using System.Net;

namespace RMLauncher.Server;

internal static class Payment
{
    private sealed record Order(string UserId, string Plan)
    {
        public bool Cancelled { get; set; }
    }

    public static void Map(WebApplication app)
    {
        var orders = new ConcurrentDictionary<string, Order>();

        IResult NewOrder(HttpRequest req, string plan, string? userId)
        {
            var id = Guid.NewGuid().ToString("N");
            orders[id] = new Order(userId ?? "", plan);
            return Results.Json(new { Order = id, Url = StandIn.Base(req) + "PayPal/Pay/?order=" + id });
        }

        app.MapGet("PayPal/OrderAnnualPlan", (HttpRequest req, string? userId) => NewOrder(req, "Annual plan", userId));
        app.MapGet("PayPal/OrderMonthlyPlan", (HttpRequest req, string? userId) => NewOrder(req, "Monthly plan", userId));

        // The order's page, opened in the browser.
        app.MapGet("PayPal/Pay", (string order) => orders.TryGetValue(order, out var o)
            ? Page($"<p>{WebUtility.HtmlEncode(o.Plan)} for {WebUtility.HtmlEncode(o.UserId)}.</p><p><a href=\"/PayPal/Cancel/?order={order}\">Cancel the order</a></p>")
            : Results.NotFound());

        app.MapGet("PayPal/Cancel", (string order) =>
        {
            if (!orders.TryGetValue(order, out var o)) return Results.NotFound();
            o.Cancelled = true;
            return Page("<p>The order is cancelled.</p>");
        });

        app.MapGet("OrderPlan/Query", (string order) =>
            Results.Text(orders.TryGetValue(order, out var o) && o.Cancelled ? "Cancel" : "Waiting"));
    }

    private static IResult Page(string body) => StandIn.Page("<p>Stand-in for the payment page: it takes no payment.</p>" + body);
}
