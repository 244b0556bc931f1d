/*
 * Maps an AS950 channel information object to the data model's ChannelType using two of its
 * fields. The channel source picks the family of results, and the channel parameter picks the
 * member within that family. Channels whose source is AverageOfAll get Average types, split
 * further by whether ChannelParameterOriginal is Unknown. All other channels get either the
 * AS950-prefixed type or the generic type. The method is static, keeps no state, and throws on a
 * null argument or on a parameter it has no case for.
 */
using Garlavia.Melmedor.DataModel;
using Channel = Modbus.Garlavia.AS950.Enumerations.ChannelType;
using Source = Modbus.Garlavia.AS950.Enumerations.ChannelSourceType;

namespace Garlavia.Melmedor.AS950.Converters
{
	/// <summary>
	/// Provides methods for converting Garlavia.Melmedor.Modbus.IChannelInformation values to Garlavia.Melmedor.DataModel.ChannelType values.
	/// </summary>
	public static class ChannelTypeConverters
	{
		/// <summary>
		/// Gets an ChannelType from a AS950 channel information.
		/// </summary>
		/// <param name="channelInformation">The channel information.</param>
		/// <returns>A ChannelType.</returns>
		public static ChannelType GetChannelType(Modbus.Garlavia.AS950.IChannelInformation channelInformation)
		{
			if (channelInformation == null)
			{
				throw new System.ArgumentNullException("channelInformation");
			}

			// AverageOfAll is tested first. So an averaged channel never reaches the AS950Channel
			// comparisons below and never yields an AS950-prefixed type.
			if (channelInformation.ChannelSource == Source.AverageOfAll)
			{
				switch (channelInformation.ChannelParameter)
				{
					case Channel.Total:
						// A ChannelParameterOriginal of Unknown selects the plain average, and any
						// other value selects the WithO2 variant. For example, parameter Total
						// with original Unknown gives AverageTotal, and with any other original
						// gives AverageTotalWithO2. The four cases below follow the same rule.
						return channelInformation.ChannelParameterOriginal == Channel.Unknown
								   ? ChannelType.AverageTotal
								   : ChannelType.AverageTotalWithO2;
					case Channel.CO:
						return channelInformation.ChannelParameterOriginal == Channel.Unknown
								   ? ChannelType.AverageCO
								   : ChannelType.AverageCOWithO2;
					case Channel.SO2:
						return channelInformation.ChannelParameterOriginal == Channel.Unknown
								   ? ChannelType.AverageSO2
								   : ChannelType.AverageSO2WithO2;
					case Channel.NOX:
						return channelInformation.ChannelParameterOriginal == Channel.Unknown
								   ? ChannelType.AverageNOX
								   : ChannelType.AverageNOXWithO2;
					case Channel.Efficiency:
						return channelInformation.ChannelParameterOriginal == Channel.Unknown
								   ? ChannelType.AverageEfficiency
								   : ChannelType.AverageEfficiencyWithO2;
					// Only Total, CO, SO2, NOX and Efficiency have average types. Any other
					// parameter with this source throws ArgumentOutOfRangeException.
					default:
						throw new System.ArgumentOutOfRangeException("channelInformation",
																	 string.Format(
																		"'{0}' is not a valid ChannelSource",
																		channelInformation.ChannelSource));
				}
			}
			else
			{
				// For every other source, each case below except SystemTotal and AnalogAverage
				// returns the AS950-prefixed type when the source is AS950Channel, and the generic
				// type otherwise. For example, CO from an AS950Channel source gives
				// AS950COChannel, and CO from any other non-average source gives CO.
				switch (channelInformation.ChannelParameter)
				{
					// SystemTotal gives SCADA whatever the source is.
					case Channel.SystemTotal:

						// This isn't mapped in Channel type. 
						return ChannelType.SCADA;

					case Channel.Total:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950TotalChannel
								   : ChannelType.Total;

					case Channel.GenericAnalog:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950GenericAnalogChannel
								   : ChannelType.GenericAnalog;
					case Channel.CO:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950COChannel
								   : ChannelType.CO;

					case Channel.O2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950O2Channel
								   : ChannelType.O2;

					case Channel.NO:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NOChannel
								   : ChannelType.NO;

					case Channel.NO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NO2Channel
								   : ChannelType.NO2;

					case Channel.NOX:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NOXChannel
								   : ChannelType.NOX;

					case Channel.SO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950SO2Channel
								   : ChannelType.SO2;

					case Channel.THC:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950THCChannel
								   : ChannelType.THC;

					case Channel.NMHC:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NMHCChannel
								   : ChannelType.NMHC;

					case Channel.CH4:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950CH4Channel
								   : ChannelType.CH4;

					case Channel.Efficiency:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950EfficiencyChannel
								   : ChannelType.Efficiency;

					case Channel.Velocity:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950VelocityChannel
								   : ChannelType.Velocity;

					case Channel.StackFlow:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950StackFlowChannel
								   : ChannelType.StackFlow;

					case Channel.H2O:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950H2OChannel
								   : ChannelType.H2O;

					case Channel.H2S:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950H2SChannel
								   : ChannelType.H2S;

					case Channel.TRS:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950TRSChannel
								   : ChannelType.TRS;

					case Channel.COO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950COO2Channel
								   : ChannelType.COO2;

					case Channel.COSO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950COSO2Channel
								   : ChannelType.COSO2;

					case Channel.NOXO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NOXO2Channel
								   : ChannelType.NOXO2;

					case Channel.COSO2O2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950COSO2O2Channel
								   : ChannelType.COSO2O2;

					case Channel.NOXSO2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NOXSO2Channel
								   : ChannelType.NOXSO2;

					case Channel.NOXSO2O2:
						return channelInformation.ChannelSource == Source.AS950Channel
								   ? ChannelType.AS950NOXSO2O2Channel
								   : ChannelType.NOXSO2O2;

                    // AnalogAverage likewise ignores the source and always gives
                    // AnalogAverageChannel.
                    case Channel.AnalogAverage:
                        return ChannelType.AnalogAverageChannel;

					default:
						// Any parameter without a case, Unknown included, throws
						// ArgumentOutOfRangeException rather than falling back to a default type.
						throw new System.ArgumentOutOfRangeException("value");
				}
			}
		}
	}
}
