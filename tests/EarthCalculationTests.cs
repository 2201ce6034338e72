/*
 * Checks the spherical earth formulas against the cardinal directions, a round trip from a course
 * and distance, and turns across north.
 */
using Xunit;

namespace Igc2GoogleEarth.Tests
{
    public class EarthCalculationTests
    {
        [Fact]
        public void OneMinuteOfLatitudeIsAboutOneNauticalMile()
        {
            // On the 6371000 m sphere one minute of arc comes to about 1853.2 m, which the test
            // expects within five metres of NMile.
            double distance = EarthCalculation.GreatCircleDistance(48.0, 11.0, 48.0 + 1.0 / 60.0, 11.0);

            Assert.InRange(distance, OpenAirKmlConvert.NMile - 5.0, OpenAirKmlConvert.NMile + 5.0);
        }

        [Theory]
        [InlineData(48.1, 11.0, 0.0)]
        [InlineData(48.0, 11.1, 90.0)]
        [InlineData(47.9, 11.0, 180.0)]
        [InlineData(48.0, 10.9, 270.0)]
        public void CourseOfTheCardinalDirections(double latitude, double longitude, double course)
        {
            // Precision 0 rounds both values to whole degrees. Due east from 48° starts near
            // 89.96° rather than exactly 90°, so the rounding is needed.
            Assert.Equal(course, EarthCalculation.Course(48.0, 11.0, latitude, longitude), 0);
        }

        [Fact]
        public void PointFromDistanceComesBackWithTheSameCourseAndDistance()
        {
            EarthCalculation.PointFromDistance(47.5, 10.5, 300.0, 18520.0, out double latitude, out double longitude);

            Assert.Equal(300.0, EarthCalculation.Course(47.5, 10.5, latitude, longitude), 6);
            Assert.Equal(18520.0, EarthCalculation.GreatCircleDistance(47.5, 10.5, latitude, longitude), 3);
        }

        [Theory]
        [InlineData(10.0, 350.0, 20.0)]
        [InlineData(350.0, 10.0, -20.0)]
        public void CourseDifferenceAcrossNorth(double course, double previousCourse, double difference)
        {
            // For 10 after 350, -340 % 360 is -340, which is below -180, so 360 is added to give
            // 20. The other case gives 340, above 180, so the result is -20.
            Assert.Equal(difference, EarthCalculation.CourseDifference(course, previousCourse), 9);
        }
    }
}
