/*
 * Checks the layout panels by measuring and arranging them directly, along with the default look
 * of the bordered controls and the loading of embedded resources through pack URIs. Forms is
 * initialised for each test, and every element gets IsPlatformEnabled so that Measure and Layout
 * do real work without a platform renderer. Arrange lays out a panel in a given rectangle and
 * returns the bounds of the visible children in order, so each expected array lists hidden
 * children by their absence. The resource tests read a text file embedded in this test assembly.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Renriro;
using Renriro.Forms.Controls;
using Xamarin.Forms;
using Xunit;

public class LayoutTests
{
    public LayoutTests() { Xamarin.Forms.Forms.Init(null, null); }

    // IsPlatformEnabled is what a platform renderer sets on the elements it draws.
    static BoxView Box(double width, double height) => new BoxView { WidthRequest = width, HeightRequest = height, IsPlatformEnabled = true };

    /// <summary>As wide as the height it is given, like an image kept square.</summary>
    class Square : View
    {
        /// <summary>
        /// Answers any height h with an h by h size, so its width depends on the height the layout
        /// passes in.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => new SizeRequest(new Size(heightConstraint, heightConstraint));
    }

    static Rectangle[] Arrange(Layout<View> panel, double width, double height)
    {
        panel.IsPlatformEnabled = true;
        panel.Layout(new Rectangle(0, 0, width, height));
        // Hidden children are filtered out here, so the expected rectangles never include them.
        return panel.Children.Where(c => c.IsVisible).Select(c => c.Bounds).ToArray();
    }

    [Fact]
    public void WrapPanelWrapsRowsAtTheConstraint()
    {
        var panel = new WrapPanel { ItemSpacing = 10, Children = { Box(50, 30), Box(50, 20), Box(50, 40) } };

        panel.IsPlatformEnabled = true;
        var size = panel.Measure(120, double.PositiveInfinity).Request;

        // Width 120 fits 50 + 10 + 50 = 110, while a third item would need 170, so it wraps; the
        // rows are 30 and 40 high with 10 between them, so 30 + 10 + 40 = 80.
        Assert.Equal(new Size(110, 80), size);
        Assert.Equal(new[] { new Rectangle(0, 0, 50, 30), new Rectangle(60, 0, 50, 20), new Rectangle(0, 40, 50, 40) },
            Arrange(panel, 120, 80));
    }

    [Fact]
    public void WrapPanelGivesAnOversizedFirstItemItsOwnRowAndSkipsHiddenChildren()
    {
        var hidden = Box(10, 10);
        hidden.IsVisible = false;
        var panel = new WrapPanel { Children = { Box(150, 20), hidden, Box(60, 20), Box(60, 20) } };

        // The 150-wide first item exceeds 100 but still takes row one alone; the two 60-wide items
        // need 120 together, so each gets its own row at y 20 and 40.
        Assert.Equal(new[] { new Rectangle(0, 0, 150, 20), new Rectangle(0, 20, 60, 20), new Rectangle(0, 40, 60, 20) },
            Arrange(panel, 100, 60));
    }

    [Fact]
    public void WrapPanelItemSizeReplacesTheMeasuredSize()
    {
        var panel = new WrapPanel { ItemWidth = 30, ItemHeight = 25, Children = { Box(50, 10), Box(50, 10) } };

        // Both boxes ask for 50 by 10, yet each is placed at exactly 30 by 25, so they fit side by
        // side at x 0 and 30.
        Assert.Equal(new[] { new Rectangle(0, 0, 30, 25), new Rectangle(30, 0, 30, 25) }, Arrange(panel, 100, 25));
    }

    [Fact]
    public void WrapPanelVerticalStacksColumns()
    {
        var panel = new WrapPanel { Orientation = StackOrientation.Vertical, Children = { Box(20, 40), Box(30, 40), Box(20, 40), Box(20, 60) } };

        panel.IsPlatformEnabled = true;
        // Height 90 holds 40 + 40 in the first column, so the third item starts a column at x 30,
        // the widest item so far; 40 + 60 = 100 is too tall, so the fourth starts at x 50, giving
        // 30 + 20 + 20 = 70 by 80.
        Assert.Equal(new Size(70, 80), panel.Measure(double.PositiveInfinity, 90).Request);
        Assert.Equal(new[] { new Rectangle(0, 0, 20, 40), new Rectangle(0, 40, 30, 40), new Rectangle(30, 0, 20, 40), new Rectangle(50, 0, 20, 60) },
            Arrange(panel, 100, 90));
    }

    [Fact]
    public void WrapPanelAlignsItemsInTheirRowAndRowsInThePanel()
    {
        var panel = new WrapPanel
        {
            VerticalContentAlignment = LayoutAlignment.Center,
            HorizontalContentAlignment = LayoutAlignment.End,
            Children = { Box(40, 40), Box(40, 20) },
        };

        // The row is 80 wide, so End shifts it 20 to the right; Center puts the 20-high item at 10
        // within the 40-high row.
        Assert.Equal(new[] { new Rectangle(20, 0, 40, 40), new Rectangle(60, 10, 40, 20) }, Arrange(panel, 100, 40));
    }

    [Fact]
    public void CustomLayoutPlacesChildrenLeftToRightAtFullHeight()
    {
        var hidden = Box(10, 10);
        hidden.IsVisible = false;
        var layout = new CustomLayout { Children = { Box(30, 10), hidden, Box(50, 20), new Square { IsPlatformEnabled = true } } };

        layout.IsPlatformEnabled = true;
        // Widths 30 + 50 + 60 = 140, where the Square measures 60 wide because it gets the full
        // height of 60; the hidden box adds nothing.
        Assert.Equal(new Size(140, 60), layout.Measure(200, 60).Request);
        Assert.Equal(new[] { new Rectangle(0, 0, 30, 60), new Rectangle(30, 0, 50, 60), new Rectangle(80, 0, 60, 60) }, Arrange(layout, 200, 60));
    }

    [Fact]
    public void BorderedControlsStartWithoutAVisibleBorder()
    {
        var image = new CircleImage();
        var control = new TemplatedControl { BorderColor = Color.Red, BorderWidth = 2 };

        // CircleImage starts with a transparent, zero-width border, while TemplatedControl keeps
        // the border it was given and defaults to a transparent background.
        Assert.Equal(Color.Transparent, image.BorderColor);
        Assert.Equal(0.0, image.BorderWidth);
        Assert.Equal(Color.Red, control.BorderColor);
        Assert.Equal(Color.Transparent, control.BackgroundColor);
    }

    [Fact]
    public void PackUriReadsAnEmbeddedResource()
    {
        // The source takes the form assembly;path, and ToString gives back the same text.
        var uri = (PackUri)new PackUriExtension { Source = "NeverAlone.Tests;Data/hello.txt" }.ProvideValue(null);

        Assert.Equal("NeverAlone.Tests;Data/hello.txt", uri.ToString());
        Assert.Equal("Hello from an embedded resource.", new StreamReader(ResourceService.GetResourceStream(uri)).ReadLine());
    }

    [Fact]
    public void PackUriWithoutAssemblyOrWithAnUnknownOneFindsNothing()
    {
        var withoutAssembly = PackUri.FromString("Data/hello.txt");

        // Without an assembly part the path still parses, but no stream is found; an unknown
        // assembly also gives null, and a blank string gives no PackUri at all.
        Assert.Equal("", withoutAssembly.AssemblyName);
        Assert.Equal("Data/hello.txt", withoutAssembly.ResourcePath);
        Assert.Null(ResourceService.GetResourceStream(withoutAssembly));
        Assert.Null(ResourceService.GetResourceStream(PackUri.FromString("NoSuchAssembly;Data/hello.txt")));
        Assert.Null(PackUri.FromString(" "));
    }

    [Fact]
    public async Task PackImageSourceReadsAnEmbeddedResource()
    {
        var source = (StreamImageSource)new PackImageSourceExtension { Source = "NeverAlone.Tests;Data/hello.txt" }.ProvideValue(null);

        using (var stream = await source.Stream(CancellationToken.None))
            Assert.Equal("Hello from an embedded resource.", new StreamReader(stream).ReadLine());
    }
}
