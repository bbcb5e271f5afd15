/*
 * Data contracts passed between the handler and the supplier adapter, read and written with
 * XmlSerializer, plus the IHotel contract that the handler calls. They carry no logic. Each public
 * property maps to an element of its own name, null ones are left out, lists and arrays become
 * wrapper elements, and enums are written by member name. Booking and rate-check types share
 * fields by inheritance, and the cancel type serves as both request and reply.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Its integer value, not its name, is what HotelStaticData sends as Source to the database.
    /// </summary>
    public enum HotelSource { Paximum = 1 }

    public enum EventType { SuppHotelSearch, SuppHotelRoom, SuppHotelPreBook, SuppHotelBook, RetrieveRQRS }

    /// <summary>
    /// The only member, so an AmountPercentType whose BasisType is never set already holds Nights
    /// (value 0).
    /// </summary>
    public enum AmountPercentTypeBasisType { Nights }

    /// <summary>
    /// The calls the engine makes of a supplier adapter.
    /// </summary>
    public interface IHotel
    {
        /// <summary>
        /// Each op value of the handler maps to one of these members. Search alone answers through
        /// its ref argument, and PreRetrieveRQRS alone returns an object; the others return text
        /// that the handler writes unchanged.
        /// </summary>
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        string CheckRates(CheckRatesRQ CheckRatesRequest);
        string Book(HotelBookRQ BookRequest);
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
        HotelCancelRQRS PreRetrieveRQRS(HotelCancelRQRS CancelRequest);
        string RetrieveBookingRQRS(HotelCancelRQRS CancelRequest);
    }

    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public Request Request { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public Agent Agent { get; set; }
        /// <summary>
        /// Credentials.getCredentials takes the login from this list by SupplierCode.
        /// </summary>
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
    }

    public class Request
    {
        public string MealType { get; set; }
        public string HotelRef { get; set; }
        public HotelCity HotelCity { get; set; }
        /// <summary>
        /// One entry per requested room, each with its own guest counts.
        /// </summary>
        public RoomStayCandidatesType[] Rooms { get; set; }
        public StayDateRange StayDateRange { get; set; }
    }

    public class HotelCity
    {
        public string PaximumCode { get; set; }
        /// <summary>
        /// HotelProperty.GetCityInfo copies this and the three name and code fields below into a
        /// room response wherever those are blank.
        /// </summary>
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCountType[] GuestCounts { get; set; }
    }

    public class GuestCountType
    {
        public string PaxCode { get; set; }
        public int Count { get; set; }
        public int Age { get; set; }
    }

    public class StayDateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class GeneralInfo
    {
        public string RequestedCurrency { get; set; }
        public string ClientNationality { get; set; }
    }

    public class CurrencyConversion
    {
        public string FromCurrency { get; set; }
        public decimal CurrentConversionFactor { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }
    }

    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class HotelSearchRS
    {
        /// <summary>
        /// The handler creates both members before Search, so the adapter does not receive them as
        /// null.
        /// </summary>
        public List<HotelStay> HotelStays { get; set; }
        public Filter Filter { get; set; }
    }

    public class Filter
    {
        public string HotelRating { get; set; }
        public string Meals { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }
        /// <summary>
        /// XmlSerializer writes decimals with invariant formatting, so the point is '.' whatever
        /// the server culture.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
    }

    public class BasicPropertyInfoType
    {
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public AddressType Address { get; set; }
        public string HotelDescription { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string HotelPictures { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
    }

    public class AddressType
    {
        /// <summary>
        /// String arrays are written as a wrapper element with one &lt;string&gt; child per item.
        /// </summary>
        public string[] AddressLines { get; set; }
        public string CityName { get; set; }
        public string Country { get; set; }
    }

    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        public DateTime TimeStamp { get; set; }
        public int SourceId { get; set; }
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string StarRating { get; set; }
        public string HotelDescription { get; set; }
        public string Address { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public Image[] Images { get; set; }
        public List<HotelFacilities> Facilities { get; set; }
        public RoomsType[] RoomTypes { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
    }

    public class HotelFacilities
    {
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    public class BasicAmenity
    {
        public string[] Amenities { get; set; }
    }

    public class RoomsType
    {
        public string RoomTypeCode { get; set; }
        public string RoomType { get; set; }
        public string BoardBasis { get; set; }
        public string FilterMealType { get; set; }
        public string Status { get; set; }
        public bool CheckCNX { get; set; }
        public bool CheckRatesMandatory { get; set; }
        public decimal TotalPrice { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
    }

    public class CancelPenaltiesType
    {
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CancelPenaltyType
    {
        public AmountPercentType AmountPercent { get; set; }
        /// <summary>
        /// CancelPolicy.getCancelPolicyDeadLine sets this to the earlier of the supplier's date and
        /// the stay date.
        /// </summary>
        public DateTime Deadline { get; set; }
    }

    public class AmountPercentType
    {
        public AmountPercentTypeBasisType BasisType { get; set; }
        public decimal Amount { get; set; }
    }

    public class Accommodation
    {
        public string RoomTypeCode { get; set; }
    }

    public class CheckRatesRQ
    {
        public string TraceId { get; set; }
        public Accommodation Accommodation { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public List<CurrencyConversion> CurrencyConversion { get; set; }
        public Agent Agent { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
    }

    /// <summary>
    /// Lets a member typed HotelBookRS hold a CheckRatesRS; it is then written with
    /// xsi:type="CheckRatesRS" and read back as that type.
    /// </summary>
    [XmlInclude(typeof(CheckRatesRS))]
    public class HotelBookRS
    {
        public string TraceId { get; set; }
        public string Status { get; set; }
        public string FileBookingId { get; set; }
        public string SupplierRef { get; set; }
        public string TotalAmount { get; set; }
        public string ImportantInfo { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    /// <summary>
    /// Adds no members: the same fields as a booking reply under another root name.
    /// </summary>
    public class CheckRatesRS : HotelBookRS
    {
    }

    /// <summary>
    /// Inherits every CheckRatesRQ member, so a booking request repeats the rate check's trace,
    /// room code, dates, currency data, agent and logins, then adds contact details and guests.
    /// </summary>
    public class HotelBookRQ : CheckRatesRQ
    {
        public string FileBookingId { get; set; }
        public string EmailId { get; set; }
        public string MobileNo { get; set; }
        public string Remarks { get; set; }
        public BookRoom[] Rooms { get; set; }
    }

    public class BookRoom
    {
        public Guest[] Adults { get; set; }
        public Guest[] Childs { get; set; }
    }

    public class Guest
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// One shape for Cancel, PreCancel and Retrieve: the handler reads the body into it for all
    /// three, and PreCancel's reply is this type serialised.
    /// </summary>
    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public string SupplierRef { get; set; }
        public string FileBookingId { get; set; }
        public string CancelStatus { get; set; }
        public string CancelId { get; set; }
        public string CancellationCharge { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// Logins travel with the request here, as they do in the search and rate-check requests.
        /// </summary>
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
    }
}
