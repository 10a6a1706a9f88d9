using PigmentsCore.Domains.Colors;
using Eto.Forms;
using Eto.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace PigMent.Ui
{
    /// <summary>
    /// Helper methods for creating UI controls related to Pigment libraries.
    /// </summary>
    public static class LibararyDropdown
    {
        /// <summary>
        /// Creates a DropDown (combobox) listing all available Pigment color libraries.
        /// </summary>
        /// <returns>A configured <see cref="DropDown"/> control containing library names.</returns>
        public static DropDown CreateLibDropdown()
        {
            // ListLibraries is read once here, so libraries added after the control is built will
            // not appear until a new dropdown is created.
            IReadOnlyCollection<string> libraries = ColorStore.Instance.ListLibraries();
            DropDown dropdown = new DropDown { Width = 200, Font = new Font(SystemFont.Default, 12) };
            foreach (string lib in libraries)
            {
                dropdown.Items.Add(lib);
            }

            // The active library is preselected only when it is set; an empty or null name leaves
            // the dropdown with no selection.
            string? active = ColorStore.Instance.ActiveLibraryName;

            if (!string.IsNullOrEmpty(active))
            {
                // SelectedKey matches against the item keys, so a library name that is not in the
                // list leaves the dropdown with no selection.
                dropdown.SelectedKey = active;
            }

            return dropdown;
        }


        /// <summary>
        /// Creates a multi-select list of Pigment libraries using a <see cref="GridView"/>.
        /// </summary>
        /// <returns>A configured <see cref="GridView"/> with multi-selection enabled and the currently active library pre-selected.</returns>
        public static GridView CreateLibMultiSelect()
        {
            // Each name is wrapped in a LibraryItem because the grid binds its cell through a
            // property, not to the string itself.
            var items = ColorStore.Instance.ListLibraries()
                .Select(x => new LibraryItem { Name = x })
                .ToList();

            var multi = new GridView
            {
                Width = 200,
                Height = 150,
                AllowMultipleSelection = true,
                DataStore = items,
                ShowHeader = false
            };

            multi.Columns.Add(new GridColumn
            {
                HeaderText = "Library",
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property<LibraryItem, string>(r => r.Name)
                }
            });

            var active = ColorStore.Instance.ActiveLibraryName;

            if (!string.IsNullOrEmpty(active))
            {
                // The active library is located by exact, case-sensitive name; when it is not
                // found the index is -1 and no row is selected.
                var idx = items.FindIndex(x => x.Name == active);

                if (idx >= 0)
                {
                    multi.SelectedRows = new[] { idx };
                }
            }

            return multi;
        }

        /// <summary>
        /// Represents a library entry used by the multi-select grid.
        /// </summary>
        public class LibraryItem { public string Name { get; set; } }

    }
}
