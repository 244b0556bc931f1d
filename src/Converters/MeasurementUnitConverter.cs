/*
 * Translates unit codes between the AS950 UnitType enumeration and the data model's
 * MeasurementUnitType in both directions, and exposes the forward direction as a WPF value
 * converter. Two static GetUnitType overloads, told apart only by parameter type, each switch over
 * the same 39 named units and pair members of identical name. Anything outside that list maps to
 * the Invalid member of the target enumeration, so converting a listed unit there and back returns
 * the starting value. AlarmTypeConverters uses the forward overload for alarm units. Convert
 * delegates to it after checking its arguments, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garlavia.Melmedor.AS950.Converters
{
	/// <summary>
	/// Converts a UnitType to its respective MeasurementUnitType.
	/// </summary>
	public class MeasurementUnitConverter : IValueConverter
	{
		/// <summary>
		/// Gets the MeasurementUnitType that corresponds to the specified UnitType.
		/// </summary>
		/// <param name="value">The conversion source value.</param>
		/// <returns>
		/// The MeasurementUnitType that corresponds to the specified UnitType.
		/// </returns>
		public static Garlavia.Melmedor.DataModel.MeasurementUnitType GetUnitType(Modbus.Garlavia.AS950.Enumerations.UnitType value)
		{
			// Matching is by member, not by numeric value. Each case names a UnitType and returns
			// the data model member with the same name, e.g. UnitType.mgm3 gives
			// MeasurementUnitType.mgm3, whatever numbers the two enumerations assign to those
			// members. Adding a unit means adding a case here and the matching case in the reverse
			// overload, or it will come back as Invalid.
			switch (value)
			{
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppmdb:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmdb;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ugm3db:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ugm3db;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppmdbO2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmdbO2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3db:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3db;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.lbdscf:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.lbdscf;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppmwb:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmwb;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mLL:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mLL;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ngm3db:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ngm3db;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ngm3dbO2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ngm3dbO2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.gJ:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.gJ;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3db15O2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3db15O2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgdscm:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgdscm;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ugm3dbO2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ugm3dbO2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.NmLL:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.NmLL;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.g:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.g;
				// NA is a real unit code here and maps to NA. It stays distinct from Invalid,
				// which only the default case returns.
				case Modbus.Garlavia.AS950.Enumerations.UnitType.NA:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.NA;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.kPa:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.kPa;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.F:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.F;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.fps:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.fps;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppb:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppb;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.E:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.E;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.oz:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.oz;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.num:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.num;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.inH2O:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.inH2O;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.AN:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.AN;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppmw:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmw;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.lbdscfO2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.lbdscfO2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgdscmO2:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgdscmO2;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.Pa:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.Pa;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.Nm3hr:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.Nm3hr;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.cfm:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.cfm;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.x:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.x;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.Mx:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.Mx;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.kx:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.kx;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mg_mDry:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mg_mDry;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ug_mDry:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ug_mDry;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.ppmDry:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmDry;
				case Modbus.Garlavia.AS950.Enumerations.UnitType.mgNm3Dry:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.mgNm3Dry;
				// UnitType.Invalid, any other unlisted member, and any unnamed numeric value cast
				// to UnitType all land here. They give MeasurementUnitType.Invalid instead of an
				// exception.
				default:
					return Garlavia.Melmedor.DataModel.MeasurementUnitType.Invalid;
			}
		}

		/// <summary>
		/// Gets the UnitType that corresponds to the specified MeasurementUnitType.
		/// </summary>
		/// <param name="value">The conversion target value.</param>
		/// <returns>
		/// The UnitType that corresponds to the specified MeasurementUnitType.
		/// </returns>
		public static Modbus.Garlavia.AS950.Enumerations.UnitType GetUnitType(Garlavia.Melmedor.DataModel.MeasurementUnitType value)
		{
			// The reverse mapping lists the same 39 names in the same order, so for any listed
			// unit u, GetUnitType(GetUnitType(u)) equals u. Because both overloads share a name,
			// the compiler picks one by the argument's static type. A value typed as object must
			// be cast to one of the two enumerations first.
			switch (value)
			{
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmdb:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppmdb;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ugm3db:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ugm3db;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmdbO2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppmdbO2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3db:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3db;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.lbdscf:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.lbdscf;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmwb:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppmwb;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mLL:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mLL;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ngm3db:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ngm3db;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ngm3dbO2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ngm3dbO2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.gJ:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.gJ;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgm3db15O2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgm3db15O2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgdscm:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgdscm;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ugm3dbO2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ugm3dbO2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.NmLL:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.NmLL;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.g:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.g;
				// NA maps back to NA, so a unit of NA keeps that meaning across a round trip.
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.NA:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.NA;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.kPa:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.kPa;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.F:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.F;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.fps:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.fps;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppb:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppb;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.E:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.E;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.oz:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.oz;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.num:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.num;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.inH2O:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.inH2O;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.AN:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.AN;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmw:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppmw;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.lbdscfO2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.lbdscfO2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgdscmO2:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgdscmO2;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.Pa:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.Pa;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.Nm3hr:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.Nm3hr;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.cfm:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.cfm;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.x:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.x;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.Mx:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.Mx;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.kx:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.kx;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mg_mDry:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mg_mDry;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ug_mDry:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ug_mDry;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.ppmDry:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.ppmDry;
				case Garlavia.Melmedor.DataModel.MeasurementUnitType.mgNm3Dry:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.mgNm3Dry;
				// MeasurementUnitType.Invalid and any other unlisted value give UnitType.Invalid,
				// again without throwing.
				default:
					return Modbus.Garlavia.AS950.Enumerations.UnitType.Invalid;
			}
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value.</returns>
		/// <exception cref="System.ArgumentNullException">value</exception>
		/// <exception cref="System.ArgumentException">
		/// targetType
		/// or
		/// value
		/// </exception>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The null check must run before value.GetType() below. Without it that call would
			// throw NullReferenceException instead of the documented ArgumentNullException.
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			// The target type must be exactly MeasurementUnitType. A binding whose target property
			// is typed object or Nullable<MeasurementUnitType> fails this equality test and gets
			// ArgumentException.
			if (targetType != typeof(Garlavia.Melmedor.DataModel.MeasurementUnitType))
			{
				// The single string argument becomes the exception's message, so the message text
				// is just the parameter's name.
				throw new ArgumentException("targetType");
			}

			// This is an exact type test on the boxed value, so only a boxed UnitType passes. A
			// boxed integer or a different enum is rejected even if its number matches a unit.
			// That guarantees the unboxing cast below cannot throw InvalidCastException.
			if (value.GetType() != typeof(Modbus.Garlavia.AS950.Enumerations.UnitType))
			{
				throw new ArgumentException("value");
			}

			// Casting to UnitType selects the forward overload. The result is therefore a boxed
			// MeasurementUnitType, or Invalid for an unlisted unit.
			return GetUnitType((Modbus.Garlavia.AS950.Enumerations.UnitType)value);
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>Never returns.</returns>
		/// <exception cref="System.NotSupportedException">
		/// </exception>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// This always throws NotSupportedException. So the converter suits only bindings that
			// never write back to the source, such as OneWay or OneTime bindings; a binding that
			// pushes a target change back gets this exception.
			throw new NotSupportedException();
		}
	}
}
