/*
 * Checks that AspectResize fits a size inside the box and keeps its ratio: 4000x3000 into 400x400
 * gives 400x300. The height never drops below 1, and a zero width yields the whole box.
 */
using PhotoLib;
using Xunit;

namespace Uploader.Tests
{
    public class ImageHelperTests
    {
        [Theory]
        [InlineData(4000, 3000, 400, 400, 400, 300)]
        [InlineData(3000, 4000, 400, 400, 300, 400)]
        [InlineData(0, 50, 640, 480, 640, 480)]
        [InlineData(5000, 10, 100, 100, 100, 1)]
        public void AspectResizeKeepsTheRatioInsideTheBox(int x, int y, int maxX, int maxY, int expectedX, int expectedY)
        {
            ImageHelper.AspectResize(ref x, ref y, maxX, maxY);

            Assert.Equal(expectedX, x);
            Assert.Equal(expectedY, y);
        }
    }
}
