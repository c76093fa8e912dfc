/*
 * Holds the attribute list for a selection dialog and narrows it as the user types a filter.
 * Setting SchemaAttributes keeps the full list and copies it into the observable
 * CurrentSchemaAttributes. Changing Filter clears that collection and starts a
 * BackgroundEnumerator over a lazy search that yields matches in pages of ten, and ProcessItems
 * appends each page. ManualStop halts the running search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    public class AttributesSelectionDialogViewModel
    {
        private Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition _selectedAttribute;
        private IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> _schemaAttributes;
        private ObservableCollection<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> _currentSchemaAttributes;
        private string _filter;

        public Torritix.QuickConnect.UI.UICommon.BackgroundEnumerator<IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>> _searchEnumerator;

        public Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition SelectedAttribute
        {
            get { return _selectedAttribute; }
            set { _selectedAttribute = value; }
        }

        public IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> SchemaAttributes
        {
            get { return _schemaAttributes; }
            set
            {
                _schemaAttributes = value;
                // Replacing the source rebuilds CurrentSchemaAttributes as a new collection
                // holding every attribute, so the current filter is not reapplied.
                CurrentSchemaAttributes =
                    new ObservableCollection<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>(
                        value.ToList());
            }
        }

        public ObservableCollection<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>
            CurrentSchemaAttributes
        {
            get { return _currentSchemaAttributes; }
            set { _currentSchemaAttributes = value; }
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                var oldValue = _filter;
                var newValue = value;
                // Only a real change restarts the search; assigning the same text again does
                // nothing.
                if (newValue != oldValue)
                {
                    _filter = newValue;
                    DoFilter(oldValue, newValue);
                }
            }
        }

        public AttributesSelectionDialogViewModel(AttributeSchemaCollection attrSchema)
        {
            // Filter starts unset and no search runs here, so the dialog opens with every
            // attribute listed.
            SchemaAttributes = attrSchema.ToList();
            _searchEnumerator = new BackgroundEnumerator<IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>>();
        }

        private void DoFilter(string oldFilter, string newFilter)
        {
            // The list is cleared before the new search starts, so the new filter's results are
            // appended to an empty collection.
            CurrentSchemaAttributes.Clear();
            _searchEnumerator.StartEnumerate(EnumerateItems(_schemaAttributes, newFilter), ProcessItems);
        }

        public void ManualStop()
        {
            _searchEnumerator.Stop();
        }

        private IEnumerable<IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>> EnumerateItems(IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> attributes, string filter)
        {
            // Matches are counted, and every tenth match closes a page. For example, 23 matches
            // give pages of 10, 10 and 3.
            const int pageSize = 10;
            var index = 0;

            var res = new List<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>();

            foreach (var schema in attributes)
            {
                // The match is a case-insensitive substring test against either DisplayName or
                // Name.
                if (schema.DisplayName.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    schema.Name.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    index++;
                    res.Add(schema);
                    if (index % pageSize == 0)
                    {
                        yield return res;
                        res = new List<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition>();
                    }
                }
            }

            // This trailing page holds the remainder and can be empty, for example after exactly
            // 20 matches or when nothing matches.
            yield return res;
        }

        private void ProcessItems(IList<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> foundSchemas)
        {
            foreach (var schema in foundSchemas)
            {
                // Items are added one at a time, so each addition raises its own
                // collection-changed notification.
                CurrentSchemaAttributes.Add(schema);
            }
        }
    }
}
