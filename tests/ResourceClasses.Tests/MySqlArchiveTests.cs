using System.Globalization;
using System.Threading;
using Resources;
using Xunit;

namespace ResourceClasses.Tests
{
    /// <summary>
    /// The MySQL archive's SQL text for a value, on a computer whose culture writes numbers with a comma.
    /// </summary>
    public class MySqlArchiveTests
    {
        [Fact]
        public void BareNumber_IsWrittenWithAPoint()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("42.25", new MYSQLArchiveServer().GetValueAsString(42.25, false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
