using Lannetra.Core.Helpers;
using System;
using Xamarin.Essentials;
using Xunit;

namespace Lannetra.Tests
{
    public class ActivityHelperTests
    {
        [Fact]
        public void PaceIsMinutesPerKilometreAndZeroBelowTenMetres()
        {
            // Thirty minutes over 6 km gives 30 / 6 = 5 minutes per kilometre.
            Assert.Equal(TimeSpan.FromMinutes(5), ActivityHelper.CalculatePaceLap(6, TimeSpan.FromMinutes(30)));
            // 0.009 km is 9 m, under the ten-metre floor, so the pace is zero rather than a huge
            // figure.
            Assert.Equal(TimeSpan.Zero, ActivityHelper.CalculatePaceLap(0.009, TimeSpan.FromMinutes(30)));
        }

        [Fact]
        public void DistanceOfOneDegreeOfLatitudeInKilometresAndMiles()
        {
            Assert.Equal(111.19, ActivityHelper.Distance(50, 4, 51, 4, DistanceUnits.Kilometers), 2);
            Assert.Equal(69.09, ActivityHelper.Distance(50, 4, 51, 4, DistanceUnits.Miles), 2);
            Assert.Equal(0, ActivityHelper.Distance(50.5, 4.5, 50.5, 4.5, DistanceUnits.Kilometers));
        }
    }
}
