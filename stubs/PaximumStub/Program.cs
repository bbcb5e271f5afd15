// Stand-in for the Paximum supplier API, which can't be reached here: a small HttpListener server on
// 127.0.0.1 that answers the endpoints the adapter posts to, computing every answer from the request
// and the hotel catalogue file. A booking answers only to the bearer token that placed it.
// Usage: PaximumStub.exe PORT catalogue.json
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

class PaximumStub
{
    static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
    static Dictionary<string, object> Catalogue;
    static readonly Dictionary<string, Dictionary<string, object>> Offers = new Dictionary<string, Dictionary<string, object>>();
    static readonly Dictionary<string, Dictionary<string, object>> Bookings = new Dictionary<string, Dictionary<string, object>>();
    static readonly Dictionary<string, string> Buyers = new Dictionary<string, string>();
    static int Counter;

    static void Main(string[] args)
    {
        Catalogue = (Dictionary<string, object>)Json.DeserializeObject(File.ReadAllText(args[1]));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/v1/");
        listener.Start();
        Console.WriteLine("Paximum stand-in on http://127.0.0.1:" + args[0] + "/v1/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            int status = 200;
            string answer;
            try
            {
                answer = Answer(context.Request.Url.AbsolutePath.Substring(4), body, context.Request.Headers["Authorization"]);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = Json.Serialize(new { error = ex.Message });
            }
            byte[] data = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer.StartsWith("<") ? "text/xml" : "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }

    static string Answer(string endPoint, string body, string token)
    {
        if (endPoint == "booking/cancel" && body.TrimStart().StartsWith("<"))
            return PreCancel(XDocument.Parse(body).Root.Element("BookingReference").Value, token);
        Dictionary<string, object> request = (Dictionary<string, object>)Json.DeserializeObject(body);
        switch (endPoint)
        {
            case "search/hotels": return Json.Serialize(Search(request));
            case "search/checkAvailability": return Json.Serialize(CheckAvailability(request));
            case "booking/placeOrder": return Json.Serialize(PlaceOrder(request, token));
            case "booking/cancel": return Json.Serialize(Cancel(Booking(request["bookingId"], token)));
            case "booking/GetBuyerBooking": return Json.Serialize(new { booking = Booking(request["bookingId"], token) });
        }
        throw new Exception("Unknown endpoint " + endPoint);
    }

    static object Search(Dictionary<string, object> request)
    {
        string city = (string)((Dictionary<string, object>)((object[])request["destinations"])[0])["id"];
        object[] rooms = (object[])request["rooms"];
        DateTime checkin = Date(request["checkinDate"]);
        int nights = (Date(request["checkoutDate"]) - checkin).Days;
        string currency = string.IsNullOrEmpty((string)request["currency"]) ? "GBP" : (string)request["currency"];
        decimal rate = Convert.ToDecimal(((Dictionary<string, object>)Catalogue["rates"])[currency]);
        List<object> hotels = new List<object>();
        foreach (Dictionary<string, object> hotel in (object[])Catalogue["hotels"])
        {
            if ((string)hotel["city"] != city)
                continue;
            List<object> offers = new List<object>();
            foreach (Dictionary<string, object> roomType in (object[])hotel["rooms"])
                foreach (KeyValuePair<string, object> board in (Dictionary<string, object>)roomType["boards"])
                {
                    decimal amount = Math.Round(Convert.ToDecimal(board.Value) * nights * rooms.Length * rate, 2);
                    Dictionary<string, object> offer = new Dictionary<string, object>
                    {
                        { "id", "OF" + (++Counter) }, { "board", board.Key }, { "boardId", board.Key.Substring(0, 1) },
                        { "price", new { amount, currency } },
                        { "rooms", rooms.Select((r, i) => new Dictionary<string, object> { { "id", "RM" + Counter + "-" + (i + 1) }, { "type", roomType["type"] },
                            { "adults", ((Dictionary<string, object>)r)["adults"] }, { "childrenAges", ((Dictionary<string, object>)r)["childrenAges"] } }).ToArray() },
                        { "cancellationPolicies", Policies(checkin, amount / nights, amount, currency) }
                    };
                    Offers[(string)offer["id"]] = offer;
                    offers.Add(offer);
                }
            hotels.Add(new
            {
                id = hotel["id"], name = hotel["name"], stars = hotel["stars"], address = hotel["address"], description = hotel["description"],
                thumbnail = hotel["thumbnail"], city = new { name = hotel["cityName"] }, country = new { name = hotel["country"] },
                geolocation = new { latitude = hotel["latitude"], longitude = hotel["longitude"] }, offers
            });
        }
        return new { hotels };
    }

    // The first night's price from a week before check-in, the whole stay from two days before it.
    static object[] Policies(DateTime checkin, decimal night, decimal total, string currency)
    {
        return new object[] { Policy(checkin.AddDays(-7), Math.Round(night, 2), currency), Policy(checkin.AddDays(-2), total, currency) };
    }

    static object Policy(DateTime after, decimal amount, string currency)
    {
        string date = (after < DateTime.Today ? DateTime.Today : after).ToString("yyyy-MM-ddT00:00:00");
        return new Dictionary<string, object> { { "afterDate", date }, { "permittedDate", date }, { "fee", new Dictionary<string, object> { { "amount", amount }, { "currency", currency } } } };
    }

    static object CheckAvailability(Dictionary<string, object> request)
    {
        Dictionary<string, object> offer;
        if (!Offers.TryGetValue((string)request["offerId"], out offer))
            return new { isAvailable = false };
        return new
        {
            isAvailable = true, price = offer["price"], notes = new[] { "Check-in from 14:00." }, cancellationPolicies = offer["cancellationPolicies"],
            rooms = ((Dictionary<string, object>[])offer["rooms"]).Select(r => new
            {
                id = r["id"], type = r["type"], travellers = Enumerable.Repeat("adult", Convert.ToInt32(r["adults"])).Concat(((object[])r["childrenAges"]).Select(a => "child")).Select(t => new { type = t }).ToArray()
            }).ToArray()
        };
    }

    static object PlaceOrder(Dictionary<string, object> request, string token)
    {
        Dictionary<string, Dictionary<string, object>> travellers = ((object[])request["travellers"]).Cast<Dictionary<string, object>>().ToDictionary(t => (string)t["travellerNo"]);
        foreach (Dictionary<string, object> traveller in travellers.Values)
        {
            DateTime birth;
            if ((string)traveller["type"] == "child" && !DateTime.TryParse((string)traveller["birthDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out birth))
                throw new Exception("Invalid birthDate " + traveller["birthDate"]);
        }
        Dictionary<string, object> hotelBooking = (Dictionary<string, object>)((object[])request["hotelBookings"])[0];
        Dictionary<string, object> offer;
        if (!Offers.TryGetValue((string)hotelBooking["offerId"], out offer))
            throw new Exception("Unknown offer " + hotelBooking["offerId"]);
        foreach (Dictionary<string, object> room in (object[])hotelBooking["rooms"])
        {
            if (!((Dictionary<string, object>[])offer["rooms"]).Any(r => (string)r["id"] == (string)room["roomId"]))
                throw new Exception("Unknown room " + room["roomId"]);
            foreach (string traveller in (object[])room["travellers"])
                if (!travellers.ContainsKey(traveller))
                    throw new Exception("Unknown traveller " + traveller);
        }
        Dictionary<string, object> booking = new Dictionary<string, object>
        {
            { "id", "PXB" + (++Counter) }, { "status", "CONFIRMED" }, { "offerId", offer["id"] }, { "price", offer["price"] },
            { "travellers", travellers.Values.ToArray() }, { "rooms", hotelBooking["rooms"] }, { "cancellationPolicies", offer["cancellationPolicies"] }
        };
        Bookings[(string)booking["id"]] = booking;
        Buyers[(string)booking["id"]] = token;
        return new { bookings = new[] { booking } };
    }

    static Dictionary<string, object> Booking(object id, string token)
    {
        Dictionary<string, object> booking;
        if (!Bookings.TryGetValue((string)id, out booking) || Buyers[(string)id] != token)
            throw new Exception("Unknown booking " + id);
        return booking;
    }

    static object Cancel(Dictionary<string, object> booking)
    {
        if ((string)booking["status"] == "CANCELLED")
            throw new Exception("Booking " + booking["id"] + " is already cancelled");
        booking["status"] = "CANCELLED";
        return new { cancellation = new { status = "CANCELLED", bookingId = booking["id"] } };
    }

    // The cost of cancelling today is the highest fee whose date has come.
    static string PreCancel(string reference, string token)
    {
        Dictionary<string, object> booking;
        bool found = Bookings.TryGetValue(reference, out booking) && Buyers[reference] == token;
        decimal cost = !found ? 0 : ((object[])booking["cancellationPolicies"]).Cast<Dictionary<string, object>>()
            .Where(p => Date(p["afterDate"]) <= DateTime.Today).Select(p => Convert.ToDecimal(((Dictionary<string, object>)p["fee"])["amount"])).DefaultIfEmpty(0m).Max();
        return new XElement("PreCancelResponse",
            new XElement("ReturnStatus", new XElement("Success", found ? "true" : "false"), new XElement("Exception", found ? "" : "Booking reference " + reference + " not found")),
            new XElement("CancellationToken", found ? "CT-" + reference + "-" + DateTime.Today.ToString("yyyyMMdd") : ""),
            new XElement("CancellationCost", cost.ToString(CultureInfo.InvariantCulture)),
            new XElement("BookingReference", reference)).ToString();
    }

    static DateTime Date(object text)
    {
        return DateTime.Parse((string)text, CultureInfo.InvariantCulture);
    }
}
