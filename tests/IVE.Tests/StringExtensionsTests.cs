using System;
using BelneTec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IVE.Tests
{
    public class StringExtensionsTests
    {
        // Chart headers are shown with their first letter upper-cased; empty headers are refused.
        [Fact]
        public void FirstCharToUpperRaisesOnlyTheFirstLetterAndRefusesEmpty()
        {
            Assert.Equal("Vendite nord", "vendite nord".FirstCharToUpper());
            Assert.Throws<ArgumentException>(() => "".FirstCharToUpper());
            Assert.Throws<ArgumentNullException>(() => ((string)null).FirstCharToUpper());
        }
    }
}
