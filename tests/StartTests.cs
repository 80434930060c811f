/*
 * Starting a phone session with no stored session must show the launch page with its root grid
 * visible.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutAStoredSessionTheAppShowsTheLaunchPage()
        {
            using (var phone = new PhoneSession())
            {
                Assert.StartsWith("page VineLaunchPage", phone.Screen);
                Assert.Contains("LayoutRoot (Grid)", phone.Screen);
                Assert.DoesNotContain("LayoutRoot (Grid) [hidden]", phone.Screen);
            }
        }
    }
}
