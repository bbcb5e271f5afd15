/*
 * Small helpers for the supplier adapter. They choose the agent's login for a supplier, clamp a
 * cancel deadline, normalise board names and summarise an offer's rooms. They also fill blank city
 * fields, split amenity text and load a hotel's static rows from the database. The only shared
 * state is the board table, which is only read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core;

namespace HotelBookingEngine
{
    public static class Credentials
    {
        /// <summary>
        /// Takes the user name and password of the agent's mapping for the supplier code; false when there is none.
        /// </summary>
        public static bool getCredentials(List<AgentSupplierMapping> mappings, ref string userName, ref string password, ref string relationalPoints, string traceId, string supplierCode, bool isHotel)
        {
            // The first mapping whose SupplierCode equals the code exactly (case-sensitive) wins;
            // a null list or no match returns false and leaves userName and password as they were.
            AgentSupplierMapping mapping = mappings == null ? null : mappings.FirstOrDefault(m => m.SupplierCode == supplierCode);
            if (mapping == null)
                return false;
            userName = mapping.UserName;
            password = mapping.Password;
            return true;
        }
    }

    public static class CancelPolicy
    {
        /// <summary>
        /// The penalty applies from the supplier's date, but no later than the stay date; it is added to the list.
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime supplierDeadline, DateTime stayDate, string traceId, string supplier, ref List<CancelPenaltyType> penalties)
        {
            // Takes the earlier date. Example: a supplier deadline on day 10 and a stay on day 8
            // give day 8. The same object is changed and added, so the caller's penalty and the
            // list entry are one.
            penalty.Deadline = supplierDeadline < stayDate ? supplierDeadline : stayDate;
            penalties.Add(penalty);
        }
    }

    public static class MapHotelBoardBasis
    {
        private static readonly Dictionary<string, string> Boards = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "RO", "RO" }, { "Room Only", "RO" },
            { "BB", "BB" }, { "Bed & Breakfast", "BB" }, { "Bed and Breakfast", "BB" },
            { "HB", "HB" }, { "Half Board", "HB" },
            { "FB", "FB" }, { "Full Board", "FB" },
            { "AI", "AI" }, { "All Inclusive", "AI" }
        };

        public static string GetMappedBoardBasis(string board)
        {
            string code;
            // Input is trimmed and looked up ignoring case; an unknown board comes back as given,
            // untrimmed, and null throws. Example: " half board " gives "HB"; "Soft All Inclusive"
            // stays as is.
            return Boards.TryGetValue(board.Trim(), out code) ? code : board;
        }

        public static bool IsMasterBoardBasis(string code)
        {
            // True only for a master code in its own casing: "BB" is true, "bb" maps to "BB" so it
            // is false, and "Half Board" maps to "HB" so it is false.
            return Boards.ContainsKey(code) && Boards[code] == code;
        }
    }

    public static class HotelRoomsInfo
    {
        /// <summary>
        /// One text for the rooms of an offer: "2 x Double, 1 x Single".
        /// </summary>
        public static string GetHotelRoomInfo(List<string> rooms)
        {
            // Equal names count together, case-sensitive. Example: Double, Single, Double gives "2
            // x Double, 1 x Single"; an empty list gives an empty string.
            return string.Join(", ", rooms.GroupBy(r => r).Select(g => g.Count() + " x " + g.Key));
        }
    }

    public static class HotelProperty
    {
        public static void GetCityInfo(ref HotelRoomRS rooms, HotelCity city)
        {
            // Each field is set only when blank, so values already present are kept.
            if (string.IsNullOrEmpty(rooms.CityName)) rooms.CityName = city.CityName;
            if (string.IsNullOrEmpty(rooms.CountryName)) rooms.CountryName = city.CountryName;
            if (string.IsNullOrEmpty(rooms.CountryCode)) rooms.CountryCode = city.CountryCode;
            if (string.IsNullOrEmpty(rooms.GTCityId)) rooms.GTCityId = city.GTCityId;
        }
    }

    public static class FilterHotelAmenity
    {
        public static void FilterRoomAmenities(string facilities, ref BasicAmenity amenity)
        {
            // Splits on '|', trims, and drops blanks and repeats, replacing any earlier array.
            // Example: "Wifi | TV||Wifi" gives Wifi and TV.
            amenity.Amenities = facilities.Split('|').Select(f => f.Trim()).Where(f => f != "").Distinct().ToArray();
        }
    }

    public class HotelStaticData
    {
        public HotelSource HotelSource { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Table 0: the hotel's static row; table 1: its facilities.
        /// </summary>
        public DataSet GetTempHotelList_HotelWise()
        {
            // Source is the enum's integer (Paximum is 1). Both selects use these parameters, and
            // each fills its own table.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "HotelCode", Id }, { "Source", (int)HotelSource } };
            return Dal.GetDatByDataSet(Dal.CommandType.Text, "Select * From Temp_HotelInfo Where HotelCode=@HotelCode And Source=@Source;" +
                " Select SectionName,FacilityName,Value,Unit From Temp_HotelFacilities Where HotelCode=@HotelCode And Source=@Source", parameters);
        }
    }
}
