/*
 * Checks that Durations.Parse reads plain minutes, mm:ss and hh:mm:ss, and falls back to the given
 * default on any other input. It also checks that Format rounds up and shows hours only when there
 * are some.
 */
using System;
using Xunit;

namespace ClockDaddyPlus.Tests
{
    public class DurationsTests
    {
        [Theory]
        [InlineData("7", 420)]
        [InlineData(" 1.5 ", 90)]
        [InlineData("90:00", 5400)]
        [InlineData("1:02:05", 3725)]
        [InlineData("", 42)]
        [InlineData("ten", 42)]
        [InlineData("0", 42)]
        [InlineData("-3", 42)]
        [InlineData("1:2:3:4", 42)]
        [InlineData("99999999999:00", 42)]
        public void ParseReadsMinutesMmSsAndHhMmSsElseFallsBack(string text, int seconds)
        {
            Assert.Equal(TimeSpan.FromSeconds(seconds), Durations.Parse(text, TimeSpan.FromSeconds(42)));
        }

        [Theory]
        [InlineData(59.2, "1:00")]
        [InlineData(0.1, "0:01")]
        [InlineData(3725, "1:02:05")]
        [InlineData(-5, "0:00")]
        public void FormatRoundsSecondsUpAndShowsHoursOnlyWhenThere(double seconds, string text)
        {
            Assert.Equal(text, Durations.Format(TimeSpan.FromSeconds(seconds)));
        }
    }
}
