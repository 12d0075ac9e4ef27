using System.Linq;
using Xunit;
using Counters = PerformanceCounters.PerformanceCounters;

namespace PerformanceCounters.Tests
{
    public class CounterTests
    {
        [Fact]
        public void ListsCategoriesInstancesAndCountersOfThisMachine()
        {
            var processor = Counters.GetPerformanceCounterCategories().Single(c => c.CategoryName == "Processor");
            Assert.Contains("_Total", Counters.GetInstances(processor));
            Assert.Contains("% Processor Time", Counters.GetPerformanceCounters(processor).Select(p => p.CounterName));
            Assert.Empty(Counters.GetPerformanceCounters(processor, "no such instance"));
        }
    }
}
