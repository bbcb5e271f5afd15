-- The back end's tables: static hotel data read by the supplier adapters, and the stored bookings.
Create Table If Not Exists Temp_HotelInfo (
    HotelCode text, HotelName text, PropertyType text, HotelPicture text, Address text, Description text,
    HotelPhone text, HotelEmail text, Latitude text, Longitude text, CityCode text, CityName text,
    CountryCode text, StarRating text, CheckInTime text, CheckOutTime text, Source int, OtherImages text);

Create Table If Not Exists Temp_HotelFacilities (
    HotelCode text, Source int, SectionName text, FacilityName text, Value text, Unit text);

Create Table If Not Exists HotelBookingDetail (
    Id serial Primary Key, FileBookingId text, TraceId text, Supplier text, UserName text, Status text,
    SupplierRQ text, SupplierRS text, BookRQ text, BookRS text, Source text, CreatedOn timestamp Default now());
