/*
 * Uses reflection to create every concrete GH_Component type in the assembly that defines
 * LicenseManager, then runs ComputeData on each one while IsLicensed is false. Each component must
 * report exactly LicenseManager.InvalidReason as its only error, and every output parameter must
 * stay empty.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using lornenor.License;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The start: every component, created and solved as the host (examples/Runner) does it.
    /// </summary>
    public class ComponentTests
    {
        [Fact]
        public void EveryComponentStopsAtTheLicenceCheckAndSetsNoOutput()
        {
            // Activator.CreateInstance needs a public parameterless constructor on each component
            // type; if one is missing, it throws and the test fails.
            var components = typeof(LicenseManager).Assembly.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToList();
            // The fixed count makes the test fail whenever a component type is added or removed.
            Assert.Equal(25, components.Count);
            Assert.False(LicenseManager.IsLicensed);

            foreach (var component in components)
            {
                component.ComputeData();
                // Comparing with a one-element array means no other error message may be raised
                // alongside the licence reason.
                Assert.Equal(new[] { LicenseManager.InvalidReason }, component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
                Assert.All(component.Params.Output, o => Assert.Equal(0, o.VolatileData.DataCount));
            }
        }
    }
}
