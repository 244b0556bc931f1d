/*
 * Draws an instrument's Modbus register map as a PDF and shows it in a viewer window sized from
 * the main window. ShowMapViewerDialog runs the whole flow: it replaces the view and readies the
 * stream and PDF document, then draws a header, a column header, sixteen log-channel rows and
 * sixteen system-alarm rows. It then saves the PDF to memory and loads it into the viewer.
 * BuildReportHeader, BuildReportColumnHeader and BuildReportData share the _currY draw cursor:
 * each starts where the previous one stopped and leaves it at the next free line. BuildReportData
 * breaks to a new page, with the headers drawn again, when a row would pass the bottom limit.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Media;
using C1.WPF.Pdf;
using Modbus.Garlavia.AS950.InstrumentDescriptor;
using Modbus.Garlavia.AS950.ProgramSettings;
using Modbus.Garlavia.AS950.ExtensionMethods;

using Infralution.Localization.Wpf;
using Garlavia.Melmedor.AS950.ExtensionMethods;
using Garlavia.Melmedor.AS950.Converters;
using Garlavia.Melmedor.Infrastructure.ExtensionMethods;

namespace Garlavia.Melmedor.AS950.Dialogs.ModbusMap
{
	using Properties = Garlavia.Melmedor.Infrastructure.Properties;

	public class ModbusMapViewModel : Infrastructure.ViewModels.ViewModelBase
	{
		/// <summary>
		/// Only one viewer window is kept; a later call closes the previous one before making a new
		/// one.
		/// </summary>
		private ModbusMapView _myView = null;
		/// <summary>
		/// The stream is closed after each load, so CanWrite turns false and the next call
		/// allocates a fresh stream.
		/// </summary>
		private MemoryStream _memoryStream = null;
		private C1PdfDocument _pdf = null;
		/// <summary>
		/// Captured once from the UI culture at construction, so it is not updated if the culture
		/// changes while this view model is alive.
		/// </summary>
		private readonly string _dateTimeFormat;

		private readonly Color _fontColor = Colors.Black;
		private readonly Font _headerFont = new Font("Helvetica", 14, PdfFontStyle.Bold);
		private readonly Font _subHeaderFont = new Font("Helvetica", 10, PdfFontStyle.Bold);

		private readonly Font _dataFont = new Font("Helvetica", 9, PdfFontStyle.Regular);
		private const int RegNumColWidth = 100;
		private const int DataTypeColWidth = 80;
		private const int ReadWriteColWidth = 70;
		private const int SourceColWidth = 100;
		private const int NameColWidth = 100;
		private const int UnitColWidth = 70;
		/// <summary>
		/// Rect.Inflate with this value shrinks the page rectangle by 36 points on every side, and
		/// the header text is centered within that narrower rectangle.
		/// </summary>
		private const int MarginSize = -36; //Make this larger to have a border, smaller for not border, 0 to remove
		/// <summary>
		/// This is the normal row height; a row with any cell whose measured text is taller uses 30
		/// instead.
		/// </summary>
		private const double DataRowHeight = 15;
		/// <summary>
		/// This is the table's left edge; the six column widths sum to 520, so the table spans X 40
		/// to 560.
		/// </summary>
		private const double XAxisIndent = 40;

		// PDF X,Y Draw Cursor Current Location
		private double _currX;
		private double _currY;

		/// <summary>
		/// Kept so that a page break inside BuildReportData can redraw the same header.
		/// </summary>
		private string _siteName;

		public ModbusMapViewModel()
			: base()
		{
			_dateTimeFormat = CultureManager.UICulture.DateTimeFormat.FullDateTimePattern;

			_myView = null;
			_memoryStream = null;
		}

		public void ShowMapViewerDialog(object owner, IProgramSettings programmingData, IInstrumentDescriptor instrumentDescriptor)
		{
			// Closing the old view first means repeated calls never leave two map viewers open.
			if (_myView == null)
				_myView = new ModbusMapView();
			else
			{
				_myView.Close();
				_myView = new ModbusMapView();
			}

			if (_memoryStream == null || !_memoryStream.CanWrite)
				_memoryStream = new MemoryStream();

			// Clearing an existing document keeps a second report from being drawn onto the first
			// one's pages.
			if (_pdf == null)
				_pdf = new C1PdfDocument();
			else
				_pdf.Clear();


			// Set before any row is built, because the name lookups below read
			// DataChannelTypesByChannelType.
			ExtensionMethods.DataChannelType.CultureInfo = CultureManager.UICulture;
			_siteName = instrumentDescriptor.SiteId;

			// The location is empty, so the header holds only the site line and the date line. It
			// starts at Y 30, and the cursor ends at 64.
			BuildReportHeader(instrumentDescriptor.SiteId, string.Empty);

			// Adds a gap below the header: 64 + 17 = 81 for the column header, so the first data
			// row lands at 96.
			_currY += 17;

			BuildReportColumnHeader(XAxisIndent, _currY);

			// Reads exactly sixteen entries, so LogChannels must hold at least sixteen.
			for(int index = 0; index < 16; ++index)
			{
				ILogChannel logChannel = programmingData.LogChannels[index];

				string unit = string.Empty;
				// Each channel takes two consecutive registers for its 4-byte float. For example,
				// index 3 gives baseRegister 6 and "40024 - 40025", and index 15 gives "40048 -
				// 40049".
				int baseRegister = index * 2;
				string registerStr = string.Format("{0} - {1}", 40018 + baseRegister, 40018 + baseRegister + 1);
				string dataTypeStr = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_DataType_Float4Byte;
				string readWriteStr = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_ReadWriteType_Read;
				string sourceStr = (logChannel.LogChannelSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.NotUsed ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Source_NotUsed : logChannel.LogChannelSensor.GetName());
				// A NotUsed channel shows the not-used label for both source and name. Any other
				// channel shows its parameter's abbreviation, which the switch may extend.
				string nameStr = logChannel.LogChannelSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.NotUsed ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Source_NotUsed : ExtensionMethods.DataChannelType.DataChannelTypesByChannelType[logChannel.LogChannelParameter].Abbreviation;

				switch(logChannel.LogChannelSource)
				{
					// Only a 4–20 mA sensor on AnalogInput1 or AnalogInput2 gets a prefix and unit
					// from AnalogInputSettings[0] or [1]. Every other analog combination leaves
					// the unit as an empty string.
					case Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.AnalogInput:
						if(logChannel.LogChannelSensor == Modbus.Garlavia.AS950.Enumerations.SensorType.Analog_4to20_mA)
						{
							if(logChannel.LogChannelParameter == Modbus.Garlavia.AS950.Enumerations.ChannelType.AnalogInput1)
							{
								// The name becomes the configured parameter's abbreviation, a
								// space, then the channel abbreviation.
								nameStr = ExtensionMethods.DataChannelType.DataChannelTypesByChannelType[programmingData.AnalogInputSettings[0].ParameterType].Abbreviation + " " + nameStr;

								string unitShortName = MeasurementUnitConverter.GetUnitType(programmingData.AnalogInputSettings[0].ParameterType.GetBaseUnit()).GetShortName();
								// A unit with no short name is shown as the not-applicable label
								// rather than a blank cell.
								unit = (unitShortName == string.Empty ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotApplicable : unitShortName);
							}
							else if(logChannel.LogChannelParameter == Modbus.Garlavia.AS950.Enumerations.ChannelType.AnalogInput2)
							{
								nameStr = ExtensionMethods.DataChannelType.DataChannelTypesByChannelType[programmingData.AnalogInputSettings[1].ParameterType].Abbreviation + " " + nameStr;

								string unitShortName = MeasurementUnitConverter.GetUnitType(programmingData.AnalogInputSettings[1].ParameterType.GetBaseUnit()).GetShortName();
								unit = (unitShortName == string.Empty ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotApplicable : unitShortName);
							}
						}
						break;

					case Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.DigitalInput:
						// Digital-input channels get " 2" appended to the name, and their unit
						// comes from the channel parameter's base unit.
						nameStr = nameStr + " 2";

						{
							string unitShortName = MeasurementUnitConverter.GetUnitType(logChannel.LogChannelParameter.GetBaseUnit()).GetShortName();
							unit = (unitShortName == string.Empty ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotApplicable : unitShortName);
						}
						break;

					default:
						// The default case covers NotUsed, shown with the not-used unit label, and
						// every other source type, whose unit comes from the parameter's base
						// unit.
						if(logChannel.LogChannelSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.NotUsed)
							unit = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotUsed;
						else
						{
							string unitShortName = MeasurementUnitConverter.GetUnitType(logChannel.LogChannelParameter.GetBaseUnit()).GetShortName();
							unit = (unitShortName == string.Empty ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotApplicable : unitShortName);
						}
						break;
				}

				BuildReportData(index, registerStr, dataTypeStr, readWriteStr, sourceStr, nameStr, unit);
			}

			// The alarm rows continue on the same cursor right after the channel rows, with no new
			// column header. Each alarm is one 2-byte register, so index 5 gives 40213.
			for(int index = 0; index < 16; ++index)
			{
				ISystemAlarm systemAlarm = programmingData.SystemAlarms[index];

				string unit = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Unit_NotApplicable;
				string registerStr = string.Format("{0}", 40208 + index);
				string dataTypeStr = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_DataType_UInt2Byte;
				string readWriteStr = Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_ReadWriteType_Read;
				// Unassigned alarms show the not-used label for source and name; assigned ones
				// show the system-alarm label and the alarm source's name.
				string sourceStr = (systemAlarm.AlarmSource == Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NotAssigned ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Source_NotUsed : Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Source_SystemAlarm);
				string nameStr = (systemAlarm.AlarmSource == Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NotAssigned ? Properties.Resources.AS950_Dialogs_ModbusMap_ModbusMapViewModel_Source_NotUsed : systemAlarm.AlarmSource.GetName());

				BuildReportData(index, registerStr, dataTypeStr, readWriteStr, sourceStr, nameStr, unit);
			}

			// Save to our memory stream
			_pdf.Save(_memoryStream);

			// The stream is rewound so that LoadDocument reads the PDF from its first byte rather
			// than from the end left by Save.
			_memoryStream.Position = 0;

			// Load the PDF from our MemoryStream
			_myView.MapViewer.LoadDocument(_memoryStream);

			// Close the MemoryStream 
			_memoryStream.Close();

			// The view is owned only when the caller passed a Window; any other object leaves it
			// unowned.
			Window myOwner = owner as Window;
			if (myOwner != null)
				_myView.Owner = myOwner;

			// The main window's content must be a Panel, or this cast throws. The size is taken
			// from the rendered content, not from the window frame.
			double heightOfWindowBase = ((System.Windows.Controls.Panel)Application.Current.MainWindow.Content).ActualHeight;
			double widthOfWindowBase = ((System.Windows.Controls.Panel)Application.Current.MainWindow.Content).ActualWidth;

			// For example, content of 1000 by 800 gives a viewer of 700 by 560.
			_myView.Height = heightOfWindowBase * 0.7;    // 70% of the height of the application size
			_myView.Width = widthOfWindowBase * 0.7;	// 70% of the width of the application base class size

			// Show is non-modal, so this method returns while the viewer stays open.
			_myView.Show();
		}

		/// <summary>
		/// Draws centered header lines from Y 30, stepping 17 per line, and leaves the cursor one
		/// step below the date. With no location, lines go at 30 and 47 and the cursor ends at 64.
		/// </summary>
		private void BuildReportHeader(string site, string location)
		{
			Rect pageRectangle = _pdf.PageRectangle;
			pageRectangle.Inflate(MarginSize, MarginSize);

			StringFormat center = new StringFormat { Alignment = HorizontalAlignment.Center, LineAlignment = VerticalAlignment.Top };

			// Y is set outright, so only the X position and width of the shrunk rectangle take
			// effect.
			pageRectangle.Y = 30;

			_pdf.DrawString(site, _headerFont, _fontColor, pageRectangle, center);
			pageRectangle.Y += 17;

			if (location != string.Empty)
			{
				_pdf.DrawString(location, _headerFont, _fontColor, pageRectangle, center);
				pageRectangle.Y += 17;
			}

			// Uses the pattern captured in the constructor together with the current UI culture's
			// format provider.
			_pdf.DrawString(string.Format("{0}", DateTime.Now.ToString(_dateTimeFormat, CultureManager.UICulture.DateTimeFormat)), _headerFont, _fontColor, pageRectangle, center);
			pageRectangle.Y += 17;

			// The cursor is handed back so the next drawing step starts below the header.
			_currX = pageRectangle.X;
			_currY = pageRectangle.Y;
		}

		/// <summary>
		/// Draws six gray-filled header cells of fixed width from x, then leaves the cursor one row
		/// (15) below y.
		/// </summary>
		private void BuildReportColumnHeader(double x, double y)
		{
			StringFormat center = new StringFormat() { Alignment = HorizontalAlignment.Center, LineAlignment = VerticalAlignment.Center };

			double currX = x;
			double currY = y;

			Color penColor = Colors.Gray;

			Rect pageRectangle = _pdf.PageRectangle;
			pageRectangle.Inflate(MarginSize, MarginSize);

			Rect rect = new Rect(currX, currY, RegNumColWidth, DataRowHeight);
			// Filling comes first so that the text and the border are painted on top of the gray.
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_RegisterNumber_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += RegNumColWidth;

			rect = new Rect(currX, currY, DataTypeColWidth, DataRowHeight);
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_DataType_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += DataTypeColWidth;

			rect = new Rect(currX, currY, ReadWriteColWidth, DataRowHeight);
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_ReadWrite_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += ReadWriteColWidth;

			rect = new Rect(currX, currY, SourceColWidth, DataRowHeight);
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_Source_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += SourceColWidth;

			rect = new Rect(currX, currY, NameColWidth, DataRowHeight);
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_Name_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += NameColWidth;

			rect = new Rect(currX, currY, UnitColWidth, DataRowHeight);
			_pdf.FillRectangle(Colors.LightGray, rect);
			_pdf.DrawString(Properties.Resources.FL900_Dialogs_ModbusMap_ModbusMapViewModel_Unit_ColumnHeader, _subHeaderFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += UnitColWidth;

			_currX = 0;           // Reset to zero for our next line.
			_currY = currY + DataRowHeight;     // Move our Y axis down by one data row height.
		}

		private void BuildReportData(int lineIndex, string registerStr, string dataTypeStr, string readWriteStr, string sourceStr, string nameStr, string unitStr)
		{
			StringFormat center = new StringFormat() { Alignment = HorizontalAlignment.Center, LineAlignment = VerticalAlignment.Center };

			double currX = XAxisIndent;
			double currY = _currY;

			Color penColor = Colors.Gray; 

			double rowHeight = DataRowHeight;

			// Each string is measured with its column width as the wrap width. If any cell needs
			// more than 15, the whole row becomes 30 high, so row height is only ever 15 or 30.
			Size registerSize = _pdf.MeasureString(registerStr, _dataFont, RegNumColWidth);
			Size dataTypeSize = _pdf.MeasureString(dataTypeStr, _dataFont, DataTypeColWidth);
			Size readWriteSize = _pdf.MeasureString(readWriteStr, _dataFont, ReadWriteColWidth);
			Size sourceSize = _pdf.MeasureString(sourceStr, _dataFont, SourceColWidth);
			Size nameSize = _pdf.MeasureString(nameStr, _dataFont, NameColWidth);
			Size unitSize = _pdf.MeasureString(unitStr, _dataFont, UnitColWidth);

			if (registerSize.Height > DataRowHeight ||
				dataTypeSize.Height > DataRowHeight ||
				readWriteSize.Height > DataRowHeight ||
				sourceSize.Height > DataRowHeight ||
				nameSize.Height > DataRowHeight ||
				unitSize.Height > DataRowHeight)
			{
				rowHeight = 30;
			}

			// Is it time to roll over to a new page because we are below the 740 mark...
			if (currY + rowHeight > 740)
			{
				_pdf.NewPage();
				BuildReportHeader(_siteName, string.Empty);
				_currY += 17;
				BuildReportColumnHeader(XAxisIndent, _currY);
				// The local copy was taken before the page break, so it must be refreshed from the
				// cursor the headers moved.
				currY = _currY;
			}

			// Data cells are bordered but not filled, unlike the header cells.
			Rect rect = new Rect(currX, currY, RegNumColWidth, rowHeight);
			_pdf.DrawString(registerStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += RegNumColWidth;

			rect = new Rect(currX, currY, DataTypeColWidth, rowHeight);
			_pdf.DrawString(dataTypeStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += DataTypeColWidth;

			rect = new Rect(currX, currY, ReadWriteColWidth, rowHeight);
			_pdf.DrawString(readWriteStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += ReadWriteColWidth;

			rect = new Rect(currX, currY, SourceColWidth, rowHeight);
			_pdf.DrawString(sourceStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += SourceColWidth;

			rect = new Rect(currX, currY, NameColWidth, rowHeight);
			_pdf.DrawString(nameStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += NameColWidth;

			rect = new Rect(currX, currY, UnitColWidth, rowHeight);
			_pdf.DrawString(unitStr, _dataFont, _fontColor, rect, center);
			_pdf.DrawRectangle(penColor, rect);
			currX += UnitColWidth;

			_currX = 0;           // Reset to zero for our next line.
			_currY = currY + rowHeight;     // Move our Y axis down by one data row height.
		}

		/// <summary>
		/// Works on a copy of rect, because Rect is a struct. It draws the text in an 11-high box
		/// and returns that box moved down by its height, so chained calls stack lines.
		/// </summary>
		private Rect RenderParagraph(string text, Font font, Rect rect, Rect rectPage)
		{
			rect.Height = 11;
			_pdf.DrawString(text, font, _fontColor, rect);
			rect.Offset(0, rect.Height);
			return rect;
		}
	}
}
