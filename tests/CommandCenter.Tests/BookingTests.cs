/*
 * Checks the facility booking model. ConstructEvents turns a recurring request into one booking
 * per occurrence. GetRevenueViewModel prices a booking from its units within opening hours and its
 * rate. FbsOptions encrypts secrets under the tenant and client ids, and Validate repairs bad
 * limits. Every case shares the opening day built by Options.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using EmsCommandCenter.FBS;
using JalvoZo.Models;
using Xunit;

namespace CommandCenter.Tests
{
    public class BookingTests
    {
        /// <summary>
        /// Opening hours run from 08:00 to 18:00. A full day is 600 minutes split into 10 units, so
        /// one unit is 60 minutes.
        /// </summary>
        static FbsOptions Options() => new FbsOptions { OperatingStartTime = TimeSpan.FromHours(8), OperatingEndTime = TimeSpan.FromHours(18), FullDayMinutes = 600, UsageGranularity = 10 };

        [Fact]
        public void RecurringRequestBecomesOneBookingPerOccurrence()
        {
            // The range runs six weeks, from a 22:00 start to a 01:00 end. With an interval of 2,
            // starts fall in weeks 0, 2 and 4. Week 6 would start at 22:00, after the 01:00 end,
            // so there are three bookings. Each runs 22:00 to 01:00, which is 3 hours across
            // midnight.
            var request = new FbsEventEx { Title = "Board", Repeat = FbsEventRepeat.RecurWeekly, RepeatInterval = 2,
                BeginTime = new DateTime(2026, 3, 2, 22, 0, 0), EndTime = new DateTime(2026, 4, 13, 1, 0, 0) };
            var events = FbsEvent.ConstructEvents(request);

            Assert.Equal(new[] { new DateTime(2026, 3, 2, 22, 0, 0), new DateTime(2026, 3, 16, 22, 0, 0), new DateTime(2026, 3, 30, 22, 0, 0) }, events.Select(e => e.BeginTime));
            Assert.All(events, e => Assert.Equal(TimeSpan.FromHours(3), e.EndTime - e.BeginTime));
            Assert.All(events, e => Assert.Equal("Board", e.Title));
            // A request with no times set still gives exactly one event, not none.
            Assert.Single(FbsEvent.ConstructEvents(new FbsEventEx { EventID = 5, Repeat = FbsEventRepeat.RecurDaily }));
        }

        [Fact]
        public void RevenueCountsTheBookedMinutesWithinOpeningHours()
        {
            var options = Options();
            // The facility rate of 500 is scaled by units: 4 of 10 units gives 500 × 4 / 10 = 200.
            var facility = new FbsFacilityEx { Rate = 500 };
            // 07:00-12:00 in opening hours 08:00-18:00 bills 08:00-12:00: 240 of 600 minutes = 4 of 10 units.
            var morning = new FbsEventEx { Facility = facility, BeginTime = new DateTime(2026, 3, 2, 7, 0, 0), EndTime = new DateTime(2026, 3, 2, 12, 0, 0) };
            var r = morning.GetRevenueViewModel(options);
            Assert.Equal(new object[] { 4, 1, 200m }, new object[] { r.BookedUnits, r.Days, r.Revenue });

            // A per-pax rate on the booking replaces the facility rate: 30 × 12 people = 360, with
            // no scaling by units here.
            morning.Rate = new FbsFacilityRate { RateType = FbsRateType.PerPax, RateValue = 30 };
            morning.Pax = 12;
            Assert.Equal(360m, morning.GetRevenueViewModel(options).Revenue);
            // A custom revenue overrides both rates.
            morning.CustomRevenue = 99;
            Assert.Equal(99m, morning.GetRevenueViewModel(options).Revenue);

            // Three days from 13:00 to 10:00: 300 + 600 + 120 minutes = 5 + 10 + 2 units, per-day rate times 3.
            var multi = new FbsEventEx { Repeat = FbsEventRepeat.MultiDay, Rate = new FbsFacilityRate { RateType = FbsRateType.PerDay, RateValue = 1000 },
                BeginTime = new DateTime(2026, 3, 2, 13, 0, 0), EndTime = new DateTime(2026, 3, 4, 10, 0, 0) };
            // A per-day rate prices days, not units: 1000 × 3 days = 3000.
            r = multi.GetRevenueViewModel(options);
            Assert.Equal(new object[] { 17, 3, 3000m }, new object[] { r.BookedUnits, r.Days, r.Revenue });
        }

        [Fact]
        public async Task OptionsSecretsAndLimits()
        {
            var options = Options();
            options.MicrosoftTenantID = "tenant-1";
            options.MicrosoftClientID = "client-1";
            // Decrypting depends on the tenant and client ids. After the client id changes, the
            // decrypt either throws CryptographicException or yields other text, and the test
            // accepts both outcomes.
            var cipher = options.Encrypt("graph secret");
            Assert.DoesNotContain("graph secret", cipher);
            Assert.Equal("graph secret", await options.Decrypt(cipher));
            options.MicrosoftClientID = "client-2";
            string other;
            try { other = await options.Decrypt(cipher); } catch (CryptographicException) { other = null; }
            Assert.NotEqual("graph secret", other);

            // These opening hours end before they start, and both limits are zero. After Validate
            // the full day is expected to be 360 minutes, the six hours from 20:00 round midnight
            // to 02:00.
            var bad = new FbsOptions { OperatingStartTime = TimeSpan.FromHours(20), OperatingEndTime = TimeSpan.FromHours(2), FullDayMinutes = 0, UsageGranularity = 0 };
            bad.Validate();
            Assert.Equal(2, bad.UsageGranularity);
            Assert.Equal(360, bad.FullDayMinutes);
        }
    }
}
