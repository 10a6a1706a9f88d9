/*
 * Checks that both library pickers made by LibararyDropdown, the dropdown and the multi-select
 * grid, list the libraries in the order ListLibraries gives and start with the active library
 * selected.
 */
using Eto.Forms;
using PigMent.Ui;
using PigmentsCore.Domains.Colors;

namespace PigmentsCore.Tests
{
    public class PickerTests
    {
        [Fact]
        public void J11_PickersListTheLibrariesWithTheActiveOneSelected()
        {
            // This makes J11Lib active, so it is the library each picker must preselect.
            TestSetup.ActiveLibrary("J11Lib");
            var libraries = ColorStore.Instance.ListLibraries();

            DropDown dropdown = LibararyDropdown.CreateLibDropdown();
            Assert.Equal(libraries, dropdown.Items.Select(item => item.Text));
            Assert.Equal("J11Lib", dropdown.SelectedKey);

            GridView grid = LibararyDropdown.CreateLibMultiSelect();
            // The grid's DataStore holds LibraryItem rows; their names are taken out for
            // comparison.
            var rows = ((IEnumerable<LibararyDropdown.LibraryItem>)grid.DataStore).Select(row => row.Name).ToList();
            Assert.Equal(libraries, rows);
            Assert.True(grid.AllowMultipleSelection);
            // SelectedRows gives row indexes, which are mapped back to names through rows.
            Assert.Equal(new[] { "J11Lib" }, grid.SelectedRows.Select(i => rows[i]));
        }
    }
}
