/*
 * Serves each HTTP call by reading the whole body and choosing the operation from the op query
 * value. It then deserialises the body into that operation's request type and hands it to a new
 * Paximum adapter through IHotel. Text results are written back as they are; the Search and
 * PreCancel results are objects and are serialised to XML first. The adapter's endpoint, a static
 * on Paximum, is set from configuration before each call.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using Core;
using HotelSources;

namespace HotelBookingEngine
{
    /// <summary>
    /// The engine's start: POST the XML request to ?op=Search|Price|CheckRates|Book|Cancel|PreCancel|Retrieve
    /// (Price also takes &amp;hotel=); the adapter's answer is written back.
    /// </summary>
    public class EngineHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            Paximum.HotelActionURL = ConfigurationManager.AppSettings["PaximumURL"];
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            IHotel hotel = new Paximum();
            string result;
            switch (context.Request.QueryString["op"])
            {
                case "Search":
                    // Made with empty HotelStays and Filter and passed by ref; whatever the
                    // adapter leaves in it is what gets serialised.
                    HotelSearchRS response = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new Filter() };
                    hotel.Search(Common.Deserialize<HotelSearchRQ>(body), ref response);
                    result = Common.Serialize(response);
                    break;
                case "Price":
                    // The hotel id comes from the query string; the body is the same search
                    // request that Search takes.
                    result = hotel.Price(Common.Deserialize<HotelSearchRQ>(body), context.Request.QueryString["hotel"]);
                    break;
                case "CheckRates":
                    result = hotel.CheckRates(Common.Deserialize<CheckRatesRQ>(body));
                    break;
                case "Book":
                    result = hotel.Book(Common.Deserialize<HotelBookRQ>(body));
                    break;
                case "Cancel":
                    result = hotel.CancelBookingRQRS(Common.Deserialize<HotelCancelRQRS>(body));
                    break;
                case "PreCancel":
                    result = Common.Serialize(hotel.PreRetrieveRQRS(Common.Deserialize<HotelCancelRQRS>(body)));
                    break;
                case "Retrieve":
                    result = hotel.RetrieveBookingRQRS(Common.Deserialize<HotelCancelRQRS>(body));
                    break;
                default:
                    // A missing or unknown op gives 404 with no body; the adapter is built but not
                    // called.
                    context.Response.StatusCode = 404;
                    return;
            }
            context.Response.ContentType = "text/xml";
            context.Response.Write(result);
        }
    }
}
