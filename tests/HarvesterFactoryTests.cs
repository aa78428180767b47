/*
 * Checks that HarvesterFactory builds harvesters by class name, passes constructor arguments on,
 * and gives null for an unknown name.
 */
using Xunit;

namespace VellaTia.Harvesters.Tests
{
    public class HarvesterFactoryTests
    {
        [Fact]
        public void HarvesterFactoryCreatesHarvestersByClassName()
        {
            var factory = new HarvesterFactory();
            var paths = new[] { "/var/log/one.log" };

            Assert.IsType<RegistryHarvester>(factory.Create("RegistryHarvester"));
            // The cast makes the array a single constructor argument instead of spreading it over
            // params.
            Assert.Equal(paths, Assert.IsType<CustomHarvester>(factory.Create("CustomHarvester", (object)paths)).Files);
            Assert.Null(factory.Create("NoSuchHarvester"));
        }
    }
}
