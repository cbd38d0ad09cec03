using System;
using System.IO;
using System.Xml.Serialization;
using JaldeMex.SoftwareUpdate;
using Xunit;

namespace RenravelBrick.Tests
{
    /// <summary>
    /// Checks XML loading of the third-party component list, the missing-version and invalid flags
    /// of ProductDescription, and how RelayCommand and RelayCommand&lt;T&gt; gate their actions.
    /// </summary>
    public class ModelAndCommandTests
    {
        [Fact]
        public void ThirdPartyComponentsAreReadFromXml()
        {
            const string xml = @"<ThirdPartyComponents>
  <component><name>zstd</name><componentversion>1.5.6</componentversion><description>compression</description></component>
  <component><name>Serilog</name><componentversion>4.4.0</componentversion><description>logging</description></component>
</ThirdPartyComponents>";

            // The element names root ThirdPartyComponents, component, name, componentversion and
            // description are expected to map onto ComponentCollectionList, Name, Version and
            // Description, keeping document order.
            var components = (ComponentCollection)new XmlSerializer(typeof(ComponentCollection)).Deserialize(new StringReader(xml));

            Assert.Equal(2, components.ComponentCollectionList.Count);
            var second = components.ComponentCollectionList[1];
            Assert.Equal("Serilog", second.Name);
            Assert.Equal("4.4.0", second.Version);
            Assert.Equal("logging", second.Description);
        }

        [Fact]
        public void ProductDescriptionKnowsAMissingVersionAndAnInvalidProduct()
        {
            var product = new ProductDescription { Code = Guid.NewGuid(), Version = "2.0", DisplayName = "Product" };
            Assert.False(product.VersionNotFoundInRegistry);
            Assert.False(product.IsInvalid);

            // A version that begins with the not-found marker in upper case, followed by other
            // text, still counts as not found, and so does a null version.
            product.Version = StringTable.GetString86().ToUpperInvariant() + " 2.0";
            Assert.True(product.VersionNotFoundInRegistry);
            product.Version = null;
            Assert.True(product.VersionNotFoundInRegistry);
            // A null version, an empty Guid or an empty DisplayName each make the product invalid.
            Assert.True(product.IsInvalid);

            Assert.True(new ProductDescription { Code = Guid.Empty, Version = "2.0", DisplayName = "Product" }.IsInvalid);
            Assert.True(new ProductDescription { Code = Guid.NewGuid(), Version = "2.0", DisplayName = "" }.IsInvalid);
        }

        [Fact]
        public void RelayCommandRunsItsActionWhenThePredicateAllows()
        {
            var runs = 0;
            var allowed = false;
            var plain = new RelayCommand(() => runs++);
            // Without a predicate CanExecute is always true; the guarded command reads its
            // predicate again on each call, so flipping allowed changes the answer.
            var guarded = new RelayCommand(() => runs++, () => allowed);

            Assert.True(plain.CanExecute(null));
            Assert.False(guarded.CanExecute(null));
            allowed = true;
            Assert.True(guarded.CanExecute(null));
            plain.Execute(null);
            guarded.Execute(null);
            Assert.Equal(2, runs);

            string seen = null;
            // The typed predicate receives the parameter: "ab" fails the length test (2 is not
            // above 2) while "abc" passes and runs the action with it.
            var typed = new RelayCommand<string>(s => seen = s, s => s.Length > 2);
            Assert.True(new RelayCommand<string>(s => { }).CanExecute("x"));
            Assert.False(typed.CanExecute("ab"));
            Assert.True(typed.CanExecute("abc"));
            typed.Execute("abc");
            Assert.Equal("abc", seen);
        }
    }
}
