/*
 * Static hardware detection for Android e-ink readers, built from the Build manufacturer, model,
 * brand and product strings, plus the display metrics for one check. Manufacturer checks
 * upper-case the string and test for a substring, so any manufacturer that contains the marker
 * matches. Model checks pair one of those manufacturer tests with a model substring, and IsInkBook
 * ORs all inkBOOK variants together. IsSupportedEink and HasJoystick instead require the whole
 * upper-cased model to equal an entry in a fixed list.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using System;
using System.Linq;
using Android.Views;

namespace Ralmetra.Reader.Native.Platforms.Monodroid
{
	public class DeviceHardwareUtils
	{
		const string IcarusManufacturer = "ICARUS";
		const string OnyxManufacturer = "ONYX";
		const string ArtaTechManufacturer = "ARTATECH";
		const string InkBookManufacturer = "INKBOOK";
		const string RockchipManufacturer = "ROCKCHIP";

		/// <summary>
		/// Set by Monodroid.Init. IsStandardInkBook reads Context.Resources, and IsInkBook,
		/// IsRalmetra and IsSupportedEink evaluate it first, so this must be assigned before any of
		/// them is read.
		/// </summary>
		public static Context Context { get; set; }

		public static bool HasManufacturer { get { return !string.IsNullOrEmpty(Build.Manufacturer); } }
		public static bool HasModel { get { return !string.IsNullOrEmpty(Build.Model); } }
		public static bool HasBrand { get { return !string.IsNullOrEmpty(Build.Brand); } }
		public static bool HasProduct { get { return !string.IsNullOrEmpty(Build.Product); } }
		public static bool IsIcarus { get { return HasManufacturer && (Build.Manufacturer.ToUpper().Contains(IcarusManufacturer)); } }
		public static bool IsOnyx { get { return HasManufacturer && (Build.Manufacturer.ToUpper().Contains(OnyxManufacturer)); } }
		public static bool IsArtaTech { get { return HasManufacturer && (Build.Manufacturer.ToUpper().Contains(ArtaTechManufacturer)); } }
		public static bool IsRockchip { get { return HasManufacturer && (Build.Manufacturer.ToUpper().Contains(RockchipManufacturer)); } }
		public static bool IsInkBookManufacturer { get { return HasManufacturer && (Build.Manufacturer.ToUpper().Contains(InkBookManufacturer)); } }
		/// <summary>
		/// Ralmetra hardware is by definition any inkBOOK model.
		/// </summary>
		public static bool IsRalmetra { get { return IsInkBook; } }

		public static bool IsInkBook
		{
			get
			{
				return IsStandardInkBook || IsInkBookObsidian || IsInkBook8 || IsInkBookClassic2 || IsInkBookPrime || IsInkBookLumos || IsInkBookPrimeHD || IsInkBookExplore || IsInkBookCalypso || IsInkBookCalypsoPlus || IsInkBookFocus || IsInkBookFocusPlus || IsInkBookFocusColor || IsInkBookSolaris;
			}
		}
		public static bool IsStandardInkBook
		{
			get
			{
				// The display test runs before the manufacturer test below, so Context is read on
				// every device. Android density is dpi/160: 212/160 = 1.325, which lies inside the
				// (1.32, 1.33) window, so the density and dpi checks agree for a matching 758x944
				// screen.
				DisplayMetrics metrics = Context.Resources.DisplayMetrics;
				bool densityOK = (metrics.Density > 1.32) && (metrics.Density < 1.33);
				bool dpiOK = ((int)metrics.DensityDpi) == 212;
				bool resolutionOK = (metrics.HeightPixels == 944) && (metrics.WidthPixels == 758);
				bool displayOK = densityOK && dpiOK && resolutionOK;

				return (IsArtaTech && Build.Model.ToUpper().Contains("RK30SDK")) && displayOK;
			}
		}

		public static bool IsInkBookObsidian
		{
			get
			{
				// Needs all four Build strings present. Unlike the other variants, the
				// manufacturer marker here is BOYUE, while the brand carries INKBOOK.
				return HasModel && HasManufacturer && HasBrand && HasProduct &&
				   Build.Model.ToUpper().Contains("RK30SDK") && Build.Manufacturer.ToUpper().Contains("BOYUE") &&
				   Build.Brand.ToUpper().Contains(InkBookManufacturer) && Build.Product.ToUpper().Contains("T63-AG");
			}
		}

		public static bool IsInkBook8
		{
			get
			{
				return HasModel && HasManufacturer && HasBrand && HasProduct &&
				 Build.Model.ToUpper().Contains("RK30SDK") && Build.Manufacturer.ToUpper().Contains(ArtaTechManufacturer) &&
				 Build.Brand.ToUpper().Contains(InkBookManufacturer) && Build.Product.ToUpper().Contains("T80");
			}
		}

		public static bool IsInkBookClassic2 { get { return IsArtaTech && HasModel && Build.Model.ToUpper().Contains("CLASSIC2"); } }
		/// <summary>
		/// PRIMEHD models also contain PRIME, so they are excluded here to keep Prime and PrimeHD
		/// apart.
		/// </summary>
		public static bool IsInkBookPrime { get { return IsArtaTech && HasModel && !IsInkBookPrimeHD && Build.Model.ToUpper().Contains("PRIME"); } }
		public static bool IsInkBookPrimeHD { get { return IsArtaTech && HasModel && Build.Model.ToUpper().Contains("PRIMEHD"); } }
		public static bool IsInkBookLumos { get { return IsArtaTech && HasModel && Build.Model.ToUpper().Contains("LUMOS"); } }
		public static bool IsInkBookExplore { get { return IsArtaTech && HasModel && Build.Model.ToUpper().Contains("EXPLORE"); } }
		/// <summary>
		/// These substring checks overlap: a CALYPSOPLUS model also satisfies Calypso, and FOCUS
		/// also matches the Focus Plus and Focus Color names. IsInkBook only ORs them, so the
		/// overlap does not change its result.
		/// </summary>
		public static bool IsInkBookCalypso { get { return IsArtaTech && HasModel && Build.Model.ToUpper().Contains("CALYPSO"); } }
		public static bool IsInkBookCalypsoPlus { get { return (IsArtaTech || IsRockchip) && HasModel && Build.Model.ToUpper().Contains("CALYPSOPLUS"); } }
		public static bool IsInkBookFocus { get { return (IsArtaTech || IsRockchip) && HasModel && Build.Model.ToUpper().Contains("FOCUS"); } }
		public static bool IsInkBookFocusPlus { get { return IsInkBookManufacturer && HasModel && Build.Model.ToUpper().Contains("FOCUS PLUS"); } }
		public static bool IsInkBookFocusColor { get { return IsInkBookManufacturer && HasModel && Build.Model.ToUpper().Contains("FOCUS COLOR"); } }
		public static bool IsInkBookSolaris { get { return IsInkBookManufacturer && HasModel && Build.Model.ToUpper().Contains("SOLARIS"); } }

		public static bool Is67Carta2Plus { get { return IsOnyx && HasModel && Build.Model.ToUpper().Contains("C67ML_CARTA2_PLUS"); } }
		public static bool Is76CartaPlus { get { return IsOnyx && HasModel && Build.Model.ToUpper().Contains("T76MLCARTAP"); } }
		public static bool Is67CartaPlus { get { return IsOnyx && HasModel && Build.Model.ToUpper().Contains("C67ML_CARTA_PLUS"); } }
		public static bool IsAfterglow2
		{
			get
			{
				string deviceModel = Build.Model.ToUpper();
				return IsOnyx && deviceModel.Contains("C67ML");
			}
		}
		public static bool IsAfterglow
		{
			get
			{
				string deviceModel = Build.Model.ToUpper();
				// C67ML appears in both Afterglow checks, so every model that matches IsAfterglow2
				// also matches IsAfterglow.
				return IsOnyx && (deviceModel.Contains("C65HD") || deviceModel.Contains("C65ML") || deviceModel.Contains("C67ML"));
			}
		}
		public static bool IsLynx { get { return Build.Model.ToUpper().Contains("T68LYNX"); } }

		/// <summary>
		/// Entries are compared against the full upper-cased model with LINQ Contains on the array,
		/// so this is exact matching, unlike the substring checks above.
		/// </summary>
		private static readonly string[] SupportedOnyxEinkModels = new string[] { "T68LYNX", "ARTATECH_C67ML", "C67ML", "C67ML_CARTA", "C67ML_CARTA2_PLUS", "T76MLCARTAP", "C67ML_CARTA_PLUS", "CALYPSO" };
		private static readonly string[] OnyxEinkModelsWithJoystick = new string[] { "T68LYNX" };

		public static bool IsSupportedEink
		{
			get
			{
				// Any inkBOOK counts; Onyx needs an exact listed model; Icarus and all other
				// hardware are unsupported.
				if (IsInkBook) return true;
				else if (IsOnyx)
				{
					return HasModel && SupportedOnyxEinkModels.Contains(Build.Model.ToUpper());
				}
				else if (IsIcarus)
				{
					return false;
				}
				return false;
			}
		}

		public static bool IsTouchScreen { get { return true; } }
		public static bool HasJoystick { get { return IsOnyx && HasModel && OnyxEinkModelsWithJoystick.Contains(Build.Model.ToUpper()); } }
		public static bool HasAudiobookSupport
		{
			get
			{
				return false;
			}
		}
	}
}
