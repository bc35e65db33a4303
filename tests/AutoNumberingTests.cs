/*
 * Xunit tests that draw panel blocks and loop cables into a fresh drawing from Host.NewDrawing and
 * check what the plug-in's helpers make of them. GetAllPanels must find each panel with its
 * number, scale and block name. ConnectCableToPanel, called on a panel that GetAllPanels returned,
 * must sort the loop-layer cables into Loop_1 and Loop_2. Other cases cover the natural order of
 * panel numbers and the AutoCAD_API helpers for xdata, attributes, visibility and scale.
 */
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using syvavel.Helpers;
using Xunit;

namespace syvavel.Tests
{
    public class AutoNumberingTests
    {
        /// <summary>
        /// Layer the loop cables are drawn on; the cable on layer 0 that crosses the panel is
        /// expected to play no part in either loop.
        /// </summary>
        private const string Layer = "Шлейф";

        [Fact]
        public void PanelsAndTheirLoopCablesAreFound()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var panel = d.Block("PPKM", new[] { "УГО головного устройства ППК-М", "УГО головного устройства ППК-М (настенный)" });
            var smoke = d.Block("A2DPI", new[] { "УГО дымового извещателя А2ДПИ" }, "ДПИ");
            // The panel number and scale 2 passed here are what GetAllPanels is expected to read
            // back.
            d.Insert(panel, 0, 0, "УГО головного устройства ППК-М", "ППК2", 2);
            d.Insert(smoke, 100, 0, "УГО дымового извещателя А2ДПИ");
            // a ring: leaves the panel and comes back into it, with an arc on the way
            d.Cable(Layer, new double[] { 5, 0, 100, 0, 100, 50, 0, 50, 0, 5 }, new double[] { 0, 0.5 });
            d.Cable("0", new double[] { -50, -50, 50, 50 });
            // a bend of radius 1 elsewhere on the loop layer: too tight to split into steps
            d.Cable(Layer, new double[] { 300, 300, 302, 300 }, new double[] { 1 });

            var panels = Utils.GetAllPanels();
            var p = Assert.Single(panels);
            Assert.Equal("ППК2", p.NumberPanel);
            Assert.Equal(2.0, p.BlockScale);
            Assert.Equal("PPKM", p.BlockName);

            // Runs the tracing on a worker thread with a 10-second limit, so a hang, such as on
            // the radius-1 bend, fails the test instead of stalling it; afterwards the document
            // must be unlocked.
            Assert.True(Task.Run(() => Utils.ConnectCableToPanel(p)).Wait(10000));
            Assert.Equal(DocumentLockMode.NotLocked, doc.LockMode());
            Assert.NotNull(p.Loop_1);
            Assert.Null(p.Loop_2);
            // The ring's ends, (5,0) and (0,5), lie next to the panel at the origin, giving two
            // connection points; its five vertices make four segments, and the second, drawn with
            // bulge 0.5, must come back as an arc.
            Assert.Equal(2, p.Loop_1.ConnectionPoints);
            Assert.Equal("Кабель не назначен", p.Loop_1.CableBrand);
            Assert.Equal(4, p.Loop_1.LinesSegmentLoop.Count);
            Assert.Equal(SegmentType.Arc, p.Loop_1.LinesSegmentLoop[1].segmentType);
            Assert.Equal(p.Loop_1.PolylineModel.Length, p.LoopLength_1);
            // the scratch circle is gone
            Assert.DoesNotContain(Host.Open<BlockTableRecord>(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database)),
                id => id.ObjectClass.DxfName == "CIRCLE");
        }

        [Fact]
        public void PanelsAreListedInNaturalOrder()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var ka2 = d.Block("KA2", new[] { "УГО сетевого контроллера КА2" });
            d.Insert(ka2, 0, 0, "УГО сетевого контроллера КА2", "КА2-10");
            d.Insert(ka2, 100, 0, "УГО сетевого контроллера КА2", "КА");
            d.Insert(ka2, 200, 0, "УГО сетевого контроллера КА2", "КА2-2");
            // as AutomaticLoopNumberingForms.btnSearch_Click
            var panels = Utils.GetAllPanels().OrderBy(x => x.NumberPanel, new NaturalSortComparer<string>(true));
            // Digit runs compare as numbers, so КА2-2 precedes КА2-10 since 2 < 10, where ordinal
            // order would put КА2-10 first; the bare КА, a prefix of both, comes first.
            Assert.Equal(new[] { "КА", "КА2-2", "КА2-10" }, panels.Select(x => x.NumberPanel));
        }
    }
}

namespace syvavel.Tests
{
    public class LoopTopologyAndXDataTests
    {
        /// <summary>
        /// Draws one KA2 controller numbered КА2-3 at the origin, puts each coordinate list on the
        /// loop layer as a straight cable, and returns the traced single panel.
        /// </summary>
        private static Entity.ControlPanel Panel(Autodesk.AutoCAD.ApplicationServices.Document doc, params double[][] cables)
        {
            var d = new DrawingBuilder(doc.Database);
            d.Insert(d.Block("KA2", new[] { "УГО сетевого контроллера КА2" }), 0, 0, "УГО сетевого контроллера КА2", "КА2-3");
            foreach (var c in cables) d.Cable("Шлейф", c);
            return Utils.ConnectCableToPanel(Assert.Single(Utils.GetAllPanels()));
        }

        [Fact]
        public void RaysAreToldFromRingsAndExtraCables()
        {
            // The three rays start 2 units from the panel along +X, +Y and -X and end at 100; far
            // touches nothing near the panel.
            double[] ray1 = { 2, 0, 100, 0 }, ray2 = { 0, 2, 0, 100 }, ray3 = { -2, 0, -100, 0 }, far = { 50, 50, 60, 60 };
            var one = Panel(Host.NewDrawing(), ray1, far);
            Assert.Equal(1, one.Loop_1.ConnectionPoints);
            Assert.Null(one.Loop_2);
            var two = Panel(Host.NewDrawing(), ray1, ray2);
            Assert.NotNull(two.Loop_1);
            Assert.Equal(98, two.LoopLength_2, 6);
            var none = Panel(Host.NewDrawing(), far);
            Assert.Null(none.Loop_1);
            Assert.Null(none.Loop_2);
            // With three rays, Loop_1 is expected to stay empty and Loop_2 to be the +Y ray, whose
            // vertex 1 is (0,100).
            var three = Panel(Host.NewDrawing(), ray1, ray2, ray3);
            Assert.Null(three.Loop_1);
            Assert.Equal(100, three.Loop_2.PolylineModel.GetPoint3dAt(1).Y);
        }

        [Fact]
        public void XDataHelpersReplaceAndRemoveOneApplication()
        {
            var doc = Host.NewDrawing();
            var line = new DrawingBuilder(doc.Database).Cable("Шлейф", new double[] { 0, 0, 1, 0 });
            AutoCAD_API.AddXdata(line, "ITVloopnumber", "АШ1.1");
            AutoCAD_API.AddXdata(line, "ITVpanelnumber", "1");
            // A second write under the same application name is expected to replace the value, not
            // add another.
            AutoCAD_API.AddXdata(line, "ITVloopnumber", "АШ1.2");
            Assert.Equal("АШ1.2", AutoCAD_API.GetXData(line, "ITVloopnumber"));
            AutoCAD_API.RemoveXdata(line, "ITVloopnumber");
            // Removing an application the line has no xdata for must not throw, and removing one
            // must leave the other application's value in place.
            AutoCAD_API.RemoveXdata(line, "ITVnothing");
            Assert.Null(AutoCAD_API.GetXData(line, "ITVloopnumber"));
            Assert.Equal("1", AutoCAD_API.GetXData(line, "ITVpanelnumber"));
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.True(((RegAppTable)tr.GetObject(doc.Database.RegAppTableId, OpenMode.ForRead)).Has("ITVpanelnumber"));
            }
        }

        [Fact]
        public void AttributeAndDefinitionHelpersFollowTheirRules()
        {
            var doc = Host.NewDrawing();
            var d = new DrawingBuilder(doc.Database);
            var block = d.Block("A2DPI", new[] { "УГО дымового извещателя А2ДПИ" }, "ДПИ");
            var id = d.Insert(block, 0, 0, "УГО дымового извещателя А2ДПИ", "старое");
            var bare = d.Insert(d.Block("BARE", new[] { "x" }), 5, 0, "x");
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var br = (BlockReference)tr.GetObject(id, OpenMode.ForWrite);
                // A second attribute with the same tag, so the helpers meet a duplicate: the read
                // below gets the first value, and the write changes both.
                var second = new AttributeReference { Tag = "UGOREDUCTION", TextString = "второе" };
                br.AttributeCollection.AppendAttribute(second);
                // the definition's xdata, not the reference's
                Assert.Equal("ДПИ", AutoCAD_API.GetXDataBlockDescription("ITVreduction", tr, br));
                Assert.Equal("", AutoCAD_API.GetXDataBlockDescription("ITVreduction", tr, (BlockReference)tr.GetObject(bare, OpenMode.ForRead)));
                // Tags are matched without regard to case, both when reading and when writing.
                Assert.Equal("старое", AutoCAD_API.GetValueAttribute("ugoreduction", tr, br));
                Assert.Null(AutoCAD_API.GetValueAttribute("NOTAG", tr, br));
                AutoCAD_API.SetValueAttribute(tr, "UgoReduction", "ДПИ 1.7", br);
                Assert.Equal(new[] { "ДПИ 1.7", "ДПИ 1.7" },
                    br.AttributeCollection.Cast<ObjectId>().Select(a => ((AttributeReference)tr.GetObject(a, OpenMode.ForRead)).TextString));
                Assert.Equal("УГО дымового извещателя А2ДПИ", AutoCAD_API.GetCurrentVisibilityName(br));
                AutoCAD_API.SetCurrentScale(br, "1:999");
                AutoCAD_API.SetCurrentScale(br, "1:50");
                Assert.Equal("1:50", br.DynamicBlockReferencePropertyCollection.First(p => p.PropertyName == "M").Value);
                tr.Commit();
            }
        }
    }
}
