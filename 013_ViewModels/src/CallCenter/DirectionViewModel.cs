/*
 * Builds the object graph for a directions result. DirectionViewModel holds geocoded_waypoints,
 * routes and a status string; each Routes has Bounds, legs and an overview polyline; each Legs has
 * steps, and both Legs and Steps carry Distance, Duration and start and end points. Properties
 * keep lowercase underscore names, so a serializer that matches names exactly maps keys directly,
 * and a renamed property would stop being filled. No type sets defaults, so every list and nested
 * object stays null until assigned.
 */
using System.Collections.Generic;

namespace ViewModels.CallCenter{
	public class Geocoded_waypoints{
		public string geocoder_status { get; set; }
		public string place_id { get; set; }
		public IList<string> types { get; set; }
	}

	public class Northeast{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Southwest{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	/// <summary>
	/// Box given by two corner points, northeast and southwest, each a lat/lng pair of doubles.
	/// </summary>
	public class Bounds{
		public Northeast northeast { get; set; }
		public Southwest southwest { get; set; }
	}

	/// <summary>
	/// Pairs display text with an int value; Duration has the same shape.
	/// </summary>
	public class Distance{
		public string text { get; set; }
		public int value { get; set; }
	}

	public class Duration{
		public string text { get; set; }
		public int value { get; set; }
	}

	public class End_location{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Start_location{
		public double lat { get; set; }
		public double lng { get; set; }
	}

	public class Polyline{
		public string points { get; set; }
	}

	public class Steps{
		public Distance distance { get; set; }
		public Duration duration { get; set; }
		public End_location end_location { get; set; }
		public string html_instructions { get; set; }
		public Polyline polyline { get; set; }
		public Start_location start_location { get; set; }
		public string travel_mode { get; set; }
	}

	public class Legs{
		public Distance distance { get; set; }
		public Duration duration { get; set; }
		public string end_address { get; set; }
		public End_location end_location { get; set; }
		public string start_address { get; set; }
		public Start_location start_location { get; set; }
		public IList<Steps> steps { get; set; }
		public IList<string> traffic_speed_entry { get; set; }
		public IList<string> via_waypoint { get; set; }
	}

	public class Overview_polyline{
		public string points { get; set; }
	}

	public class Routes{
		public Bounds bounds { get; set; }
		public string copyrights { get; set; }
		public IList<Legs> legs { get; set; }
		public Overview_polyline overview_polyline { get; set; }
		public string summary { get; set; }
		public IList<string> warnings { get; set; }
		public IList<string> waypoint_order { get; set; }
	}

	public class DirectionViewModel{
		public IList<Geocoded_waypoints> geocoded_waypoints { get; set; }
		public IList<Routes> routes { get; set; }
		public string status { get; set; }
	}
}
