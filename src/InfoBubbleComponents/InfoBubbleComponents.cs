/*
 * Holds the string keys used for info bubble types and a table that pairs each aquascaping feature
 * with its two counting functions. The string fields matter by their values, and the
 * aquascapingDataSets list lets callers loop over all eight features, reading dlc and type from
 * each entry and calling its counters with an AnimalStats and an ObjectData.
 */
using System;
using System.Collections.Generic;

namespace InfoBubbleComponents
{
	public static class Type
	{
		/// <summary>
		/// Each key's value is the string that matters; several values differ from their field
		/// names, so matching must use the value, not the name.
		/// </summary>
		public static string Capacity = "Capacity";

		public static string Mechanical = "Mechanical";

		public static string Skimming = "Skimming";

		public static string NitrateReacting = "NitrateReacting";

		public static string UV = "UV";

		public static string Mood = "Mood";

		public static string WaterQuality = "waterQuality";

		/// <summary>
		/// Heating holds lowHeating and Chilling holds lowChilling, not the field names.
		/// </summary>
		public static string Heating = "lowHeating";

		public static string Chilling = "lowChilling";

		public static string Disconnected = "Disconnected";

		public static string Points = "Points";

		public static string Accessible = "Accessible";

		public static string Coral = "Coral";

		public static string Lighting = "Lighting";

		public static string RiskOfDeath = "RiskOfDeath";

		/// <summary>
		/// ViewRate holds ViewPercentage.
		/// </summary>
		public static string ViewRate = "ViewPercentage";

		public static string WrongWater = "WrongWater";

		public static string LowAcid = "lowAcid";

		public static string LowAlkaline = "lowAlkaline";

		public static string TooMuchAcid = "tooMuchAcid";

		public static string TooMuchAlkaline = "tooMuchAlkaline";

		public static string LandCapacity = "landCapacity";

		/// <summary>
		/// Eight entries in a fixed order: plant, rock and cave use TankData counters and have a
		/// null dlc, while the remaining five take their dlc and type strings from
		/// AnimalStats.IsBogwood, IsFloatingCover and the like, and their counters from the
		/// LikesBogwood, LikesFloatingCover and similar classes.
		/// </summary>
		public static List<AquascapingDataSet> aquascapingDataSets = new List<AquascapingDataSet>
		{
			new AquascapingDataSet
			{
				// A null dlc marks the three base entries; the others carry the dlc string from
				// their Is class.
				dlc = null,
				type = "plant",
				GetReq = new Func<AnimalStats, ObjectData, int>(TankData.CountLikesPlant),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(TankData.CountHowManyPlant)
			},
			new AquascapingDataSet
			{
				dlc = null,
				type = "rock",
				GetReq = new Func<AnimalStats, ObjectData, int>(TankData.CountLikesRock),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(TankData.CountHowManyRock)
			},
			new AquascapingDataSet
			{
				dlc = null,
				type = "cave",
				GetReq = new Func<AnimalStats, ObjectData, int>(TankData.CountLikesCave),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(TankData.CountHowManyCave)
			},
			new AquascapingDataSet
			{
				dlc = AnimalStats.IsBogwood.Dlc,
				type = AnimalStats.IsBogwood.Type,
				GetReq = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesBogwood.CountLikesBogwood),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesBogwood.CountHowManyBogwood)
			},
			new AquascapingDataSet
			{
				dlc = AnimalStats.IsFloatingCover.Dlc,
				type = AnimalStats.IsFloatingCover.Type,
				GetReq = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFloatingCover.CountLikes),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFloatingCover.CountHowMany)
			},
			new AquascapingDataSet
			{
				dlc = AnimalStats.IsFluffyFoliage.Dlc,
				type = AnimalStats.IsFluffyFoliage.Type,
				GetReq = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFluffyFoliage.CountLikes),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFluffyFoliage.CountHowMany)
			},
			new AquascapingDataSet
			{
				dlc = AnimalStats.IsFlatSurface.Dlc,
				type = AnimalStats.IsFlatSurface.Type,
				GetReq = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFlatSurface.CountLikes),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesFlatSurface.CountHowMany)
			},
			new AquascapingDataSet
			{
				dlc = AnimalStats.IsVerticalSurface.Dlc,
				type = AnimalStats.IsVerticalSurface.Type,
				GetReq = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesVerticalSurface.CountLikes),
				GetHowMany = new Func<AnimalStats, ObjectData, int>(AnimalStats.LikesVerticalSurface.CountHowMany)
			}
		};
	}

	/// <summary>
	/// One row of the aquascaping table: a type name, the dlc string it belongs to or null, and two
	/// functions that each take an AnimalStats and an ObjectData and return a count.
	/// </summary>
	public class AquascapingDataSet
	{
		public string dlc;

		public string type;

		/// <summary>
		/// Bound to the CountLikes functions in the table.
		/// </summary>
		public Func<AnimalStats, ObjectData, int> GetReq;

		/// <summary>
		/// Bound to the CountHowMany functions in the table.
		/// </summary>
		public Func<AnimalStats, ObjectData, int> GetHowMany;
	}
}
