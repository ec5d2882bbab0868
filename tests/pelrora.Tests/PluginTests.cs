using System;
using System.Linq;
using BIMExport.LPIModelObjects;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using pelrora.Components;
using pelrora.Goos;
using Xunit;

namespace pelrora.Tests
{
    public class PluginTests
    {
        [Fact]
        public void loadingRegistersEveryComponentOfThePlugin()
        {
            Host.load();
            var info = Instances.ComponentServer.Libraries.OfType<pelroraInfo>().Single();
            Assert.Equal("LORVILOR_Grasshopper", info.Name);
            Assert.StartsWith("Create structural models", info.Description);
            var types = typeof(pelroraInfo).Assembly.GetTypes().Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in types)
            {
                var proxy = Instances.ComponentServer.ObjectProxies.Single(p => p.Type == type);
                Assert.Same(type, Instances.ComponentServer.EmitObject(proxy.Guid).GetType());
            }
            var material = Instances.ComponentServer.EmitObjectProxy(new Guid("473e3c9d-c5b9-43d8-b4fa-a7637dc1f2da"));
            Assert.Equal(("Isotropic material", "IsoMat", "LORVILOR", "2.Attributes", GH_Exposure.tertiary), (material.Name, material.NickName, material.Category, material.SubCategory, material.Exposure));
            Assert.Empty(Instances.ComponentServer.LoadingErrors);
        }

        [Fact]
        public void isotropicMaterialGivesItsMaterialOrItsOwnMessage()
        {
            var doc = Host.newDocument();
            var component = Host.place<IsotropicMaterialComponent>(doc);
            Host.input<Param_String>(doc, component, 0, "S355");
            Host.input<Param_Number>(doc, component, 1, 210e9);
            Host.input<Param_Number>(doc, component, 2, 0.3);
            var density = Host.input<Param_Number>(doc, component, 3, 7850.0);
            doc.NewSolution(false);
            var material = (LPIIsotropicMaterial)Host.values<LPIMaterial>(component, 0).Single();
            Assert.Equal(("S355", 210e9, 0.3, 7850.0), (material.name, material.youngsModulus, material.poissonsRatio, material.density));

            ((Param_Number)density).SetPersistentData(-1.0);
            density.ExpireSolution(true);
            Assert.Equal(new[] { "Density must be a positive number." }, Host.messages(component));
            Assert.Empty(Host.output(component, 0));
        }
    }
}
