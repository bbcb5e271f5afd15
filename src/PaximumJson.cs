/*
 * Plain classes that the supplier's JSON replies are read into. The lower-case property names
 * mirror the JSON keys, and the nesting mirrors the replies for search, availability, booking and
 * cancel. A key missing from a reply leaves its property at the type's default: null, 0 or false.
 */
using System;

namespace HotelSources
{
    // Paximum's JSON, as the adapter reads it with JavaScriptSerializer.
    public class Rootobject
    {
        public Hotelresult[] HotelResults { get; set; }
    }

    public class Hotelresult
    {
        public Hotel[] hotels { get; set; }
    }

    public class Hotel
    {
        public string id { get; set; }
        public string name { get; set; }
        public int stars { get; set; }
        public string address { get; set; }
        public Place city { get; set; }
        public Place country { get; set; }
        public string description { get; set; }
        public Geolocation geolocation { get; set; }
        public string thumbnail { get; set; }
        public Offer[] offers { get; set; }
    }

    public class Place
    {
        public string name { get; set; }
    }

    public class Geolocation
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
    }

    public class Offer
    {
        public string id { get; set; }
        public string board { get; set; }
        public string boardId { get; set; }
        public Price price { get; set; }
        public Room[] rooms { get; set; }
        public Cancellationpolicy[] cancellationPolicies { get; set; }
    }

    public class Price
    {
        /// <summary>
        /// Amounts are decimal, so prices carry no binary rounding.
        /// </summary>
        public decimal amount { get; set; }
        public string currency { get; set; }
    }

    public class Room
    {
        public string id { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Left untyped: JavaScriptSerializer gives each JSON object in this array as a
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        public object[] travellers { get; set; }
    }

    public class Cancellationpolicy
    {
        /// <summary>
        /// afterDate stays raw text, while permittedDate must convert to DateTime when the reply is
        /// read.
        /// </summary>
        public string afterDate { get; set; }
        public DateTime permittedDate { get; set; }
        public Price fee { get; set; }
    }

    /// <summary>
    /// Members missing from an availability reply, as may happen when isAvailable is false, stay
    /// null.
    /// </summary>
    public class CheckAvailibility
    {
        public bool isAvailable { get; set; }
        public Price price { get; set; }
        public string[] notes { get; set; }
        public Cancellationpolicy[] cancellationPolicies { get; set; }
        public Room[] rooms { get; set; }
    }

    public class BookRS
    {
        public Booking[] bookings { get; set; }
    }

    public class Booking
    {
        public string id { get; set; }
        public string status { get; set; }
        public Cancellationpolicy[] cancellationPolicies { get; set; }
    }

    public class CancelRS
    {
        public Cancellation cancellation { get; set; }
    }

    public class Cancellation
    {
        public string status { get; set; }
        public string bookingId { get; set; }
    }
}
