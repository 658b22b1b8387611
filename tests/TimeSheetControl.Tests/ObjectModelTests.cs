/*
 * Checks the time sheet object model. `Serialize` and `Deserialize` must round-trip entries, and
 * week number and date part must follow the entry date and the current culture. `Deserialize` must
 * give null for bad input, and a summary list must flatten into one item per entry carrying its
 * work item's details.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using TimeSheetControl.ObjectModel;
using Xunit;

namespace TimeSheetControl.Tests
{
    public class ObjectModelTests
    {
        [Fact]
        public void SheetOfTwoEntriesSurvivesSerializeAndDeserialize()
        {
            // The comment holds angle brackets and the first `CreatedDate` has a time of day, so
            // the round trip must escape markup and keep times.
            var sheet = new TimeSheet
            {
                new TimeSheetEntry { CreatedBy = "DOMAIN\\ann", CreatedDate = new DateTime(2026, 3, 2, 9, 30, 0), TimeSheetDate = new DateTime(2026, 3, 1), Minutes = 90, Comments = "design <review>" },
                new TimeSheetEntry { CreatedBy = "DOMAIN\\bob", CreatedDate = new DateTime(2026, 3, 3), TimeSheetDate = new DateTime(2026, 3, 3), Minutes = 45, Comments = "fix" }
            };

            var xml = TimeSheet.Serialize(sheet);
            var read = TimeSheet.Deserialize(xml);

            // `WeekOfYear` is derived from the date, so the serialized text must not carry it.
            Assert.DoesNotContain("WeekOfYear", xml);
            Assert.Equal(2, read.Count);
            Assert.Equal("DOMAIN\\ann", read[0].CreatedBy);
            Assert.Equal(new DateTime(2026, 3, 2, 9, 30, 0), read[0].CreatedDate);
            Assert.Equal(new DateTime(2026, 3, 1), read[0].TimeSheetDate);
            Assert.Equal("design <review>", read[0].Comments);
            // `Hours` follows from `Minutes`: 90 minutes read back as 1.5 hours.
            Assert.Equal(1.5m, read[0].Hours);
            Assert.Equal(45m, read[1].Minutes);
        }

        [Fact]
        public void WeekAndDayFollowTheEntrysDateAndTheCurrentCulture()
        {
            // 1 January 2027 is a Friday, so which week it falls in depends on the week rule.
            var entry = new TimeSheetEntry { TimeSheetDate = new DateTime(2027, 1, 1, 17, 45, 0) };
            var culture = new CultureInfo("en-US");
            culture.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
            // The culture is thread state, so the finally block restores it and other tests are
            // unaffected.
            var saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = culture;
                // With Monday-first weeks, only Friday to Sunday of that week lie in 2027, fewer
                // than four days, so the week counts as the last week of 2026, which is 53.
                culture.DateTimeFormat.CalendarWeekRule = CalendarWeekRule.FirstFourDayWeek;
                Assert.Equal(53, entry.WeekOfYear);
                // Under `FirstDay` the week holding 1 January is week 1 however short it is.
                culture.DateTimeFormat.CalendarWeekRule = CalendarWeekRule.FirstDay;
                Assert.Equal(1, entry.WeekOfYear);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
            // The 17:45 time of day is dropped, giving midnight of the same date.
            Assert.Equal(new DateTime(2027, 1, 1), entry.DateWithoutTime);
        }

        [Fact]
        public void DeserializeGivesNullForMalformedTextAndForAnotherRoot()
        {
            // Truncated XML and a different root element both give null rather than throwing.
            Assert.Null(TimeSheet.Deserialize("<TimeSheet><TimeSheetEntry"));
            Assert.Null(TimeSheet.Deserialize("<?xml version=\"1.0\"?><Other />"));
        }

        [Fact]
        public void FlatEntriesCarryTheirWorkItemsDetails()
        {
            // Work item 8 has an empty sheet and contributes nothing, so only the two entries of
            // item 7 should appear.
            var list = new TimeSheetSummaryList
            {
                new TimesheetSummary { WorkItemID = 7, ProjectName = "Alpha", Title = "Login", Area = "Alpha\\Web", Iteration = "Alpha\\Sprint 1",
                    WorkItemTimeSheet = new TimeSheet { new TimeSheetEntry { Minutes = 60 }, new TimeSheetEntry { Minutes = 30 } } },
                new TimesheetSummary { WorkItemID = 8, ProjectName = "Beta", Title = "Empty", WorkItemTimeSheet = new TimeSheet() }
            };

            var flat = list.GetFlatTimesheetEntries();

            Assert.Equal(2, flat.Count);
            // Entries keep their order within the sheet.
            Assert.Equal(new[] { 60m, 30m }, flat.Select(item => item.Entry.Minutes));
            Assert.All(flat, item =>
            {
                Assert.Equal(7, item.WIID);
                Assert.Equal("Alpha", item.ProjectName);
                Assert.Equal("Login", item.Title);
                Assert.Equal("Alpha\\Web", item.Area);
                Assert.Equal("Alpha\\Sprint 1", item.Iteration);
            });
        }
    }
}
