using Xunit;

namespace callerel.tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal(2, 1 + 1);
        }
    }
}
