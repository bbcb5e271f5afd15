/*
 * Runs hotel searches through the engine and checks the hotels, prices and filters in each
 * response. It also checks the per-trace log lines, which show how often the supplier was actually
 * called. One trace is reused across several searches to show that later requests are filtered
 * from the first cached response, and that only a hotel reference triggers a fresh supplier call.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using HotelBookingEngine;
using Xunit;

namespace BackEnd.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Set once when the class loads, 40 days ahead, so every penalty deadline in these tests
        /// lies in the future.
        /// </summary>
        static readonly DateTime Checkin = DateTime.Today.AddDays(40);

        static HotelSearchRS Search(HotelSearchRQ request)
        {
            return Common.Deserialize<HotelSearchRS>(Start.Post("Search", request));
        }

        [Fact]
        public void OneCityIsPricedFromTheCheapestOfferWithStaticDescriptionsAndFilters()
        {
            HotelSearchRS response = Search(Start.Search(Start.NewTrace(), "2001", "EUR", Checkin));

            // Hotel codes come back as 0| plus the supplier's hotel id, listed cheapest offer
            // first within the city.
            Assert.Equal(new[] { "0|10001", "0|10002" }, response.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode));
            BasicPropertyInfoType thames = response.HotelStays[0].BasicPropertyInfo;
            Assert.Equal("Thames View Hotel", thames.HotelName);
            Assert.Equal("4", thames.StarRating);
            Assert.Equal("1 River Walk", thames.Address.AddressLines[0]);
            Assert.Equal("A riverside hotel with views of the Thames.", thames.HotelDescription);
            // Room Only at 80 a night, 3 nights, 2 rooms, in EUR at 1.15.
            Assert.Equal(552.00m, response.HotelStays[0].TotalAmount);
            Assert.Equal("4,3", response.Filter.HotelRating);
            Assert.Equal("RO,BB,HB", response.Filter.Meals);
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "StaticData/Temp/HotelMapping/Paximum.xml")));
        }

        [Fact]
        public void WithNoRequestedCurrencyPricesTakeTheGbpFactor()
        {
            HotelSearchRS response = Search(Start.Search(Start.NewTrace(), "2001", "", Checkin));

            // 480 is the GBP total for Room Only: 80 × 3 nights × 2 rooms. With no requested
            // currency, the 1.5 factor from the request's conversion list applies.
            Assert.Equal(480m * 1.5m, response.HotelStays[0].TotalAmount);
        }

        [Fact]
        public void SeveralCitiesComeBackInOneResponse()
        {
            // City 9999 has no hotels.
            HotelSearchRS response = Search(Start.Search(Start.NewTrace(), "2001,3001,9999", "EUR", Checkin));

            // Codes are sorted because the order across cities is not fixed by the test. City 9999
            // adds nothing and does not fail the whole search.
            Assert.Equal(new[] { "0|10001", "0|10002", "0|20001" }, response.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode).OrderBy(c => c));
        }

        [Fact]
        public void RepeatSearchesOfATraceAreAnsweredFromTheCachedResponse()
        {
            string trace = Start.NewTrace();
            HotelSearchRQ request = Start.Search(trace, "2001", "EUR", Checkin);
            HotelSearchRS first = Search(request);

            request.Request.MealType = "BB";
            HotelSearchRS breakfast = Search(request);
            // Under a meal filter each code gains a |BB suffix and the price becomes that meal's
            // offer: 655.50 is 570 at 1.15.
            Assert.Equal(new[] { "0|10001|BB", "0|10002|BB" }, breakfast.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode));
            Assert.Equal(new[] { 655.50m, 496.80m }, breakfast.HotelStays.Select(h => h.TotalAmount));
            Assert.Equal("BB", breakfast.Filter.Meals);

            request.Request.MealType = null;
            HotelSearchRS again = Search(request);
            Assert.Equal(first.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode + h.TotalAmount), again.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode + h.TotalAmount));

            // Only one supplier search is logged for the three searches so far, so the filtered
            // and unfiltered repeats came from the cache.
            Assert.Single(Start.Log(trace).Split('\n'), l => l.Contains("\tSuppHotelSearch\t"));

            // A hotel reference asks the supplier again.
            request.Request.HotelRef = "10001";
            HotelSearchRS referenced = Search(request);
            Assert.Equal(first.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode), referenced.HotelStays.Select(h => h.BasicPropertyInfo.HotelCode));
            // Two successful supplier searches are now logged on the trace: the first one and the
            // one triggered by the hotel reference.
            Assert.Equal(2, Start.Log(trace).Split('\n').Count(l => l.Contains("\tSuppHotelSearch\tSuccess\t")));
        }

        [Fact]
        public void NoCredentialsOrNoHotelsGiveNoHotelsAndALoggedFailure()
        {
            string trace = Start.NewTrace();
            HotelSearchRQ request = Start.Search(trace, "2001", "EUR", Checkin);
            request.AgentSupplierMapping[0].SupplierCode = "XYZ";
            Assert.Empty(Search(request).HotelStays);
            Assert.Contains("Credentials Not Found", Start.Log(trace));

            trace = Start.NewTrace();
            Assert.Empty(Search(Start.Search(trace, "9999", "EUR", Checkin)).HotelStays);
            // An empty city logs a failed supplier call and yields no hotels rather than an error.
            Assert.Contains("\tFail\tsupplier interation failed", Start.Log(trace));
        }
    }
}
