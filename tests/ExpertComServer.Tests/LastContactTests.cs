using Xunit;

namespace ExpertComServer.Tests
{
    /// <summary>The classic server's watch on its DA client: a subscription's update rate sets how long silence lasts.</summary>
    public class LastContactTests
    {
        [Fact]
        public void SubscriptionRateAtOrAboveTheTimeoutGivesThreeIntervals()
        {
            var contact = new LastContact(1000);
            Assert.True(contact.NegotiateNewTimeout(2000));
            Assert.Equal(6000, contact.TimeOut);
            // A faster rate than the current timeout leaves it as it is.
            Assert.False(contact.NegotiateNewTimeout(500));
            Assert.Equal(6000, contact.TimeOut);
        }
    }
}
