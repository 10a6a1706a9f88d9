// The library's one short example, used as a plug-in would use it. The Eto platform comes from
// stubs/EtoStandIn, which stands in for the one that the host application supplies.
using Eto.Drawing;
using EtoStandIn;
using PigMent.Ui;
using PigmentsCore.Domains.Colors;
using PigmentsCore.Domains.Rules;

Eto.Platform.Initialize(new StandInPlatform());

// A colour library with two colours, made active.
ColorStore colors = ColorStore.Instance;
colors.CreateLibrary("Studio");
colors.LoadLibrary("Studio");
colors.SaveColor("Brick", new ColorData("Brick", System.Drawing.Color.FromArgb(178, 34, 34)));
colors.SaveColor("Slate", new ColorData("Slate", System.Drawing.Color.FromArgb(112, 128, 144)));

// A rule gives groups whose name starts with "Wall" the colour Brick.
RuleStore.Instance.AddOrUpdate("Wall", "Brick", "Studio", true);
Console.WriteLine($"Rule colour for 'Wall_North': {RuleStore.Instance.GetAutoColor("Wall_North")}");

// Both library pickers.
var dropdown = LibararyDropdown.CreateLibDropdown();
Console.WriteLine($"Dropdown: {string.Join(", ", dropdown.Items.Select(item => item.Text))}; selected: {dropdown.SelectedKey}");
var grid = LibararyDropdown.CreateLibMultiSelect();
var rows = ((IEnumerable<LibararyDropdown.LibraryItem>)grid.DataStore).Select(row => row.Name).ToList();
Console.WriteLine($"Grid: {string.Join(", ", rows)}; selected: {string.Join(", ", grid.SelectedRows.Select(i => rows[i]))}");

// A built-in gradient's preview, drawn onto an Eto bitmap.
GradientStore.Instance.TryGetGradientFromLibrary("DefaultGradientLib", "CoolWarm", out ColorGradient gradient);
using var bitmap = new Bitmap(100, 10, PixelFormat.Format32bppRgba);
using var graphics = new Graphics(bitmap);
StandInPlatform.Calls.Clear();
gradient.FillEtoMultiStopGradient(graphics, new RectangleF(0, 0, 100, 10));
foreach (var call in StandInPlatform.Calls.Where(c => c.Name is "Create" or "FillRectangle"))
{
    Console.WriteLine($"{call.Name}({string.Join(", ", call.Args)})");
}
