/*
 * Checks the vendor name, the open-file filter and the logo that the converter reports.
 */
using Xunit;

namespace LordaRex.Tests
{
    public class VendorTests
    {
        [Fact]
        public void NamesTheVendorItsFilesAndLoadsItsLogo()
        {
            SelvetoConvert converter = new SelvetoConvert();

            Assert.Equal("SELVETO Automation", converter.VendorName);
            // The filter uses the label|patterns form, with patterns separated by semicolons.
            Assert.Equal("SELVETO Files(*.CATProduct, *.CATProcess)|*.CATProduct;*.CATProcess", converter.ProjectFilesFilter);
            Assert.True(converter.VendorLogo.Width > 0);
        }
    }
}
