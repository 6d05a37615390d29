using System;
using SafeChat.Services.Util;
using Xunit;

namespace SafeChat.Tests.Core
{
    public class ExtensionMethodsTests
    {
        [Fact]
        public void ServerUtcTextWithZIsUtc()
        {
            // Seven fraction digits are kept as ticks, so .1234567 s is 1234567 ticks.
            var parsed = "2024-03-05T10:20:30.1234567Z".ToUTCDateTimeFromUTCString().Value;

            Assert.Equal(DateTimeKind.Utc, parsed.Kind);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Utc).AddTicks(1234567), parsed);
        }

        [Fact]
        public void TextWithoutZIsUnspecified()
        {
            // Text without Z parses as Unspecified, and .12 s gives 120 ms.
            var parsed = "2024-03-05T10:20:30.12".ToUTCDateTimeFromUTCString().Value;
            Assert.Equal(DateTimeKind.Unspecified, parsed.Kind);
            Assert.Equal(120, parsed.Millisecond);
        }

        [Fact]
        public void LocalTimeRoundTripsThroughUtcText()
        {
            var local = new DateTime(2024, 3, 5, 10, 20, 30, DateTimeKind.Local);
            var text = local.ToUTCStringFromLocalTime();

            Assert.EndsWith("Z", text);
            // Local time is written as UTC text ending in Z and read back to the same local time.
            Assert.Equal(local, text.ToLocalDateTimeFromUTCString());
        }

        [Fact]
        public void NullGivesNullAndUnknownTextThrows()
        {
            Assert.Null(((string)null).ToLocalDateTimeFromUTCString());
            Assert.Throws<FormatException>(() => "05/03/2024 10:20".ToUTCDateTimeFromUTCString());
            // One fraction digit with Z is rejected, although two digits without Z are accepted
            // above.
            Assert.Throws<FormatException>(() => "2024-03-05T10:20:30.1Z".ToUTCDateTimeFromUTCString());
        }
    }
}
