/*
 * Extends the backend StationData with what the map and detail screens show. It turns the status
 * strings of a station's ports into status text, a status view, a color, an image name and a
 * tariff string, and picks map pin images from static marker streams. InitializeMarkers must
 * finish before the GetBitmapDescriptor methods run, because those methods read the marker fields
 * it fills. Equals matches stations by PlaceId or by coordinates, and IsNeedToRefresh uses it
 * before comparing port statuses. CopyParams and GetStationData move values between a Station and
 * a plain StationData.
 */
using Norrivio.Chargers.BackendCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanreDex.Services;
using LanreDex.Views;
using LanreDex.Res;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using System.IO;
using System.Reflection;
using LanreDex.Helpers;
using FFImageLoading;

namespace LanreDex.Models
{
    public class Station : StationData
    {
        /// <summary>
        /// Marker images shared by every Station instance. Each holds null until InitializeMarkers
        /// loads it as a resized PNG. After that, the GetBitmapDescriptor methods hand them to
        /// MapManager.GetPinImage.
        /// </summary>
        private static MemoryStream activeMarker;
        private static MemoryStream activeSelectedMarker;
        private static MemoryStream failedMarker;
        private static MemoryStream cableInsertedMarker;
        private static MemoryStream busyMarker;
        private static MemoryStream reservedMarker;
        private static MemoryStream reservedSelectedMarker;
        private static MemoryStream busySelectedMarker;
        private static MemoryStream noneMarker;
        private static MemoryStream noneSelectedMarker;
        private static MemoryStream constructionMarker;
        private static MemoryStream constructionSelectedMarker;
        private static MemoryStream otherMarker;
        private static MemoryStream otherSelectedMarker;
        private static MemoryStream activeDC;
        private static MemoryStream busyDC;
        private static MemoryStream cableInsertedDC;
        private static MemoryStream disableDC;
        private static MemoryStream noneDC;
        private static MemoryStream reservedDC;

        /// <summary>
        /// Variants for stations whose AccessType is Restricted. All three descriptor methods use
        /// activeLimited and noneLimited for such stations, whether or not the pin is selected.
        /// </summary>
        private static MemoryStream activeLimited;
        private static MemoryStream busyLimited;
        private static MemoryStream cableInsertedLimited;
        private static MemoryStream disableLimited;
        private static MemoryStream failedMarkerSelected;
        private static MemoryStream noneLimited;
        private static MemoryStream reservedLimited;
        private static MemoryStream constructionLimited;

        /// <summary>
        /// Image used for clustered pins. InitializeMarkers loads it first, alongside the private
        /// markers.
        /// </summary>
        public static MemoryStream ClusterStream {get; set; }
        [JsonProperty("StationType")]
        public StationType StationType { get; set; }

        /// <summary>
        /// Holds the value for stations that are not from the backend. Backend stations ignore it
        /// on read.
        /// </summary>
        private string placeId;
        [JsonProperty("PlaceId")]
        public string PlaceId 
        {
            // Backend stations derive PlaceId from Id, so two backend stations with the same Id
            // compare equal in Equals. Every other type returns the stored field, which may be
            // null.
            get
            {
                if(StationType != StationType.StationFromBackend)
                    return placeId; 
                else
                    return Id.ToString();
            }
            set
            {
                placeId = value;
            }
        }

        /// <summary>
        /// Null means no distance is known, and the getter then yields an empty string instead of a
        /// number.
        /// </summary>
        private double? distance;
        [JsonProperty("Distance")]
        public string Distance
        {
            // Formats with no decimals, rounding to the nearest whole number, so 1234.6 becomes
            // "1235".
            get { if (!distance.HasValue) { return string.Empty; } else { return distance?.ToString("f0"); } }
            set { try { distance = Convert.ToDouble(value); } catch { distance = 0; } }
        }

        [JsonProperty("ImgSource")]
        public string ImgSource { get; set; }

        [JsonProperty("DistanceStr")]
        public string DistanceStr { get; set; }

        [JsonProperty("NameDistanceStr")]
        public string NameDistanceStr { get; set; }

        [JsonProperty("RouteColor")]
        public Color RouteColor
        {
            // Other-type stations and stations with no ports get the fallback color. Otherwise the
            // branches below follow the same order as StationStatusView, so the route color
            // changes wherever that view changes.
            get
            {
                if(StationType == StationType.Other)
                {
                    return Color.FromHex("#8a92a0");
                }

                if(Ports.Count == 0)
                {
                    return Color.FromHex("#8a92a0");
                }

                // This pass looks for a usable port. Unlike StationStatus, a Failed port counts
                // here alongside Available, CablePlugged and ChargingDone. For example, ports
                // [Failed, Occupied] on a station whose Status is not Construction return on the
                // first port.
                for(int i = 0; i < Ports.Count; i++)
                {
                    if(Ports[i].Status != PortStatusEnum.Available.ToString() && Ports[i].Status != PortStatusEnum.CablePlugged.ToString()
                        && Ports[i].Status != PortStatusEnum.Failed.ToString() && Ports[i].Status != PortStatusEnum.ChargingDone.ToString())
                    {
                        continue;
                    }

                    // While the station is under construction, a usable port does not return here.
                    // The loop keeps going, and the Construction check further down decides the
                    // color.
                    if(Status != StationStatusEnum.Construction.ToString())
                    {
                        return Color.FromHex("#41A250");
                    }
                }

                // These flags are set if any port has the matching status. They are then checked
                // in priority order: Reserved, Occupied, EmergencyStop.
                bool isEmergencyStop = false;
                bool isOccupied = false;
                bool isReserved = false;

                for(int i = 0; i < Ports.Count; i++)
                {
                    if (Ports[i].Status == PortStatusEnum.Reserved.ToString()) { isReserved = true; }
                    if (Ports[i].Status == PortStatusEnum.Occupied.ToString()) { isOccupied = true; }
                    if (Ports[i].Status == PortStatusEnum.EmergencyStop.ToString()) { isEmergencyStop = true; }
                }

                if(isReserved)
                {
                    return Color.FromHex("#41A250");
                }

                if(isOccupied)
                {
                    return Color.FromHex("#41A250"); ;
                }

                if (isEmergencyStop)
                {
                    return Color.FromHex("#41A250");
                }

                // Reached only when no port is Reserved, Occupied or EmergencyStop and no usable
                // port returned earlier.
                if(Status == StationStatusEnum.Construction.ToString())
                {
                    return Color.FromHex("#8a92a0");
                }

                if(Status == StationStatusEnum.Unknown.ToString())
                {
                    return Color.FromHex("#8a92a0");
                }

                return Color.FromHex("#8a92a0");
            }
        }

        private string time;

        [JsonProperty("Time")]
        public string Time 
        { 
            // Never returns null, so bindings get an empty string when no time has been set.
            get
            {
                if (time == null) 
                {
                    return string.Empty; 
                }
                return time; 
            }
            set { time = value; }
        }

        [JsonIgnore]
        public Position Position { 
            get 
            {
                // Built fresh on each read from Latitude and Longitude. Equals and GetHashCode
                // rely on this getter.
                return new Position((double)this.Latitude, 
                                    (double)this.Longitude);
            } 
            set
            {
                // The setter writes the coordinates back, so later reads of Position reflect the
                // new values.
                this.Latitude = value.Latitude;
                this.Longitude = value.Longitude;
            }
        }

        [JsonIgnore]
        public Pin Pin { get; set; }

        [JsonProperty("Phone")]
        public string Phones { get; set; }

        /// <summary>
        /// Evaluated once, when the Station type is first initialized. That is when the
        /// IScreenHelper is looked up.
        /// </summary>
        public static float Density { get; set; } = (float)DependencyService.Get<IScreenHelper>().GetDensity();

        [JsonProperty("MapUrl")]
        public string MapUrl { get; set; }

        [JsonProperty("StationImage")]
        public string StationImage
        {
            get
            {
                // A station picture URL always wins over the theme-based default image.
                if (!String.IsNullOrEmpty(PictureURL)) return PictureURL;
                
                var theme = SettingsView.CurrTheme;

                // Reading this property has a side effect for the system theme: it stores
                // SystemTheme in the app properties and in App.currTheme. It then maps the OS
                // theme to a concrete one, with Dark and Unspecified both becoming Black.
                if (theme == SettingsView.Theme.SystemTheme)
                {
                    App.SetProperty("Theme", SettingsView.Theme.SystemTheme);
                    App.currTheme = SettingsView.Theme.SystemTheme.ToString();
                    var systemTheme = Application.Current.RequestedTheme;
                    if (systemTheme == OSAppTheme.Dark)
                    {
                        theme = SettingsView.Theme.Black;
                    }
                    else if (systemTheme == OSAppTheme.Light)
                    {
                        theme = SettingsView.Theme.White;
                    }
                    else
                    {
                        theme = SettingsView.Theme.Black;
                    }
                }

                // Only Black gets the dark image. White, and any other theme value, gets the light
                // image.
                if (theme == SettingsView.Theme.Black) return "default_station_image_dark.png";
                else return "default_station_image_light.png";
            }
        }

        [JsonProperty("FullAddress")]
        public string FullAddress
        {
            get
            {
                // Backend stations join Country, Region, Town and Address with single spaces. A
                // null part becomes an empty string, which leaves a doubled space instead of
                // throwing.
                if (StationType == StationType.StationFromBackend)
                {
                    return  this.Country + " " + 
                            this.Region + " " +
                            this.Town + " " +
                            Address;
                }
                else
                { 
                    return Address; 
                }
            }
        }

        [JsonProperty("FullAddressShort")]
        public string FullAddressShort { get { return this.Town + ", " + Address; } }

        [JsonProperty("IsCompletelyFilled")]
        public bool IsCompletelyFilled
        {
            get
            {
                // Only Other-type stations can be incomplete. They count as filled once MapUrl is
                // set.
                if (StationType != StationType.Other)
                {
                    return true;
                }
                else
                {
                    return MapUrl != null;
                }
            }
        }

        [JsonProperty("StationStatus")]
        public string StationStatus
        {
            get
            {
                // Applies only to backend stations. Every other type shows the another-station
                // text, and a station with no ports is unavailable.
                if (StationType == StationType.StationFromBackend)
                {
                    if (Ports.Count == 0)
                    {
                        return Resource.TextUnavailable;
                    }

                    // Both flags start true, and any port that does not match clears them. They
                    // stay true only if every port matches. For example, ports [Occupied,
                    // Reserved] keep isBusyReserved, while [Occupied, EmergencyStop] clear both
                    // flags.
                    bool isBusyReserved = true;
                    bool isEmergencyStop = true;
                    
                    for (int i = 0; i < Ports.Count; i++)
                    {
                        // Returns as soon as one port can be used. Failed does not count as usable
                        // here, which differs from StationStatusView and RouteColor.
                        if (Ports[i].Status == PortStatusEnum.Available.ToString() ||
                            Ports[i].Status == PortStatusEnum.CablePlugged.ToString() ||
                            Ports[i].Status == PortStatusEnum.ChargingDone.ToString())
                        {
                            return Resource.TextAvailable;
                        }

                        if (Ports[i].Status != PortStatusEnum.Occupied.ToString() &&
                            Ports[i].Status != PortStatusEnum.Reserved.ToString())
                        {
                            isBusyReserved = false;
                        }

                        if (Ports[i].Status != PortStatusEnum.EmergencyStop.ToString())
                        {
                            isEmergencyStop = false;
                        }
                    }

                    if (isBusyReserved)
                    {
                        return Resource.TextBusyReserve;
                    }

                    if (isEmergencyStop)
                    {
                        return Resource.TextEmergencyStop;
                    }

                    // Compares the station's own Status with the name of the port enum's Unknown
                    // value. Any other station status falls through to unavailable.
                    if (Status == PortStatusEnum.Unknown.ToString())
                    {
                        return Resource.TextUnknownStatus;
                    }

                    return Resource.TextUnavailable;
                }
                else
                {
                    return Resource.TextAnotherStation;
                }
            }
        }

        [JsonProperty("StationStatusView")]
        public StationStatusView StationStatusView
        {
            get
            {
                // Returns Other before looking at ports. Because of that, the port loop below
                // needs at least one port and a type that is not Other.
                if (StationType == StationType.Other)
                {
                    return StationStatusView.Other;
                }

                if (Ports.Count == 0)
                {
                    return StationStatusView.Disavailable;
                }

                // A port that is Available, CablePlugged, Failed or ChargingDone makes the view
                // Available, unless the station itself is under construction.
                for (int i = 0; i < Ports.Count; i++)
                {
                    if (Ports[i].Status != PortStatusEnum.Available.ToString() && Ports[i].Status != PortStatusEnum.CablePlugged.ToString()
                        && Ports[i].Status != PortStatusEnum.Failed.ToString() && Ports[i].Status != PortStatusEnum.ChargingDone.ToString())
                    {
                        continue;
                    }

                    if (Status != StationStatusEnum.Construction.ToString())
                    {
                        return StationStatusView.Available;
                    }
                }

                // Any single Reserved port wins over an Occupied one, and Occupied wins over
                // EmergencyStop. For example, ports [Occupied, Reserved] give Reserved.
                bool isEmergencyStop = false;
                bool isOccupied = false;
                bool isReserved = false;

                for (int i = 0; i < Ports.Count; i++)
                {
                    if (Ports[i].Status == PortStatusEnum.Reserved.ToString()) { isReserved = true; }
                    if (Ports[i].Status == PortStatusEnum.Occupied.ToString()) { isOccupied = true; }
                    if (Ports[i].Status == PortStatusEnum.EmergencyStop.ToString()) { isEmergencyStop = true; }
                }

                // Unlike StationStatus, one matching port is enough here; it is not required of
                // all ports.
                if (isReserved) 
                { 
                    return StationStatusView.Reserved; 
                }
                

                if (isOccupied) 
                { 
                    return StationStatusView.Occupied; 
                }

                if (isEmergencyStop) 
                { 
                    return StationStatusView.EmergencyStop; 
                }

                if (Status == StationStatusEnum.Construction.ToString()) 
                { 
                    return StationStatusView.Construction; 
                }

                if (Status == StationStatusEnum.Unknown.ToString()) 
                { 
                    return StationStatusView.Disavailable; 
                }

                return StationStatusView.Disavailable;
            }
        }

        [JsonProperty("StationStatusColor")]
        public Color StationStatusColor
        {
            get
            {
                // Any station that is not from the backend, or a backend station with no ports,
                // gets Gray.
                if (StationType == StationType.StationFromBackend)
                {
                    if (Ports.Count == 0)
                    {
                        return Color.Gray;
                    }

                    // Each flag survives only if every port has that one status, because one port
                    // with a different status clears it. Mixed ports, such as [Occupied,
                    // Reserved], clear both isBusy and isReserved and end in Gray.
                    bool isBusy = true;
                    bool isReserved = true;
                    bool isEmergencyStop = true;
                    bool isEmergencyStopTemp = true;

                    for (int i = 0; i < Ports.Count; i++)
                    {
                        if(Ports[i].Status == PortStatusEnum.Available.ToString() ||
                            Ports[i].Status == PortStatusEnum.CablePlugged.ToString() ||
                            Ports[i].Status == PortStatusEnum.ChargingDone.ToString())
                        {
                            return Color.FromHex("#41A250");
                        }

                        if(Ports[i].Status != PortStatusEnum.Occupied.ToString())
                        {
                            isBusy = false;
                        }

                        if (Ports[i].Status != PortStatusEnum.Reserved.ToString())
                        {
                            isReserved = false;
                        }

                        // Tracks whether every port reports Construction. That case shares its hex
                        // color with the all-occupied case.
                        if (Ports[i].Status != PortStatusEnum.Construction.ToString())
                        {
                            isEmergencyStopTemp = false;
                        }

                        if (Ports[i].Status != PortStatusEnum.EmergencyStop.ToString())
                        {
                            isEmergencyStop = false;
                        }
                    }

                    // All-occupied is checked before all-reserved, then all emergency stop, then
                    // all construction.
                    if (isBusy)
                    {
                        return Color.FromHex("#00A1D3");
                    }

                    if (isReserved)
                    {
                        return Color.FromHex("#a557de");
                    }

                    if (isEmergencyStop)
                    {
                        return Color.FromHex("#CC4F49");
                    }

                    if (isEmergencyStopTemp)
                    {
                        return Color.FromHex("#00A1D3");
                    }

                    if (Status == PortStatusEnum.Unknown.ToString())
                    {
                        return Color.Gray;
                    }
                    return Color.Gray;
                }
                else
                {
                    return Color.Gray;
                }
            }
        }

        [JsonProperty("StationStatusImage")]
        public string StationStatusImage
        {
            get
            {
                // Follows the same rules as StationStatus, with image names instead of resource
                // text, so the two stay consistent.
                if (StationType == StationType.StationFromBackend)
                {
                    if (Ports.Count == 0)
                    {
                        return "station_not_available";
                    }

                    bool isBusyReserved = true;
                    bool isEmergencyStop = true;

                    for (int i = 0; i < Ports.Count; i++)
                    {
                        if (Ports[i].Status == PortStatusEnum.Available.ToString() ||
                            Ports[i].Status == PortStatusEnum.CablePlugged.ToString() ||
                            Ports[i].Status == PortStatusEnum.ChargingDone.ToString())
                        {
                            return "station_available";
                        }

                        if (Ports[i].Status != PortStatusEnum.Occupied.ToString() &&
                            Ports[i].Status != PortStatusEnum.Reserved.ToString())
                        {
                            isBusyReserved = false;
                        }

                        if (Ports[i].Status != PortStatusEnum.EmergencyStop.ToString())
                        {
                            isEmergencyStop = false;
                        }
                    }

                    if (isBusyReserved)
                    {
                        return "station_reserved";
                    }

                    if (isEmergencyStop)
                    {
                        return "station_stop";
                    }

                    // As in StationStatus, this compares the station Status with the name of the
                    // port enum's Unknown value.
                    if (Status == PortStatusEnum.Unknown.ToString())
                    {
                        return "station_unknown";
                    }

                    return "station_not_available";
                }
                else
                {
                    return "station_unknown";
                }
            }
        }

        [JsonProperty("StationInfoTariff")]
        public string StationInfoTariff
        {
            get
            {
                // Applies to backend stations with at least one port. Every other case reports the
                // tariff as unknown.
                if (StationType == StationType.StationFromBackend)
                {
                    if (Ports.Count != 0)
                    {
                        // Starts out as the first port whose tariff needs no payment. It is
                        // replaced by the cheapest paid port if one parses.
                        var port = Ports?.Find(p => p != null && p.Tariff?.PaymentReqired == false);
                        try
                        {
                            // Double.MaxValue marks that no paid price has been parsed yet.
                            double currMinPriceTariff = Double.MaxValue;
                            bool isFree = false;
                            for (int i = 0; i < Ports.Count; i++)
                            {
                                // Free ports only set isFree and are skipped, so they never enter
                                // the minimum-price search.
                                if (Ports[i].Tariff?.PaymentReqired == false)
                                {
                                    isFree = true;
                                    continue;
                                }
                                // Takes the first space-separated word of the tariff description
                                // and turns a comma into a decimal point before parsing. For
                                // example, "12,5 per kWh" gives 12.5. A null tariff, a null
                                // description or a first word that is not a number throws, and the
                                // catch below handles it.
                                double currParsedPriceTariff = Double.Parse(Ports[i]?.Tariff?.Description.Split().First().Replace(',', '.'),
                                    System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                                if (currParsedPriceTariff < currMinPriceTariff)
                                {
                                    currMinPriceTariff = currParsedPriceTariff;
                                    port = Ports[i];
                                }
                            }
                            // A mix of free and paid ports shows Free. If every port is free, the
                            // free port's own description is shown instead.
                            if  (isFree && currMinPriceTariff != Double.MaxValue)
                            {
                                return ChargingResource.Free;
                            }
                            else if (isFree && currMinPriceTariff == Double.MaxValue)
                            {
                                return port.Tariff?.Description;
                            }

                            // Reached only when no port is free. If every port's Price is 0, the
                            // result is Free regardless of the descriptions.
                            bool isTariffPriceEqualsPortsCount = true;

                            foreach (var currPort in Ports)
                            {
                                if (currPort.Tariff.Price != 0)
                                {
                                    isTariffPriceEqualsPortsCount = false;
                                }
                            }

                            if (isTariffPriceEqualsPortsCount)
                            {
                                return ChargingResource.Free;
                            }

                            // Otherwise shows the From text followed by the description of the
                            // cheapest parsed port.
                            return ChargingResource.From + " " + port?.Tariff?.Description;
                        }
                        catch (Exception)
                        {
                            // If parsing or a null tariff throws, the result falls back to the
                            // first port's description, which may be null.
                            return Ports?.First()?.Tariff?.Description;
                        }
                    }
                    else
                    {
                        return Resource.TextTariffIsUnknown;
                    }
                }
                else
                {
                    return Resource.TextTariffIsUnknown;
                }                
            }
        }
        
        /// <summary>
        /// Loads each marker one after another from embedded resources. The descriptor methods read
        /// these fields, so they hold null until this task completes.
        /// </summary>
        public static async Task InitializeMarkers() 
        {
            ClusterStream = await GetMarkerStream("LanreDex.Images.cluster.png");

            activeMarker = await GetMarkerStream("LanreDex.Images.active.png");
            activeSelectedMarker = await GetMarkerStream("LanreDex.Images.active_selected.png");
            busyMarker = await GetMarkerStream("LanreDex.Images.busy.png");
            failedMarker = await GetMarkerStream("LanreDex.Images.disable.png");
            failedMarkerSelected = await GetMarkerStream("LanreDex.Images.disable_selected.png");
            cableInsertedMarker = await GetMarkerStream("LanreDex.Images.cable_inserted.png");
            busySelectedMarker = await GetMarkerStream("LanreDex.Images.busy_selected.png");
            reservedMarker = await GetMarkerStream("LanreDex.Images.reserve.png");
            reservedSelectedMarker = await GetMarkerStream("LanreDex.Images.reserve_selected.png");
            noneMarker = await GetMarkerStream("LanreDex.Images.none.png");
            noneSelectedMarker = await GetMarkerStream("LanreDex.Images.none_selected.png");
            constructionMarker = await GetMarkerStream("LanreDex.Images.сonstruction.png");
            constructionSelectedMarker = await GetMarkerStream("LanreDex.Images.сonstruction_selected.png");
            otherMarker = await GetMarkerStream("LanreDex.Images.other.png");
            otherSelectedMarker = await GetMarkerStream("LanreDex.Images.other_selected.png");

            activeDC = await GetMarkerStream("LanreDex.Images.activeDC.png");
            busyDC = await GetMarkerStream("LanreDex.Images.busyDC.png");
            cableInsertedDC = await GetMarkerStream("LanreDex.Images.cableInsertedDC.png");
            disableDC = await GetMarkerStream("LanreDex.Images.disableDC.png");
            noneDC = await GetMarkerStream("LanreDex.Images.noneDC.png");
            reservedDC = await GetMarkerStream("LanreDex.Images.reservedDC.png");

            activeLimited = await GetMarkerStream("LanreDex.Images.active_limited.png");
            busyLimited = await GetMarkerStream("LanreDex.Images.busy_limited.png");
            cableInsertedLimited = await GetMarkerStream("LanreDex.Images.cableInserted_limited.png");
            disableLimited = await GetMarkerStream("LanreDex.Images.disable_limited.png");
            noneLimited = await GetMarkerStream("LanreDex.Images.none_limited.png");
            reservedLimited = await GetMarkerStream("LanreDex.Images.reserved_limited.png");
        }

        /// <summary>
        /// Maps a port's raw status string to display text. "Disabled" and any status not listed
        /// here both give the unknown text.
        /// </summary>
        public static string GetPortStatus(PortData port)
        {
            switch (port.Status)
            {
                case "Available":
                    return Resource.TextAvailable_;
                case "Occupied":
                    return Resource.TextBusy;
                case "Reserved":
                    return Resource.TextReserved_;
                case nameof(PortStatusEnum.EmergencyStop):
                    return Resource.TextEmergencyStop;
                case nameof(PortStatusEnum.Construction):
                    // A literal string rather than a resource, so it is not localized.
                    return "Contruction";
                case "Disabled":
                    return Resource.TextUnknown;
                default:
                    return Resource.TextUnknown;
            }
        }

        /// <summary>
        /// Returns true only for a station that Equals this one and is not Other-type, when some
        /// port status differs at the same position.
        /// </summary>
        public bool IsNeedToRefresh(Station station)
        {
            if(station.StationType == StationType.Other || Equals(station) == false)
            {
                return false;
            }

            // Sorts both port lists in place by Name so that ports line up by position. This
            // reorders the Ports of both stations as a side effect.
            Ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));
            station.Ports.Sort((port1, port2) => port1.Name.CompareTo(port2.Name));

            int countPorts = Ports.Count;

            // The loop runs over this station's port count and reads the other station's list at
            // the same indexes.
            for (int i = 0; i < countPorts; i++)
            {
                if (Ports[i].Status != station.Ports[i].Status)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restricted-access stations use the limited markers; others use the regular ones. The
        /// active marker is picked only for an available station whose first port reports
        /// connected; a station with no ports, or a null Connected, gets a none marker.
        /// </summary>
        public BitmapDescriptor GetBitmapDescriptor()
        {
            // Starts from the plain none marker. Every branch below overwrites it.
            MemoryStream temp = Station.noneMarker;

            if(AccessType == AccessTypeEnum.Restricted.ToString())
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeLimited;
                    }
                    else
                    {
                        temp = noneLimited;
                    }
                }
                else
                {
                    temp = noneLimited;
                }
            }
            else
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeMarker;
                    }
                    else
                    {
                        temp = noneMarker;
                    }
                }
                else
                {
                    temp = noneMarker;
                }
            }            

            // Construction overrides any marker chosen above, including a restricted one.
            if (Status == StationStatusEnum.Construction.ToString())
            {
                temp = Station.constructionMarker;
            }

            // MapManager.GetPinImage builds the final pin image from this station and the chosen
            // base marker, and the result is wrapped as a map descriptor.
            var image = MapManager.GetPinImage(this, temp); 

            return BitmapDescriptorFactory.FromStream(image);            
        }

        /// <summary>
        /// Same selection as GetBitmapDescriptor, but unrestricted stations use the DC markers.
        /// Restricted stations still get the shared limited markers, and construction stations get
        /// the plain construction marker.
        /// </summary>
        public BitmapDescriptor GetBitmapDescriptorDC()
        {
            MemoryStream temp = Station.noneMarker;

            if (AccessType == AccessTypeEnum.Restricted.ToString())
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeLimited;
                    }
                    else
                    {
                        temp = noneLimited;
                    }
                }
                else
                {
                    temp = noneLimited;
                }
            }
            else
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeDC;
                    }
                    else
                    {
                        temp = noneDC;
                    }
                }
                else
                {
                    temp = noneDC;
                }
            }

            if (Status == StationStatusEnum.Construction.ToString())
            {
                temp = Station.constructionMarker;
            }

            var image = MapManager.GetPinImage(this, temp);

            return BitmapDescriptorFactory.FromStream(image);
        }

        /// <summary>
        /// Same selection as GetBitmapDescriptor with the selected marker variants. Restricted
        /// stations still use the unselected limited markers.
        /// </summary>
        public BitmapDescriptor GetSelectedBitmapDescriptor()
        {
            MemoryStream temp = Station.noneMarker;

            if (AccessType == AccessTypeEnum.Restricted.ToString())
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeLimited;
                    }
                    else
                    {
                        temp = noneLimited;
                    }
                }
                else
                {
                    temp = noneLimited;
                }
            }
            else
            {
                if (Status == StationStatusEnum.Available.ToString())
                {
                    if (this.Ports.FirstOrDefault()?.Connected == true)
                    {
                        temp = activeSelectedMarker;
                    }
                    else
                    {
                        temp = noneSelectedMarker;
                    }
                }
                else
                {
                    temp = noneSelectedMarker;
                }
            }

            // Under construction, the selected construction marker replaces whatever was chosen
            // above.
            if (Status == StationStatusEnum.Construction.ToString())
            {
                temp = Station.constructionSelectedMarker;
            }

            var image = MapManager.GetPinImage(this, temp);

            return BitmapDescriptorFactory.FromStream(image);
        }

        /// <summary>
        /// Requires the exact type Station, so instances of a subclass never compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Station))
            {
                return false;
            }
            Station station = (Station)obj;
            // Stations of the same type match on PlaceId, which for backend stations is the Id
            // string. Two stations of different types match on position instead.
            if(this.StationType ==  station.StationType)
            {
                if (station.PlaceId == this.PlaceId)
                {
                    return true;
                }
            }
            else
            {
                // Coordinates are rounded to six decimals before comparing. For example,
                // 55.7558261 and 55.7558259 both round to 55.755826 and count as equal.
                if (Math.Round(this.Position.Latitude, 6) == Math.Round(station.Position.Latitude, 6) 
                    && Math.Round(this.Position.Longitude, 6) == Math.Round(station.Position.Longitude, 6))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hashes the same six-decimal rounded coordinates that Equals uses when the types differ.
        /// </summary>
        public override int GetHashCode()
        {
            return Math.Round(this.Position.Latitude, 6).GetHashCode() + Math.Round(this.Position.Longitude, 6).GetHashCode();
        }

        /// <summary>
        /// Copies another Station's values into this one, including Pin, StationType and MapUrl.
        /// </summary>
        public void CopyParams(Station otherStation)
        {
            this.AccessType = otherStation.AccessType;
            this.Comments = otherStation.Comments;
            this.Id = otherStation.Id;
            this.Latitude = otherStation.Latitude;
            this.Longitude = otherStation.Longitude;
            this.Phones = otherStation.Phones?.ToString();
            // Reads through the PlaceId getter, so a backend source copies its Id as a string.
            this.placeId = otherStation.PlaceId;
            this.Country = otherStation.Country;
            this.InfoMessage = otherStation.InfoMessage;
            this.NetworkName = otherStation.NetworkName;
            this.OpenHours = otherStation.OpenHours;
            this.PaymentType = otherStation.PaymentType;
            this.Pin = otherStation.Pin;
            // Assigns the list reference, so both stations share one Ports list, and sorting in
            // IsNeedToRefresh reorders it for both.
            this.Ports = otherStation.Ports;
            this.PostIndex = otherStation.PostIndex;
            this.Region = otherStation.Region;
            this.StationType = otherStation.StationType;
            this.Status = otherStation.Status;
            this.Town = otherStation.Town;
            this.Address = otherStation.Address;
            this.MapUrl = otherStation.MapUrl;
            this.Name = otherStation.Name;
            this.Phones = otherStation.Phones;
            this.PlaceId = otherStation.PlaceId;
            this.Web = otherStation.Web;
            PictureURL = otherStation.PictureURL;

        }

        /// <summary>
        /// Copies only backend data. StationType, PlaceId, Pin and MapUrl keep their current
        /// values.
        /// </summary>
        public void CopyParams(StationData otherStation)
        {
            this.AccessType = otherStation.AccessType;
            this.Comments = otherStation.Comments;
            this.Id = otherStation.Id;
            this.Latitude = otherStation.Latitude;
            this.Longitude = otherStation.Longitude;
            this.Phones = otherStation.Phones?.ToString();
            this.Country = otherStation.Country;
            this.InfoMessage = otherStation.InfoMessage;
            this.NetworkName = otherStation.NetworkName;
            this.OpenHours = otherStation.OpenHours = otherStation.OpenHours;
            this.PaymentType = otherStation.PaymentType;
            this.Ports = otherStation.Ports;
            this.PostIndex = otherStation.PostIndex;
            this.PictureURL = otherStation.PictureURL;
            this.Region = otherStation.Region;
            this.Status = otherStation.Status;
            this.Town = otherStation.Town;
            this.Address = otherStation.Address;
            this.Name = otherStation.Name;
            this.Web = otherStation.Web;
        }

        /// <summary>
        /// Builds a new StationData from this station. Ports is passed by reference rather than
        /// copied.
        /// </summary>
        public StationData GetStationData()
        {
            // Phones is read from base.Phones, not from the string Phones declared on Station, so
            // a value held only in Station.Phones is not carried over.
            return new StationData 
            {
                AccessType = this.AccessType,
                Comments = this.Comments,
                Id = this.Id,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                Phones = base.Phones,
                Country = this.Country,
                InfoMessage = this.InfoMessage,
                NetworkName = this.NetworkName,
                OpenHours = this.OpenHours = this.OpenHours,
                PaymentType = this.PaymentType,
                Ports = this.Ports,
                PostIndex = this.PostIndex,
                PictureURL = this.PictureURL,
                Region = this.Region,
                Status = this.Status,
                Town = this.Town,
                Address = this.Address,
                Name = this.Name,
                Web = this.Web,
            };
        }

        /// <summary>
        /// Produces one marker image scaled to a square of 54 units, converted to pixels by the
        /// screen helper.
        /// </summary>
        private static async Task<MemoryStream> GetMarkerStream(string markerImg)
        {
            var screenHelper = DependencyService.Get<IScreenHelper>();
            float px = (float)screenHelper.GetPixelsFromDpi(54);
            float py = (float)screenHelper.GetPixelsFromDpi(54);
            // Looks up the embedded resource by its full manifest name in the assembly that
            // contains App.
            var res = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(markerImg);
            var image = DependencyService.Get<IMediaService>().ResizeImage(res.ToByteArray(), px, py);
            return ReadAllBytes(new MemoryStream(image));
        }

        /// <summary>
        /// Callers get a MemoryStream either way. GetMarkerStream always passes one, so its call
        /// returns the argument directly.
        /// </summary>
        private static MemoryStream ReadAllBytes(Stream instream)
        {
            // An existing MemoryStream is returned as-is. Only other stream types are copied into
            // a new one.
            if (instream is MemoryStream)
                return (MemoryStream)instream;

            var memoryStream = new MemoryStream();
            instream.CopyTo(memoryStream);
            return memoryStream;
        }
    }
}
