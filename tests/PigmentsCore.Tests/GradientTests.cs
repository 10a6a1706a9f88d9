/*
 * Tests the GradientStore singleton and its library files under AppDir/GradientLibraries, the stop
 * handling and interpolation of ColorGradient, and its Eto preview drawing. The preview tests draw
 * on a bitmap backed by StandInPlatform and then read StandInPlatform.Calls. That list records
 * each handler call that is not a property get or set, so a test can see which brushes were
 * created and which rectangles were filled. TwoStops builds small gradients from stops given in
 * any order, and the checks rely on ColorGradient sorting its stops by position.
 */
using Eto.Drawing;
using EtoStandIn;
using PigmentsCore.Domains.Colors;
using static PigmentsCore.Tests.TestSetup;

namespace PigmentsCore.Tests
{
    public class GradientTests
    {
        private static readonly GradientStore Store = GradientStore.Instance;

        /// <summary>
        /// The positions need not rise: J5 passes 1 and then 0, and AddStop sorts them.
        /// </summary>
        private static ColorGradient TwoStops(ColorData first, double firstAt, ColorData second, double secondAt)
        {
            var gradient = new ColorGradient();
            gradient.AddStop(first, firstAt);
            gradient.AddStop(second, secondAt);
            return gradient;
        }

        [Fact]
        public void J4_GradientLibrariesAndGradients()
        {
            // The built-in DefaultGradientLib holds the GradientLibrary.Gradients set, which has
            // 12 entries.
            Assert.Contains("DefaultGradientLib", Store.ListGradientLibraries());
            Assert.Equal(GradientLibrary.Gradients.Keys.OrderBy(k => k),
                Store.GetAllGradientFromLibrary("DefaultGradientLib").Select(g => g.Name).OrderBy(k => k));
            Assert.Equal(12, Store.GetAllGradientFromLibrary("DefaultGradientLib").Count);

            Store.CreateGradientLibrary("J4Lib");
            Store.LoadGradientLibrary("J4Lib");
            // SaveGradient writes to the active library, J4Lib, and its file at once.
            Store.SaveGradient("Warm", TwoStops(Color("a", 255, 0, 0), 0, Color("b", 255, 255, 0), 1));
            string file = Path.Combine(AppDir, "GradientLibraries", "J4Lib.json");
            Assert.Contains("\"Warm\"", File.ReadAllText(file));

            // A rename updates both the key and the gradient's Name.
            Assert.True(Store.RenameGradient("Warm", "Hot"));
            Assert.True(Store.TryGetGradient("Hot", out ColorGradient hot));
            Assert.Equal("Hot", hot.Name);
            Assert.Equal(new[] { "Hot" }, Store.GetAllGradients().Keys);
            // After switching to DefaultGradientLib, J4Lib can still be read by name, while an
            // unknown library gives false.
            Store.LoadGradientLibrary("DefaultGradientLib");
            Assert.True(Store.TryGetGradientFromLibrary("J4Lib", "Hot", out _));
            Assert.False(Store.TryGetGradientFromLibrary("J4Nowhere", "Hot", out _));

            Store.LoadGradientLibrary("J4Lib");
            Assert.True(Store.DeleteGradient("Hot"));
            Assert.Empty(Store.GetAllGradients());
            // The delete was saved, so rereading the files still leaves J4Lib empty.
            Store.RefreshAllLibsFromFile();
            Assert.Empty(Store.GetAllGradientFromLibrary("J4Lib"));

            // Deleting the active gradient library removes its file and moves the active library
            // to one that still exists.
            Assert.True(Store.DeleteGradientLibrary("J4Lib"));
            Assert.False(File.Exists(file));
            Assert.NotEqual("J4Lib", Store.ActiveGradientLibraryName);
            Assert.True(Store.LibraryExists(Store.ActiveGradientLibraryName));
        }

        [Fact]
        public void J4_TakenAndBlankNamesAreRefused()
        {
            Store.CreateGradientLibrary("J4Rules");
            Store.LoadGradientLibrary("J4Rules");
            Store.SaveGradient("Warm", TwoStops(Color("a", 255, 0, 0), 0, Color("b", 255, 255, 0), 1));
            Store.SaveGradient("GreenBlack", TwoStops(Color("a", 0, 255, 0), 0, Color("b", 0, 0, 0), 1));

            // A rename onto a taken name fails and leaves both gradients in place.
            Assert.False(Store.RenameGradient("Warm", "GreenBlack"));
            Assert.Equal(new[] { "GreenBlack", "Warm" }, Store.GetAllGradients().Keys.OrderBy(k => k));
            Assert.False(Store.RenameGradient("Nowhere", "Else"));
            Assert.Throws<ArgumentException>(() => Store.RenameGradient("Warm", " "));
            Assert.Throws<ArgumentException>(() => Store.SaveGradient("", new ColorGradient()));
            Assert.Throws<InvalidOperationException>(() => Store.CreateGradientLibrary("J4Rules"));
            Assert.Throws<KeyNotFoundException>(() => Store.LoadGradientLibrary("J4Nowhere"));
        }

        [Fact]
        public void J4_AnUnreadableLibraryFileIsNotOverwritten()
        {
            // This builds its own paths under a separate folder and constructs the store by hand,
            // so a corrupt file can be put in place before the library loads.
            var paths = new GradientLibraryPaths(Path.Combine(Root, "J4Unreadable"));
            string file = paths.GradientLibraryFile("DefaultGradientLib");
            File.WriteAllText(file, "{ not json");

            // The constructor loads DefaultGradientLib from the corrupt file.
            var store = new GradientLibraryMemoryStore(
                new GradientLibraryFileManager(new FileGradientLibrarySerializer(), paths), "DefaultGradientLib");

            // The unreadable file is left exactly as it was, while the store still serves the 12
            // built-in gradients.
            Assert.Equal("{ not json", File.ReadAllText(file));
            Assert.Equal(12, store.GetAllGradientFromLibrary("DefaultGradientLib").Count);
        }

        [Fact]
        public void J5_StopsAreKeptSortedUpdatedRemovedAndEvaluated()
        {
            // The stops are added at positions 1, 0 and 0.5 and come out sorted as white at 0, mid
            // at 0.5 and black at 1.
            var gradient = TwoStops(Color("black", 0, 0, 0), 1, Color("white", 200, 100, 50), 0);
            gradient.AddStop(Color("mid", 100, 100, 100), 0.5);
            Assert.Equal(new[] { 0, 0.5, 1 }, gradient.GradientParams);
            Assert.Equal(new[] { "white", "mid", "black" }, gradient.Colors.Select(c => c.Name));

            // At 0.25, halfway between white (200,100,50) at 0 and mid (100,100,100) at 0.5: R =
            // (200+100)/2 = 150, G = 100 and B = (50+100)/2 = 75.
            AssertRgb(150, 100, 75, gradient.GetInterpolatedColor(0.25));
            // Positions outside 0 to 1 give the colour at the nearer end.
            AssertRgb(200, 100, 50, gradient.GetInterpolatedColor(-3));
            AssertRgb(0, 0, 0, gradient.GetInterpolatedColor(7));

            // The position 1.5 is held at 1, and the grey stop stays at index 1, as the removals
            // below show.
            gradient.UpdateStop(1, Color("grey", 50, 50, 50), 1.5);
            Assert.Equal(1, gradient.GradientParams[1]);
            // Index 9 is out of range, so the update changes nothing.
            gradient.UpdateStop(9, Color("none", 1, 1, 1), 0.3);
            Assert.Equal(3, gradient.Colors.Count);

            // The first removal leaves two stops; the second is ignored, so white and black remain
            // at 0 and 1.
            gradient.RemoveStopAt(1);
            gradient.RemoveStopAt(0);
            Assert.Equal(new[] { "white", "black" }, gradient.Colors.Select(c => c.Name));
            Assert.Equal(new[] { 0.0, 1 }, gradient.GradientParams);
        }

        [Fact]
        public void J5_ReverseMirrorsUnevenStops()
        {
            // Starts from red at 0, green at 0.3 and blue at 1.
            var gradient = TwoStops(Color("red", 255, 0, 0), 0, Color("blue", 0, 0, 255), 1);
            gradient.AddStop(Color("green", 0, 200, 0), 0.3);

            // Each position p becomes 1 - p and the stop order is reversed, giving blue at 0,
            // green at 0.7 and red at 1.
            gradient.ReverseGradient();

            AssertRgb(0, 200, 0, gradient.GetInterpolatedColor(0.7));
            AssertRgb(0, 0, 255, gradient.GetInterpolatedColor(0));
            AssertRgb(255, 0, 0, gradient.GetInterpolatedColor(1));
        }

        [Fact]
        public void J6_PreviewDrawsOneBrushPerPairOfStopsPaddedToTheEnds()
        {
            ColorData first = Color("first", 255, 0, 0);
            ColorData second = Color("second", 0, 0, 255);
            using var bitmap = new Bitmap(100, 10, PixelFormat.Format32bppRgba);
            using var graphics = new Graphics(bitmap);
            StandInPlatform.Calls.Clear();

            // With stops at 0.2 and 0.8 across a width of 100, the stops fall at x = 20 and x =
            // 80.
            TwoStops(first, 0.2, second, 0.8).FillEtoMultiStopGradient(graphics, new RectangleF(0, 0, 100, 10));

            // Each recorded Create call carries the start colour, end colour, start point and end
            // point.
            var brushes = StandInPlatform.Calls.Where(c => c.Name == "Create").Select(c => c.Args).ToList();
            // Three brushes: the first colour alone from 0 to 20, the blend from 20 to 80, and the
            // second colour alone from 80 to 100.
            Assert.Equal(new object[][]
            {
                new object[] { first.ToEtoColor(), first.ToEtoColor(), new PointF(0, 0), new PointF(20, 0) },
                new object[] { first.ToEtoColor(), second.ToEtoColor(), new PointF(20, 0), new PointF(80, 0) },
                new object[] { second.ToEtoColor(), second.ToEtoColor(), new PointF(80, 0), new PointF(100, 0) },
            }, brushes);
            // Skip(1) drops the brush argument and keeps x, y, width and height; the widths 20, 60
            // and 20 add up to the full 100.
            var rectangles = StandInPlatform.Calls.Where(c => c.Name == "FillRectangle").Select(c => c.Args.Skip(1)).ToList();
            Assert.Equal(new[] { new object[] { 0f, 0f, 20f, 10f }, new object[] { 20f, 0f, 60f, 10f }, new object[] { 80f, 0f, 20f, 10f } }, rectangles);

            StandInPlatform.Calls.Clear();
            var single = new ColorGradient();
            single.AddStop(first, 0.5);
            // A gradient with a single stop draws nothing at all: no brush and no fill are
            // recorded.
            single.FillEtoMultiStopGradient(graphics, new RectangleF(0, 0, 100, 10));
            Assert.Empty(StandInPlatform.Calls);
        }
    }
}
