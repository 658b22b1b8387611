using System;
using System.Globalization;
using System.Xml.Serialization;

namespace TimeSheetControl.ObjectModel {
    public class TimeSheetEntry {
        [XmlAttribute]
        public DateTime CreatedDate { get; set; }
        [XmlAttribute]
        public string CreatedBy { get; set; }
        [XmlAttribute]
        public DateTime TimeSheetDate { get; set; }
        [XmlAttribute]
        public decimal Minutes { get; set; }
        [XmlAttribute]
        public string Comments { get; set; }

        /// <summary>
        /// Decimal division keeps fractions: 90 minutes gives 1.5 hours, 45 gives 0.75.
        /// </summary>
        public decimal Hours => Minutes / 60;

        /// <summary>
        /// The calendar week of TimeSheetDate by the current culture's calendar, week rule and
        /// first day of week. Read-only, so it is not written to the stored XML.
        /// </summary>
        public int WeekOfYear {
            get {
                var format = CultureInfo.CurrentCulture.DateTimeFormat;
                return format.Calendar.GetWeekOfYear(TimeSheetDate, format.CalendarWeekRule, format.FirstDayOfWeek);
            }
        }

        public DateTime DateWithoutTime => TimeSheetDate.Date;
    }
}
