using System.Collections.Generic;
using Xunit;

namespace Geometry.Tests
{
    public class DictionaryExtensionsTests
    {
        // The last entry's value comes back, not the boxed key/value pair.
        [Fact]
        public void LastEnumeratedValueIsTheValue()
        {
            var values = new Dictionary<string, object> { { "a", 1 }, { "b", 2 } };
            Assert.Equal(2, values.GetLastEnumeratedValue());
        }
    }
}
