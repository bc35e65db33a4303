using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using syvavel.Helpers;
using Xunit;

namespace syvavel.Tests
{
    public class AutoNumberingTests
    {
        private const string Layer = "Шлейф";

        [Fact]
        public void PanelsAndTheirLoopCablesAreFound()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var panel = d.Block("PPKM", new[] { "УГО головного устройства ППК-М", "УГО головного устройства ППК-М (настенный)" });
            var smoke = d.Block("A2DPI", new[] { "УГО дымового извещателя А2ДПИ" }, "ДПИ");
            d.Insert(panel, 0, 0, "УГО головного устройства ППК-М", "ППК2", 2);
            d.Insert(smoke, 100, 0, "УГО дымового извещателя А2ДПИ");
            // a ring: leaves the panel and comes back into it, with an arc on the way
            d.Cable(Layer, new double[] { 5, 0, 100, 0, 100, 50, 0, 50, 0, 5 }, new double[] { 0, 0.5 });
            d.Cable("0", new double[] { -50, -50, 50, 50 });

            var panels = Utils.GetAllPanels();
            var p = Assert.Single(panels);
            Assert.Equal("ППК2", p.NumberPanel);
            Assert.Equal(2.0, p.BlockScale);
            Assert.Equal("PPKM", p.BlockName);

            Utils.ConnectCableToPanel(p);
            Assert.NotNull(p.Loop_1);
            Assert.Null(p.Loop_2);
            Assert.Equal(2, p.Loop_1.ConnectionPoints);
            Assert.Equal("Кабель не назначен", p.Loop_1.CableBrand);
            Assert.Equal(4, p.Loop_1.LinesSegmentLoop.Count);
            Assert.Equal(SegmentType.Arc, p.Loop_1.LinesSegmentLoop[1].segmentType);
            Assert.Equal(p.Loop_1.PolylineModel.Length, p.LoopLength_1);
            // the scratch circle is gone
            Assert.DoesNotContain(Host.Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database)),
                id => id.ObjectClass.DxfName == "CIRCLE");
        }
    }
}
